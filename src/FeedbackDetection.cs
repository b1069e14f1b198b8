/*
 * Each call to Update asks the native audio driver, through the AudioEngine instance's handle,
 * whether feedback was detected, and raises FeedbackDetected if so. Handlers run synchronously on
 * the thread that calls Update.
 */
using System;
using System.Runtime.InteropServices;

public static class FeedbackDetection
{
    [DllImport("PrivarenDSP", EntryPoint = "AudioDriverFeedbackDetected")]
    private static extern bool AudioDriverFeedbackDetected(UIntPtr nativeHandle);

    /// <summary>
    /// Starts as an empty delegate, so the invocation in Update needs no null check.
    /// </summary>
    static FeedbackDetectedHandler FeedbackDetectedHandler_ = () => { };

    public static event FeedbackDetectedHandler FeedbackDetected
    {
        add
        {
            FeedbackDetectedHandler comparand;
            FeedbackDetectedHandler feedbackDetectedHandler = FeedbackDetectedHandler_;

            do
            {
                comparand = feedbackDetectedHandler;
                // CompareExchange returns the value it found there. If another thread changed the
                // field after it was read, the loop retries with that value, so concurrent adds
                // are not lost.
                feedbackDetectedHandler = System.Threading.Interlocked.CompareExchange(ref FeedbackDetectedHandler_,
                    comparand + value, comparand);
            } while (feedbackDetectedHandler != comparand);
        }
        remove
        {
            FeedbackDetectedHandler comparand;
            FeedbackDetectedHandler feedbackDetectedHandler = FeedbackDetectedHandler_;

            do
            {
                comparand = feedbackDetectedHandler;
                feedbackDetectedHandler = System.Threading.Interlocked.CompareExchange(ref FeedbackDetectedHandler_,
                    comparand - value, comparand);
            } while (feedbackDetectedHandler != comparand);
        }
    }

    public delegate void FeedbackDetectedHandler();

    public static void Update()
    {
        AudioEngine audioEngine = AudioEngine.Instance;
        bool feedbackDetected = AudioDriverFeedbackDetected(audioEngine.NativeHandle);
        if (feedbackDetected)
            FeedbackDetectedHandler_();
    }
}
