/// <summary>
/// One row of offer lookup: the id is returned only on exact instrument and currency match and a
/// product name containing the key; names containing "all" count as Guitar.
/// </summary>
internal class ProductOfferEntry
{
	private Instrument instrument;
	private string currency;
	private string productKey;
	private string offerId;
	public ProductOfferEntry(Instrument instrument, string currency, string productKey, string offerId)
	{
		this.instrument = instrument;
		this.currency = currency;
		this.productKey = productKey;
		this.offerId = offerId;
	}
	public string GetOfferId(Instrument instrument, string productName, string currency)
	{
		if (productName.Contains("all"))
		{
			instrument = Instrument.Guitar;
		}
		if (instrument == this.instrument && productName.Contains(productKey) && currency == this.currency)
		{
			return offerId;
		}
		return null;
	}
}
