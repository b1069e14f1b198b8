/// <summary>
/// Its action button opens the payment update page.
/// </summary>
public class PaymentErrorNotificationItem : NotificationItemWithAction<PaymentErrorData> {
    protected override void ReactToButtonClick() {
        FailedPaymentsNotificationPage.ShowPaymentUpdatePage();
    }
}
