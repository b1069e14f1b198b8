/// <summary>
/// The action button opens the page for updating a failed payment.
/// </summary>
public class PaymentErrorNotificationContent : NotificationContentWithAction<PaymentErrorNotification>
{
    protected override void ReactToButtonClick()
    {
        FailedPaymentsNotificationPage.ShowPaymentUpdatePage();
    }
}
