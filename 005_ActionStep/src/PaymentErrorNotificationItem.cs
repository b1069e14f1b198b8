public class PaymentErrorNotificationItem : NotificationItemWithAction<PaymentErrorNotification> {
    protected override void ReactToButtonClick() {
        // Opens the page for updating payment details.
        FailedPaymentsNotificationPage.ShowPaymentUpdatePage();
    }
}
