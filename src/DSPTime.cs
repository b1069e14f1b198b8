/*
 * A timestamp counted in raw native clock ticks. The static constructor reads the clock period
 * once as a fraction of a second and turns it into a multiplier and a divisor. The operators use
 * these to convert tick differences to TimeSpan and TimeSpan offsets back to native ticks.
 * Equality compares raw ticks.
 */
using System;
using System.Runtime.InteropServices;

public struct DSPTime
{
    public readonly long Ticks;

    private static long nativeTicksToStopwatchTicksNum;
    private static long nativeTicksToStopwatchTicksDenom;

    private DSPTime(long ticks)
    {
        Ticks = ticks;
    }

    [DllImport("PrivarenDSP")]
    private static extern PeriodInfo YDSPTimeInfo();

    [DllImport("PrivarenDSP")]
    private static extern long YDSPTimeNow();

    /// <summary>
    /// A period of 1/1000000 s gives a multiplier of 10 and a divisor of 1, so one native tick is
    /// ten TimeSpan ticks; 1/1000000000 s gives a multiplier of 1 and a divisor of 100.
    /// </summary>
    static DSPTime()
    {
        PeriodInfo info = YDSPTimeInfo();
        // If clock runs faster than our tick, we need to multiply
        // Otherwise we divide our clock period to tick equivalent
        if (info.periodDenomerator <= TimeSpan.TicksPerSecond)
        {
            // To prevent loss of precision, we first divide, then multiply
            nativeTicksToStopwatchTicksNum = info.periodNumerator * (TimeSpan.TicksPerSecond / info.periodDenomerator);
            nativeTicksToStopwatchTicksDenom = 1;
        }
        else
        {
            nativeTicksToStopwatchTicksNum = info.periodNumerator;
            nativeTicksToStopwatchTicksDenom = info.periodDenomerator / TimeSpan.TicksPerSecond;
        }
    }

    private static long NativeToTicks(long nativeTicks)
    {
        // We may lose some precision before adding to time

        return (nativeTicks * nativeTicksToStopwatchTicksNum / nativeTicksToStopwatchTicksDenom);
    }

    private static long TicksToNative(long ticks)
    {
        return (ticks * nativeTicksToStopwatchTicksDenom / nativeTicksToStopwatchTicksNum);
    }

    /// <summary>
    /// Takes the value in native ticks as is, with no conversion.
    /// </summary>
    public static DSPTime FromNativeTicks(long ticks)
    {
        return new DSPTime(ticks);
    }

    public static DSPTime Now
    {
        get { return new DSPTime(YDSPTimeNow()); }
    }

    public static bool operator ==(DSPTime left, DSPTime right)
    {
        return left.Ticks == right.Ticks;
    }

    public static bool operator !=(DSPTime left, DSPTime right)
    {
        return !(left == right);
    }

    /// <summary>
    /// Only the difference is scaled, so absolute native values never pass through the conversion.
    /// </summary>
    public static TimeSpan operator -(DSPTime left, DSPTime right)
    {
        return TimeSpan.FromTicks(NativeToTicks(left.Ticks - right.Ticks));
    }

    public static DSPTime operator +(DSPTime left, TimeSpan right)
    {
        return new DSPTime(left.Ticks + TicksToNative(right.Ticks));
    }

    public static DSPTime operator -(DSPTime left, TimeSpan right)
    {
        return left + right.Negate();
    }

    public override bool Equals(object right)
    {
        if (!(right is DSPTime))
            return false;

        return this == (DSPTime) right;
    }

    public override int GetHashCode()
    {
        // Casts Ticks to int, so equal times give equal hashes.
        return (int) Ticks;
    }
    
    /// <summary>
    /// Sequential layout makes the two fields match, in order, the struct the native call returns
    /// by value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct PeriodInfo
    {
        public long periodNumerator;
        public long periodDenomerator;
    }
}
