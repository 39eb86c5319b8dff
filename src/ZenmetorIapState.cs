/*
 * Purchase flow states and product lookup outcomes for in-app purchases.
 */
using UnityEngine;

public enum ZenmetorIapState
{
	Uninitialized,
	RequestingProducts,
	Unavailable,
	Ready,
	Purchasing
}

public enum RequestProductDetailsResult
{
	None,
	Found,
	NotFound
}
