/*
 * Declares payment step and result enums. Dispose on PaymentProcess is empty, so disposing it has
 * no effect.
 */
using Newtonsoft.Json.Linq;
using System;

public class PaymentProcess : IDisposable
{
    public enum PaymentStep
    {
        CreatingPayment = 1,
        ValidatingPayment
    }

    public enum PaymentResult
    {
        Purchased = 1,
        FailedNoInternet,
        FailedAlreadyPremium,
        Failed,
        ValidationFailed,
        Cancelled,
        Upgraded,
        NullTransaction
    }

    public void Dispose()
    {
    }
}
