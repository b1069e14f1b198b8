/// <summary>
/// Looks up an offer id for a product name and currency under the profile's current instrument by
/// asking each entry in list order. The first non-null answer is returned, and null comes back when
/// no entry matches.
/// </summary>
internal class ProductOfferTable
{
	public ProductOfferTable()
	{
	}
	/// <summary>
	/// Sixteen rows, one for each instrument, currency and yearly or monthly product id, built once
	/// when the class is first used; the first matching row in this order decides the result.
	/// </summary>
	private static readonly System.Collections.Generic.IList<ProductOfferEntry> Entries = new System.Collections.Generic.List<ProductOfferEntry>
	{
		new ProductOfferEntry(Instrument.Guitar, "EUR", SubscriptionProductInfo.GetYearlyId(false), "12"), new ProductOfferEntry(Instrument.Guitar, "USD", SubscriptionProductInfo.GetYearlyId(false), "11"), new ProductOfferEntry(Instrument.Guitar, "EUR", SubscriptionProductInfo.GetMonthlyId(false), "10"), new ProductOfferEntry(Instrument.Guitar, "USD", SubscriptionProductInfo.GetMonthlyId(false), "9"), new ProductOfferEntry(Instrument.Drums, "EUR", SubscriptionProductInfo.GetYearlyId(false), "8"), new ProductOfferEntry(Instrument.Drums, "USD", SubscriptionProductInfo.GetYearlyId(false), "5"), new ProductOfferEntry(Instrument.Drums, "EUR", SubscriptionProductInfo.GetMonthlyId(false), "7"), new ProductOfferEntry(Instrument.Drums, "USD", SubscriptionProductInfo.GetMonthlyId(false), "6"), new ProductOfferEntry(Instrument.Voice, "EUR", SubscriptionProductInfo.GetYearlyId(false), "13"), new ProductOfferEntry(Instrument.Voice, "USD", SubscriptionProductInfo.GetYearlyId(false), "14"), new ProductOfferEntry(Instrument.Voice, "EUR", SubscriptionProductInfo.GetMonthlyId(false), "16"), new ProductOfferEntry(Instrument.Voice, "USD", SubscriptionProductInfo.GetMonthlyId(false), "15"), new ProductOfferEntry(Instrument.Bass, "EUR", SubscriptionProductInfo.GetYearlyId(false), "4"), new ProductOfferEntry(Instrument.Bass, "USD", SubscriptionProductInfo.GetYearlyId(false), "3"), new ProductOfferEntry(Instrument.Bass, "EUR", SubscriptionProductInfo.GetMonthlyId(false), "1"), new ProductOfferEntry(Instrument.Bass, "USD", SubscriptionProductInfo.GetMonthlyId(false), "2")
	};
	/// <summary>
	/// For example, with Drums selected and a USD name containing the monthly id, rows are tried
	/// until the Drums USD monthly row answers with its id.
	/// </summary>
	public string GetOfferId(string productName, string currency)
	{
		string result = null;
		for (int i = 0; i < Entries.Count; i++)
		{
			result = Entries[i].GetOfferId(ProfileManager.CurrentInstrument, productName, currency);
			if (result != null)
			{
				return result;
			}
		}
		return result;
	}
}
/// <summary>
/// Carries no state or behavior beyond its parameterless constructor.
/// </summary>
public class AssignmentPlaceholder
{
	public AssignmentPlaceholder()
	{
	}
}
