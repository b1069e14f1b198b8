/*
 * Shows a comparison product's price per month beside its cheaper item's monthly amount, and
 * suppresses the base view's most-popular styling and comment text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopItemViewHigherIosPrices : ShopItemView
{
	public Text lowerCurrency;

	public Text lowerPrice;

	public override void SetUI(ShopItem product, bool highlight = false, bool? option = default(bool?))
	{
		// The highlight argument is ignored; false is always passed on.
		base.SetUI(product, false, option);
		// The cast throws unless the product is a ComparisonShopProduct, and
		// cheaperComparisonProduct must be set.
		ComparisonShopProduct comparisonProduct = (ComparisonShopProduct)product;
		currency.text = comparisonProduct.Currency + " / month";
		lowerPrice.text = comparisonProduct.cheaperComparisonProduct.MonthlyAmount.ToString("0.00");
		lowerCurrency.text = comparisonProduct.cheaperComparisonProduct.Currency + " / month";
	}

	protected override void SetMostPopular(bool isMostPopular)
	{
	}

	protected override void SetCommentText(bool yearly, bool hasAIVoice, bool extraOption)
	{
	}

	protected override void SetMonthsLabel(bool yearly)
	{
		month.text = ((!yearly) ? "Billed monthly" : "Billed yearly");
	}
}
