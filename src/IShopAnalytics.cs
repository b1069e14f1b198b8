/*
 * Reports shop events: settings and profile opened by SKU, button clicks, and entry with currency
 * items.
 */
using System.Collections.Generic;

public interface IShopAnalytics
{
	void SettingsOpened(string sku);

	void ProfileOpened(string sku);

	void SendButtonClicked(string action);

	void ShopEntered(Dictionary<string, object> currencyItems);
}
