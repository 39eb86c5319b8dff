// Stand-in for the billing plugin's CInAppPurchaseProduct: a product read from the plugin's tagged
// description, e.g. "<UnityIAP_Key=Product><UnityIAP_Key=ProductIdentifier>id</UnityIAP_Key>
// <UnityIAP_Key=Price>1.99</UnityIAP_Key><UnityIAP_Key=CurrencySymbol>$</UnityIAP_Key></UnityIAP_Key>".
// A product made this way is known to the billing service with its price.
using System.Globalization;
using System.Text.RegularExpressions;

public class CInAppPurchaseProduct
{
	private static readonly Regex s_key = new Regex("<UnityIAP_Key=(\\w+)>([^<]*)</UnityIAP_Key>");

	private string mProductIdentifier = string.Empty;
	private float mPrice;
	private string mCurrencySymbol = string.Empty;

	public CInAppPurchaseProduct(string description)
	{
		foreach (Match match in s_key.Matches(description))
		{
			string value = match.Groups[2].Value;
			switch (match.Groups[1].Value)
			{
				case "ProductIdentifier":
					mProductIdentifier = value;
					break;
				case "Price":
					if (!float.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out mPrice))
					{
						float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out mPrice);
					}
					break;
				case "CurrencySymbol":
					mCurrencySymbol = value;
					break;
			}
		}
		BillingService.AddProduct(mProductIdentifier, mPrice);
	}

	public string GetProductIdentifier()
	{
		return mProductIdentifier;
	}

	public float GetPrice()
	{
		return mPrice;
	}

	public string GetCurrencySymbol()
	{
		return mCurrencySymbol;
	}
}
