using System.Threading;
using UnityEngine;
using UniRx;

public static class JNIRegisteredThread
{
    /// <summary>
    /// Called once on the main thread at start (Android device only): the dispatcher is made there,
    /// so worker threads can tell the main thread apart and ask it for the registration helper.
    /// </summary>
    public static void Initialize()
    {
        MainThreadDispatcher.Initialize();
    }

    public static Thread Make(ThreadStart threadStart)
    {
        // Off Android the caller's delegate is used directly; on Android the body runs inside an
        // attacher so the thread is attached to the Java VM for its whole life.
        var wrapperThreadStart = PlatformDefines.Android ? () => { using (new JNIThreadAttacher()) threadStart(); } : threadStart;
        return new Thread(wrapperThreadStart);
    }

    public class JNIThreadAttacher : System.IDisposable
    {
        /// <summary>
        /// Counts are per thread, so nested attachers on one thread attach once and detach only
        /// when the outermost is disposed.
        /// </summary>
        [System.ThreadStatic]
        static int _threadCount;

        [System.ThreadStatic]
        static AndroidJavaClass _registrationHelper;

        private static AndroidJavaClass StartRegistrationHelper()
        {
            return _registrationHelper = new AndroidJavaClass("com.privaren.privarendsp.ManagedThreadRegistration");
        }

        public JNIThreadAttacher()
        {
            // The main thread is never attached or detached here.
            if (!MainThreadDispatcher.IsInMainThread && Interlocked.Increment(ref _threadCount) == 1)
            {
                AndroidJNI.AttachCurrentThread();
                getHelper().CallStatic("registerCurrentThread");
            }
        }

        static AndroidJavaClass getHelper()
        {
            // The helper class is cached per thread but always created on the main thread, so each
            // worker thread waits on the main thread once.
            var obs = _registrationHelper != null
                ? Observable.Return(_registrationHelper)
                : Observable.Start<AndroidJavaClass>(StartRegistrationHelper, UniRx.Scheduler.MainThread);

            // Make sure StartRegistrationHelper is not running before we block with Wait()
            return obs.First().Wait();
        }

        public void Dispose()
        {
            // Detaches only when the count returns to zero, matching the single attach.
            if (!MainThreadDispatcher.IsInMainThread && Interlocked.Decrement(ref _threadCount) == 0)
            {
                AndroidJNI.DetachCurrentThread();
            }
        }
    }
}
