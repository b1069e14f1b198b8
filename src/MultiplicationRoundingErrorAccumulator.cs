/*
 * Scales integers by a multiplier, rounding each result and carrying the error into the next call:
 * 1×0.5 twice yields 0, then 1.
 */
using System;


public class MultiplicationRoundingErrorAccumulator
{
    double accumulatedError;

    public MultiplicationRoundingErrorAccumulator()
    {

    }

    public int Multiply(int value, double multiplier)
    {
        double mul = multiplier * value - accumulatedError;
        double round = Math.Round(mul);
        accumulatedError = round - mul;
        return (int)round;
    }


    public void Reset()
    {

        accumulatedError = 0;
    }

}
