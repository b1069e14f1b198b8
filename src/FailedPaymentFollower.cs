/// <summary>
/// Opens the payment update page from the failed payments notification.
/// </summary>
public class FailedPaymentFollower : Follower
{
    public FailedPaymentFollower()
    {
    }

    public override void Follow()
    {
        FailedPaymentsNotificationPage.ShowPaymentUpdatePage();
    }
}
