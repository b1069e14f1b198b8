/// <summary>
/// Opens the payment update page from the failed payments notification page.
/// </summary>
public class FailedPaymentPath : DeepLinkPath
{
    public override void Follow(string origin)
    {
        FailedPaymentsNotificationPage.ShowPaymentUpdatePage();
    }
}
