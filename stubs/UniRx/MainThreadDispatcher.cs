// Stand-in for UniRx.MainThreadDispatcher: a MonoBehaviour on a hidden GameObject (made on first use from the main
// thread, or by Initialize) that, each frame, runs the work posted to it (a thread-safe queue, so other threads can
// post), the delayed work that has come due in game time, and the per-frame actions behind the frame operators
// (EveryUpdate, TimerFrame, micro coroutines, ...) at Update or at the end of the frame. The main thread is the
// thread that drives the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace UniRx
{
    public sealed class MainThreadDispatcher : MonoBehaviour
    {
        private static MainThreadDispatcher instance;
        private static int mainThreadId = -1;

        private static readonly object queueGate = new object();
        private static List<KeyValuePair<Action<object>, object>> queue = new List<KeyValuePair<Action<object>, object>>();

        private static readonly object hookGate = new object();
        private static readonly List<FrameAction> updateActions = new List<FrameAction>();
        private static readonly List<FrameAction> endOfFrameActions = new List<FrameAction>();

        private static Subject<bool> applicationPause;
        private static Subject<bool> applicationFocus;

        public static bool IsInMainThread { get { return Thread.CurrentThread.ManagedThreadId == mainThreadId; } }

        // Makes the dispatcher's GameObject if there is none (again after the engine was reset).
        public static void Initialize()
        {
            if (instance != null) return;
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            var go = new GameObject("MainThreadDispatcher");
            go.hideFlags = HideFlags.HideInHierarchy;
            DontDestroyOnLoad(go);
            instance = go.AddComponent<MainThreadDispatcher>();
        }

        // Before the dispatcher exists (at first, or after the engine was reset), the first thread that needs it is
        // taken as the main one; work posted from other threads later waits until the dispatcher is made.
        internal static void EnsureOnMainThread()
        {
            if (instance != null) return;
            if (mainThreadId == -1 || IsInMainThread) Initialize();
        }

        // Queues the work for the dispatcher's next Update.
        public static void Post(Action<object> action, object state)
        {
            lock (queueGate) queue.Add(new KeyValuePair<Action<object>, object>(action, state));
            EnsureOnMainThread();
        }

        // Runs the work now on the main thread, else queues it.
        public static void Send(Action<object> action, object state)
        {
            if (IsInMainThread)
            {
                try { action(state); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
            else Post(action, state);
        }

        // Steps the routine once each Update (yield null waits a frame; a yielded IEnumerator runs nested).
        public static void StartUpdateMicroCoroutine(IEnumerator routine)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            IDisposable handle = null;
            handle = AddFrameAction(FrameCountType.Update, () =>
            {
                if (!StepMicro(stack)) handle.Dispose();
            });
        }

        // One step of a micro coroutine; false when it has finished.
        internal static bool StepMicro(Stack<IEnumerator> stack)
        {
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                var nested = top.Current as IEnumerator;
                if (nested != null) { stack.Push(nested); continue; }
                return true;
            }
            return false;
        }

        public static IObservable<bool> OnApplicationPauseAsObservable()
        {
            return applicationPause ?? (applicationPause = new Subject<bool>());
        }

        internal static IObservable<bool> OnApplicationFocusAsObservable()
        {
            return applicationFocus ?? (applicationFocus = new Subject<bool>());
        }

        internal static Coroutine StartRoutine(IEnumerator routine)
        {
            EnsureOnMainThread();
            return instance.StartCoroutine(routine);
        }

        // Calls the action at that point of every frame until the result is disposed.
        internal static IDisposable AddFrameAction(FrameCountType type, Action action)
        {
            var item = new FrameAction(action);
            var list = type == FrameCountType.EndOfFrame ? endOfFrameActions : updateActions;
            lock (hookGate) list.Add(item);
            EnsureOnMainThread();
            return Disposable.Create(() =>
            {
                item.Removed = true;
                lock (hookGate) list.Remove(item);
            });
        }

        // Runs the action in the first Update whose Time.time is at least the given seconds later.
        internal static IDisposable ScheduleAfter(float seconds, Action action)
        {
            var cancel = new SerialDisposable();
            Action<object> register = _ =>
            {
                if (cancel.IsDisposed) return;
                float due = Time.time + seconds;
                IDisposable handle = null;
                handle = AddFrameAction(FrameCountType.Update, () =>
                {
                    if (Time.time < due) return;
                    handle.Dispose();
                    action();
                });
                cancel.Disposable = handle;
            };
            if (IsInMainThread) register(null); else Post(register, null);
            return cancel;
        }

        private void Awake()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            StartCoroutine(EndOfFrameLoop());
        }

        private void Update()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            List<KeyValuePair<Action<object>, object>> work;
            lock (queueGate)
            {
                work = queue;
                queue = new List<KeyValuePair<Action<object>, object>>();
            }
            foreach (var item in work)
            {
                try { item.Key(item.Value); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
            RunFrameActions(updateActions);
        }

        private IEnumerator EndOfFrameLoop()
        {
            while (true)
            {
                yield return new WaitForEndOfFrame();
                RunFrameActions(endOfFrameActions);
            }
        }

        private static void RunFrameActions(List<FrameAction> list)
        {
            FrameAction[] snapshot;
            lock (hookGate) snapshot = list.ToArray();
            foreach (var item in snapshot)
            {
                if (item.Removed) continue;
                try { item.Action(); }
                catch (Exception ex)
                {
                    // like a coroutine that threw: logged and stopped
                    Debug.LogException(ex);
                    item.Removed = true;
                    lock (hookGate) list.Remove(item);
                }
            }
        }

        private void OnApplicationPause(bool pause)
        {
            if (applicationPause != null) applicationPause.OnNext(pause);
        }

        private void OnApplicationFocus(bool focus)
        {
            if (applicationFocus != null) applicationFocus.OnNext(focus);
        }

        // The engine was reset or the object destroyed: pending work and frame actions go with it.
        private void OnDestroy()
        {
            if (!ReferenceEquals(instance, this)) return;
            instance = null;
            mainThreadId = -1;
            lock (queueGate) queue.Clear();
            lock (hookGate) { updateActions.Clear(); endOfFrameActions.Clear(); }
        }

        private sealed class FrameAction
        {
            public readonly Action Action;
            public volatile bool Removed;
            public FrameAction(Action action) { Action = action; }
        }
    }
}
