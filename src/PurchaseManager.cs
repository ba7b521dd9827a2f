/*
 * Connects the menu to the in-app store. Product IDs listed in the two inspector arrays are
 * registered as consumable or non-consumable, and buy buttons pass an array index that becomes a
 * purchase request. The store answers through the IStoreListener callbacks. ProcessPurchase
 * credits coins or infinite life to GlobalControl.Instance, saves, and tells the scene's
 * MainMenuManager to show a popup. The store controller is held in static fields, so it outlives
 * this object and later instances skip initialization.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class PurchaseManager : MonoBehaviour, IStoreListener
{
	/// <summary>
	/// Shared by all instances and filled only by OnInitialized.
	/// </summary>
	private static IStoreController m_StoreController;
	private static IExtensionProvider m_StoreExtensionProvider;
	
	//IAP
	public string[] IAPConsumableNames; //your consumable IAPs
	public string[] IAPNonConsumableNames; //Names of your non-consumable IAPs
	/// <summary>
	/// Coin amount of the latest consumable purchase, set from the product ID in ProcessPurchase.
	/// </summary>
	int BuyCoinsAmount;

	void Start()
	{
		if (m_StoreController==null)
		{
			InitializePurchasing();
		}
	}

	public void InitializePurchasing() 
	{
		// Prevents registering the products a second time once initialization has succeeded.
		if (IsInitialized())
		{
			return;
		}
		
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		
		foreach(string productID in IAPConsumableNames) //add consumables
		{
			builder.AddProduct(productID, ProductType.Consumable);
		}
		
		foreach(string productID in IAPNonConsumableNames) //add non-consumables
		{
			builder.AddProduct(productID, ProductType.NonConsumable);
		}
		
		// Asynchronous: completion arrives later through OnInitialized or OnInitializeFailed.
		// Until then, BuyProductID refuses purchases.
		UnityPurchasing.Initialize(this, builder);
	}

	private bool IsInitialized()
	{
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}
	
	//BUY BUTTONS
	public void BuyConsumable(int ConsumableIndex) 
	{
		// The index must be within the array, otherwise an IndexOutOfRangeException is thrown.
		BuyProductID(IAPConsumableNames[ConsumableIndex]);
	}
	public void BuyNonConsumable(int NonConsumableIndex) 
	{
		BuyProductID(IAPNonConsumableNames[NonConsumableIndex]);
	}
	
	void BuyProductID(string productId)
	{
		if (IsInitialized())
		{
			Product product = m_StoreController.products.WithID(productId);
			
			if (product != null && product.availableToPurchase)
			{
				Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
				// The outcome arrives through ProcessPurchase or OnPurchaseFailed.
				m_StoreController.InitiatePurchase(product);
			}
			else
			{
				Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
			}
		}
		else
		{
			Debug.Log("BuyProductID FAIL. Not initialized.");
		}
	}

	public void RestorePurchases()
	{
		if (!IsInitialized())
		{
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}
		// Restore is only attempted on Apple platforms. Restored items are delivered again through
		// ProcessPurchase.
		if (Application.platform==RuntimePlatform.IPhonePlayer || Application.platform==RuntimePlatform.OSXPlayer)
		{
			Debug.Log("RestorePurchases started ...");
			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
			apple.RestoreTransactions((result) => {
				Debug.Log("RestorePurchases continuing: " + result +". If no further messages, no purchases available to restore.");
			});
		}
		else
		{
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}
	
	//INTERFACE OVERWRITE
	public void OnInitialized (IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log("OnInitialized: PASS");
		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;
	}
	
	public void OnInitializeFailed (InitializationFailureReason error)
	{
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
	}

	public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs args) //processing purchase
	{
		//check all Consumable IAP's
		foreach(string consumableID in IAPConsumableNames)
		{	
			print("FIND now: " + consumableID);
			// The ordinal comparison requires an exact, case-sensitive match. Each consumable ID
			// then maps to its coin count; for example, the 500 ID adds 500 coins.
			if(String.Equals(args.purchasedProduct.definition.id, consumableID, StringComparison.Ordinal))
			{	
				switch (consumableID)
				{
					case "com.dp.papandapanda.250coins":
					BuyCoinsAmount = 250;
					break; 

					case "com.dp.papandapanda.500coins":
					BuyCoinsAmount = 500;
					break; 

					case "com.dp.papandapanda.1000coins":
					BuyCoinsAmount = 1000;
					break;

					case "com.dp.papandapanda.2500coins":
					BuyCoinsAmount = 2500;
					break;
				}
				// Coins are credited and saved before the popup is shown. The popup needs an
				// object named MainMenuManager with that component in the loaded scene.
				GlobalControl.Instance.CoinsAmount += BuyCoinsAmount;
				GlobalControl.Instance.SaveGameSettings();
				//show popup panel
				GameObject.Find("MainMenuManager").GetComponent<MainMenuManager>().BougthCoinsApply(BuyCoinsAmount);
				
				Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
				break;
			}
		}
		
		//check all Non-Consumable IAP's
		foreach(string nonconsumableID in IAPNonConsumableNames)
		{
			if(String.Equals(args.purchasedProduct.definition.id, nonconsumableID, StringComparison.Ordinal))
			{	
				// Infinite life also raises MaxCatLooseAllowed to 100.
				GlobalControl.Instance.InfiniteLife = true;
				GlobalControl.Instance.MaxCatLooseAllowed = 100;
				GlobalControl.Instance.SaveGameSettings();

				//show popup panel
				GameObject.Find("MainMenuManager").GetComponent<MainMenuManager>().BougthInfiniteLifeApply();
				
				Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));			
				break;
			}
		}
		
		// Complete tells the store the purchase is finished, including for IDs that match neither
		// list.
		return PurchaseProcessingResult.Complete;
	}
	
	/// <summary>
	/// Shows the error popup, and like ProcessPurchase it relies on a MainMenuManager object being
	/// in the scene.
	/// </summary>
	public void OnPurchaseFailed (Product product, PurchaseFailureReason failureReason) 
	{
		//show failed purchase notification
		GameObject.Find("MainMenuManager").GetComponent<MainMenuManager>().ShowErrorPurchasePanel();
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
	}

}
