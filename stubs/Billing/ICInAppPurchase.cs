// Stand-in for the iOS billing plugin's ICInAppPurchase: Init makes the named products known to the billing
// service (their prices come from the store, which has none for them here); RetrieveProduct hands back
// purchases that finished while the game was away, and none ever do: every answer is given when made.
public class ICInAppPurchase
{
	private static ICInAppPurchase s_instance;

	public static ICInAppPurchase GetInstance()
	{
		if (s_instance == null)
		{
			s_instance = new ICInAppPurchase();
		}
		return s_instance;
	}

	public void Init(string[] productIds, string sharedSecret)
	{
		foreach (string productId in productIds)
		{
			if (!BillingService.Knows(productId))
			{
				BillingService.AddProduct(productId, 0.0f);
			}
		}
	}

	public string RetrieveProduct()
	{
		return null;
	}
}
