/// <summary>
/// Concrete billing-details page with an empty body, so all of its behaviour comes from
/// PaymentDetailsPageBase.
/// </summary>
public class PaymentDetailsPage : PaymentDetailsPageBase<PaymentDetailsPage>
{
}
