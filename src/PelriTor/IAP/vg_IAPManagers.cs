/*
 * Wraps Unity IAP for the game. It builds a catalog of consumable products from BillingShopModel
 * rows, registers each ID for the Apple and Google stores, and starts Unity purchasing with itself
 * as the store listener. After OnInitialized stores the controller and extension provider,
 * BuyProduct can start purchases. Results arrive through ProcessPurchase or OnPurchaseFailed and
 * are forwarded to the public event fields. The products list is the shared lookup every callback
 * uses to map a store ID back to an IAPProduct.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
namespace PelriTor.IAP{
	public class vg_IAPManagers : Singleton<vg_IAPManagers>, IStoreListener
	{
		/// <summary>
		/// Set only in OnInitialized and null until then; IsInitialized checks this together with
		/// the extension provider.
		/// </summary>
		private IStoreController m_StoreController;
		private IExtensionProvider m_StoreExtensionProvider;
		/// <summary>
		/// The catalog entry matched by the most recent ProcessPurchase call, or null when the
		/// purchased ID is not in products.
		/// </summary>
		private IAPProduct _buyingProduct;
		/// <summary>
		/// Holds the raw arguments of the last ProcessPurchase call, which getLastPurchaseEventArgs
		/// returns.
		/// </summary>
		private PurchaseEventArgs _lastPurchaseEventArgs;

		#region IAPProduct
		/// <summary>
		/// Serializable, so the list can be edited in the Inspector, but readProductsFromExcel
		/// replaces the list on every non-skipped initialization.
		/// </summary>
		[Serializable]
		public class IAPProduct
		{
			public UnityEngine.Purchasing.ProductType productType;
			public string productID;
			public float price;
			public string readableName="Money pack";
		}
		public List<IAPProduct> products=new List<IAPProduct>();
		#endregion
		#region public
		public bool showDebugLog=true;			
		public OnProductPurchaseEvent onPurchase=new OnProductPurchaseEvent ();
		public OnFailPurchaseProductEvent onFailPurchase=new OnFailPurchaseProductEvent ();
		public onUnrecognizedPurchaseEvent onUnrecognizedPurchase=new onUnrecognizedPurchaseEvent ();
		public onInitializeFailEvent onInitializeFail=new onInitializeFailEvent();
		#endregion

		/// <summary>
		/// Logging is always turned off here, whatever the Inspector value. If a controller exists
		/// but reports zero products and the extension provider is set, InitializePurchasing still
		/// returns early because force is false.
		/// </summary>
		public virtual void Init()
		{	
			showDebugLog =false;
			if (m_StoreController == null || m_StoreController.products.all.Length<=0) {
				InitializePurchasing(false);
			} 
		}
		private bool IsInitialized() {
			return (m_StoreController != null && m_StoreExtensionProvider != null);
		}
		
		/// <summary>
		/// Passing force as true rebuilds the catalog and re-registers with Unity IAP even when a
		/// controller already exists.
		/// </summary>
		public void InitializePurchasing(bool force=false) {
			if (IsInitialized () && !force) {
				return; 
			} 
			readProductsFromExcel();
			var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			foreach (var product in  products) {
				var ids = new IDs();
				// The same ID is registered for both stores, so each row's Name must match the
				// product ID configured on each store.
				ids.Add(product.productID, "AppleAppStore");
				ids.Add(product.productID, "GooglePlay");
				builder.AddProduct(product.productID, product.productType, ids);
			}
			// Initialization finishes asynchronously and reports back through OnInitialized or
			// OnInitializeFailed.
			UnityPurchasing.Initialize(this, builder);
		}
		/// <summary>
		/// Each row becomes a Consumable product. Its ID is row.Name, its readable name is
		/// row.TIDName resolved through TextModel, and its price is row.USD.
		/// </summary>
		public void readProductsFromExcel()
		{
			
			this.products = new List<vg_IAPManagers.IAPProduct>();
			foreach (BillingShopModel row in BillingShopModel.getAllExcelRows ()){
				var product =new vg_IAPManagers.IAPProduct();
				product.productID = row.Name;
				product.productType = UnityEngine.Purchasing.ProductType.Consumable;
				product.readableName = TextModel.findByNameAndReplaceLbs(row.TIDName);
				product.price = row.USD;
				products.Add(product);
			}
		}
		#region BUY
		public void BuyProduct(string productID)
		{	
			// Converts the ID to its position in products, then goes through the index overload.
			BuyProduct(products.FindIndex(p=>p.productID == productID));
		}
		public void BuyProduct(int index)
		{
			BuyProduct(products[index]);
		}
		/// <summary>
		/// A successful call here only starts the purchase; the outcome arrives later through
		/// ProcessPurchase or OnPurchaseFailed. Every immediate problem goes through
		/// FailPurchaseProduct: an uninitialized store, a product that is missing or not
		/// purchasable, or an exception.
		/// </summary>
		public void BuyProduct(IAPProduct iapProduct)
		{
			// The store is queried only when initialized, so WithID is never called on a null
			// controller.
			var product = IsInitialized() ? m_StoreController.products.WithID(iapProduct.productID) : null;
			try {
				
				if (IsInitialized()) {
					if (product != null && product.availableToPurchase) {
						m_StoreController.InitiatePurchase(product);
					} 
					else {
						FailPurchaseProduct("FAIL. Not purchasing product, either is not found or is not available for purchase",iapProduct);
					}
				} 
				else {
					FailPurchaseProduct("FAIL. To initialize.",iapProduct);
				}
			}
			catch (Exception e) {
				FailPurchaseProduct("FAIL. Exception during purchase"+e,iapProduct);
			}
		}
		#endregion BUY
		#region Purchase Event - virtual
		protected virtual void ProductPurchase(IAPProduct product)
		{
			if (showDebugLog) {
				Debug.Log ("-------- Purchasing product: " + product.productID + " --------");	
			}
			if(onPurchase!=null){
				onPurchase.Invoke(product);
			}
		}
		protected virtual void FailPurchaseProduct(string errorMessage,IAPProduct product)
		{
			if (showDebugLog) {
				Debug.Log ("--- FailPurchaseProduct:" + errorMessage + " product: " + product.productID + " --------");
			}
			if(onFailPurchase!=null){
				onFailPurchase.Invoke(errorMessage,product);
			}
		}
		protected virtual void UnrecognizedPurchaseProduct(string errorMessage,string productID)
		{
			if (showDebugLog) {
				Debug.Log ("--- UnrecognizedPurchaseProduct:" + errorMessage + " product: " + productID + " --------");
			}
			if(onUnrecognizedPurchase!=null)
				onUnrecognizedPurchase.Invoke(errorMessage,productID);
		}

		public virtual void InitializeFail(string errorMessage)
		{
			if (showDebugLog) {
				Debug.Log ("Initialize Failed, FailureReason:" + errorMessage);
			}

			if(onInitializeFail!=null)
			 	onInitializeFail.Invoke(errorMessage);
		}
		#endregion


		#region  StoreController - IStoreListener implementation		
		/// <summary>
		/// Called when Unity IAP is ready to make purchases.
		/// </summary>
		public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
			if (showDebugLog) {
				Debug.Log ("OnInitialized: PASS");
			}
			
			m_StoreController = controller;
			m_StoreExtensionProvider = extensions;
		}
		
		/// <summary>
		/// Called when Unity IAP encounters an unrecoverable initialization error.
		/// </summary>
		public void OnInitializeFailed(InitializationFailureReason error)
		{
			InitializeFail(error.ToString());
		}

		/// This will be called when a purchase completes.
		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
		{
			_lastPurchaseEventArgs = args;
			// Matches the store's definition ID against the catalog.
			_buyingProduct = products.Find(p=>p.productID == _lastPurchaseEventArgs.purchasedProduct.definition.id);
			// The purchase is granted only when the transaction ID is empty or contains "GPA";
			// every other transaction is reported as a failure.
			if(String.IsNullOrEmpty(args.purchasedProduct.transactionID) || args.purchasedProduct.transactionID.Contains("GPA")){
				if(_buyingProduct!=null){
					ProductPurchase(_buyingProduct);
				}
				else{
					UnrecognizedPurchaseProduct("ProcessPurchase: FAIL. Unrecognized product:",args.purchasedProduct.definition.id);	
				}
			}
			else{
				FailPurchaseProduct("Incorret Transition",_buyingProduct);					
			}

			// Complete is returned on every path, so the store treats the transaction as finished
			// whether it was granted, unrecognized or failed.
			return PurchaseProcessingResult.Complete;
		}
		private void onServerAnswer(GarnoVik.Game.ClientAction cl){
			if(cl.success()){		
				ProductPurchase(_buyingProduct);
			}
			else{
				FailPurchaseProduct("Incorret Transition",_buyingProduct);
			}
		}
		/// <summary>
		/// Called when a purchase fails.
		/// </summary>
		public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) {
			// Holds null when the store product's ID is not in the catalog, and that null is
			// passed on unchanged.
			IAPProduct founded = products.Find(p=>p.productID == product.definition.id);
			FailPurchaseProduct("Fail to purchase product. PurchaseFailureReason:"+failureReason,founded);
		}
		
		#endregion
		#region RestorePurchases
		//check if not consumed product (durable) !
		public void RestorePurchases()
		{
			if (!IsInitialized())
			{
				Debug.Log("RestorePurchases FAIL. Not initialized.");
				return;
			}
			
			// Restoring is attempted only on iOS and macOS players. On other platforms it is only
			// logged.
			if (Application.platform == RuntimePlatform.IPhonePlayer || 
			    Application.platform == RuntimePlatform.OSXPlayer)
			{
				Debug.Log("RestorePurchases started ...");

				var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
				// The callback only logs the outcome; under Unity IAP, restored transactions
				// arrive through ProcessPurchase.
				apple.RestoreTransactions((result) => {
					Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
				});
			}
			else
			{
				Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
			}
		}
		#endregion
		public Product getProductByID(string id)
		{
			// With no controller, Init starts initialization, which completes asynchronously
			// through OnInitialized.
			if(m_StoreController==null)
				Init();
			return m_StoreController.products.WithID (id);
		}
		public IStoreController getStore(){
			return m_StoreController;
		}
		public PurchaseEventArgs getLastPurchaseEventArgs(){
			return _lastPurchaseEventArgs;
		}

	}
}
