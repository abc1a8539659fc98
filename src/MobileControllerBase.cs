/*
 * Base component for in-app purchases. It keeps one instance alive across scene loads and leaves
 * store setup and buying to subclasses. It answers whether chapters and packs are owned. Ownership
 * checks look first at flags saved in user settings, then at the per-pack PurchaseData in
 * m_Purchases. Start fills m_Purchases through InitializePurchasesPacks before
 * DoInitializePurchasing runs. Subclasses call OnPackPurchased to turn one pack purchase into
 * chapter purchase events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public abstract class MobileControllerBase : MonoBehaviour, IDlcController, IServiceController
{
    /// <summary>
    /// Maps each pack to its store data; InitializePurchasesPacks fills it, and the ownership and
    /// purchase methods read it.
    /// </summary>
    protected Dictionary<PurchaseSettings.Packs, PurchaseData> m_Purchases = new Dictionary<PurchaseSettings.Packs, PurchaseData>();

    protected const string logPrefix = "MobileController: ";

    /// <summary>
    /// First instance to start; any later instance destroys itself in Start without initializing
    /// purchasing.
    /// </summary>
    protected static MobileControllerBase s_instance;

    private void Start()
    {
        if (s_instance != null)
        {
            Destroy(gameObject);
            return;
        }

        s_instance = this;
        DontDestroyOnLoad(gameObject);

        InitializePurchasing();
    }

    private void InitializePurchasing()
    {
        // Skips everything when the subclass reports it is already set up; packs are registered
        // before the store is initialized so the dictionary is ready for its results.
        if (!IsInitialized())
        {
            InitializePurchasesPacks();
            DoInitializePurchasing();
        }
    }

    protected abstract bool IsInitialized();

    protected abstract void InitializePurchasesPacks();

    #region Initialize

    protected abstract void DoInitializePurchasing();

    #endregion

    #region Purchases

    protected abstract void BuyProductID(string productId);

    #endregion
    
    public bool IsDlcPurchased(ChaptersSettings.Chapters chapter)
    {
        bool res = false;
        // A chapter counts as owned when a flag under its own enum name is saved, or when the
        // MainAndBlissfulSleep bundle flag is saved.
        res |= SaveLoadManager.UserSettings.GetValue(chapter.ToString(), false);
        res |= SaveLoadManager.UserSettings.GetValue(PurchaseSettings.Packs.MainAndBlissfulSleep.ToString(), false);

        if (res)
        {
            return true;
        }

		// Otherwise a chapter is owned when any purchased pack lists it in ChaptersForUnlock in
		// PurchaseSettings.
		foreach (var purchase in m_Purchases)
        {
            if (purchase.Value.IsPurchased)
            {
                foreach (ChaptersSettings.Chapters ch in BalanceSingleton<PurchaseSettings>.instance.Settings[purchase.Key].ChaptersForUnlock)
                {
                    if (chapter == ch)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Installation is always reported complete and progress as 1, so there is nothing to download
    /// on this path.
    /// </summary>
    public bool IsDlcInstalled(ChaptersSettings.Chapters chapter)
    {
        return true;
    }

    public void InstallDlc(ChaptersSettings.Chapters chapter)
    {

    }

    public float GetDlcDownloadProgress(ChaptersSettings.Chapters chapter)
    {
        return 1f;
    }

    public void PurchasePack(PurchaseSettings.Packs pack)
    {
        if (m_Purchases.ContainsKey(pack))
        {
            // Sends the pack's store product id from m_Purchases to the subclass's BuyProductID.
            BuyProductID(m_Purchases[pack].Id);
        }
        else
        {
            Debug.LogError(logPrefix + "Can't find info about pack: " + pack.ToString());
        }
    }

    public bool IsPackPurchased(PurchaseSettings.Packs pack)
    {
        bool res = false;
        // Same saved-flag rule as for chapters: the pack's own flag or the MainAndBlissfulSleep
        // flag makes it owned before the store data is consulted.
        res |= SaveLoadManager.UserSettings.GetValue(pack.ToString(), false);
        res |= SaveLoadManager.UserSettings.GetValue(PurchaseSettings.Packs.MainAndBlissfulSleep.ToString(), false);

        if (res)
        {
            return true;
        }

		if (m_Purchases.ContainsKey(pack))
        {
            return m_Purchases[pack].IsPurchased;
        }

        return false;
    }

    /// <summary>
    /// Raises one DlcPurchasedEvent through ServicesController for every chapter the bought pack
    /// unlocks.
    /// </summary>
    protected void OnPackPurchased(PurchaseSettings.Packs pack)
    {
        if (BalanceSingleton<PurchaseSettings>.instance.Settings.ContainsKey(pack))
        {
            foreach (ChaptersSettings.Chapters ch in BalanceSingleton<PurchaseSettings>.instance.Settings[pack].ChaptersForUnlock)
            {
                ServicesController.OnDlcPurchased(ch);
            }
        }
        else
        {
            Debug.LogError(logPrefix + "Can't find info about pack: " + pack.ToString());
        }
    }

    /// <summary>
    /// Unknown packs log an error and yield null, so callers must handle a missing entry.
    /// </summary>
    public PurchaseData GetPurchaseData(PurchaseSettings.Packs pack)
    {
		if (m_Purchases.ContainsKey(pack))
        {
            return m_Purchases[pack];
        }

        Debug.LogError(logPrefix + "Can't find info about pack: " + pack.ToString());
        return null;
    }

    public abstract void RestorePurchases();
}
