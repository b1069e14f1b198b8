/*
 * Adds a shop item that carries a cheaper item to compare against, and a view that labels the
 * price comment as all instruments or the current one and restyles the most popular entry's price
 * text and button.
 */
using UnityEngine;
using UnityEngine.UI;

public class ComparisonShopProduct : ShopItem
{
	public ShopItem cheaperComparisonProduct;

	public ComparisonShopProduct(fWQaNPB shop, JNEcEdf purchaseFlow, NFGREcB store = null) : base(shop, purchaseFlow, store) { }
}

public class ShopItemView2 : ShopItemView
{
	public Font mostPopularFont;

	public Color mostPopularFontColor;

	public Color mostPopularButtonColor;

	protected override void SetCommentText(bool yearly, bool hasAIVoice, bool extraOption)
	{
		if (hasAIVoice)
		{
			priceComment.text = "All instruments";
		}
		else
		{
			priceComment.text = ProfileManager.CurrentInstrument.DisplayString();
		}
	}

	protected override void SetMostPopular(bool isMostPopular)
	{
		base.SetMostPopular(isMostPopular);
		// Styling is applied only when true; a false call leaves the font and colors as they
		// already are.
		if (isMostPopular)
		{
			price.font = mostPopularFont;
			price.color = mostPopularFontColor;
			ButtonAnimator.ChangeGraphicColor(buttonImage, mostPopularButtonColor);
		}
	}
}
