/// <summary>
/// Second billing-details page type with an empty body, getting all behaviour from
/// PaymentDetailsPageBase.
/// </summary>
public class PaymentDetailsVerticalPage : PaymentDetailsPageBase<PaymentDetailsVerticalPage>
{
}
