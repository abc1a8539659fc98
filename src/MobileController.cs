using System;
using System.IO;
using UnityEngine;
using UnityEngine.Purchasing;

public class MobileController : MobileControllerBase, IStoreListener
{
    static IStoreController m_StoreController;
    static IExtensionProvider m_StoreExtensionProvider;

    public static MobileControllerBase Instance
    {
        get
        {
            return s_instance ??
                new GameObject("MobileController").AddComponent<MobileController>();
        }
    }

    protected override void InitializePurchasesPacks()
    {
        m_Purchases.Clear();
        m_Purchases.Add(PurchaseSettings.Packs.Main,                new PurchaseData("com.cyrevex.beholderfree.unlock",            false));
        m_Purchases.Add(PurchaseSettings.Packs.BlissfulSleep,       new PurchaseData("com.cyrevex.beholder.blissfulsleep.free",    false));
        m_Purchases.Add(PurchaseSettings.Packs.MainAndBlissfulSleep,new PurchaseData("com.cyrevex.beholder.allinone_bundle",      false));
    }

    protected override void DoInitializePurchasing()
    {
        var module = StandardPurchasingModule.Instance();
        if (IsTestPurchase())
        {
            module.useFakeStoreAlways = true;
            module.useFakeStoreUIMode = FakeStoreUIMode.DeveloperUser;
        }

        ConfigurationBuilder builder = ConfigurationBuilder.Instance(module);
        foreach (var pack in m_Purchases)
        {
            if (!string.IsNullOrEmpty(pack.Value.Id))
            {
                builder.AddProduct(pack.Value.Id, ProductType.NonConsumable);
            }
        }
        UnityPurchasing.Initialize(this, builder);
    }

    protected override bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    protected override void BuyProductID(string productId)
    {
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);
            if ((product != null) && product.availableToPurchase)
            {
                Debug.Log(string.Format("MobileController: Purchasing product asychronously: '{0}'", product.definition.id));
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("MobileController: BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            Debug.Log("MobileController: BuyProductID FAIL. Not initialized.");
            DoInitializePurchasing();
        }
    }

    // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
    // Apple currently requires explicit purchase restoration for IAP.
    public override void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            Debug.Log("MobileController: RestorePurchases FAIL. Not initialized.");
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer || 
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("MobileController: RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var appleExtensions = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            appleExtensions.RestoreTransactions((result) => {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                // no purchases are available to be restored.
                Debug.Log("MobileController: RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        // Otherwise ...
        else
        {
            Debug.Log("MobileController: RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    //  
    // --- IStoreListener
    //

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("MobileController: OnInitialized: PASS");

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;

        foreach (var pack in m_Purchases)
        {
            Product product = m_StoreController.products.WithID(pack.Value.Id);
            // If we found the product ...
            if (product != null)
            {
                pack.Value.Price = product.metadata.localizedPrice;
                pack.Value.LocalizedPriceString = product.metadata.localizedPriceString.Replace(",", ".");
                if (product.hasReceipt)
                {
                    pack.Value.IsPurchased = true;
                    OnPackPurchased(pack.Key);
                }
            }
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("MobileController: OnInitializeFailed InitializationFailureReason:" + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Debug.LogFormat("MobileController: ProcessPurchase '{0}'", args.purchasedProduct.definition.id);

        bool IdFound = false;
        foreach (var pack in m_Purchases)
        {
            if (string.Equals(args.purchasedProduct.definition.id, pack.Value.Id, StringComparison.Ordinal))
            {
                pack.Value.IsPurchased = true;
                IdFound = true;
                SaveLoadManager.UserSettings.SetValue(pack.Key.ToString(), true);
                SaveLoadManager.UserSettings.Save();
                OnPackPurchased(pack.Key);
                break;
            }
        }

        // Or ... an unknown product has been purchased by this user.
        if (!IdFound)
        {
            Debug.Log(string.Format("MobileController: ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }

        // Return a flag indicating whether this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. Is useful when saving purchased products to the cloud, and when that save is delayed.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("MobileController: OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

        // This is a "normal" failure and means that purchase already made at AppleStore or GooglePlay
        // and we should just mark that product as purchased if appropriated
        switch (failureReason)
        {
            case PurchaseFailureReason.DuplicateTransaction:
                {
                    foreach (var pack in m_Purchases)
                    {
                        if (string.Equals(product.definition.id, pack.Value.Id, StringComparison.Ordinal))
                        {
                            Debug.LogFormat("MobileController: OnPurchaseFailed: process DuplicateTransaction error, '{0}' unlocked", pack.Value.Id);
                            pack.Value.IsPurchased = true;
                            OnPackPurchased(pack.Key);
                            break;
                        }
                    }
                }
                break;
        }
    }

    public void Reinit()
    {
        m_StoreController = null;
        m_StoreExtensionProvider = null;
        DoInitializePurchasing();
    }

    private const string TestPurchaseFile = ".testpurchase";
    bool IsTestPurchase()
    {
        using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaClass jb = new AndroidJavaClass("com.stargaze.resourcesmanager.ApkExpansionFiles"))
            {
                AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                string dataPath = jb.CallStatic<string>("getExternalFilesDir", currentActivity);
                return File.Exists(Path.Combine(dataPath, TestPurchaseFile));
            }
        }
    }
}
