/*
 * Static entry point for platform services. DLC and purchase calls go to s_controller when it
 * implements IDlcController; otherwise a fallback runs that treats content as owned and installed.
 * Achievement unlocks bypass the controller and go straight to SteamController. Initialize sets
 * s_controller and must run before the routed calls; a second call only logs an error. The two
 * events let other code react to asset bundle setup and chapter purchases.
 */
using UnityEngine;
using System;
using AssetBundles;

public class ServicesController
{
    /// <summary>
    /// Set once by Initialize; every routed call tests it for IDlcController.
    /// </summary>
    public static IServiceController    s_controller;

    public static event Action          DlcInstalledEvent;
    public static event Action<ChaptersSettings.Chapters>    DlcPurchasedEvent;

    public static void Initialize()
    {
        if( s_controller != null )
        {
            Debug.LogError( "ServicesController already initialized" );
            return;
        }

        // Uses the mobile controller as the active service.
        s_controller = MobileController.Instance;
        Debug.Log("Mobile initialized");
    }

    #region Controller Implementation
    public static void UnlockAchievement( string id )
    {
        SteamController.UnlockAchievement(id);
    }

    public static void UnlockAchievement(string[] id)
    {
        SteamController.UnlockAchievement(id);
    }

    public static bool IsDlcPurchased(ChaptersSettings.Chapters chapter)
    {
        // Fallback returns true: without a DLC controller every chapter counts as purchased; packs
        // below follow the same rule.
        return CheckControllerTypeAndApply<IDlcController, bool>( ( IDlcController c ) => { return c.IsDlcPurchased( chapter ); } , () => { return true; });
    }

    public static bool IsPackPurchased(PurchaseSettings.Packs pack)
    {
        return CheckControllerTypeAndApply<IDlcController, bool>((IDlcController c) => { return c.IsPackPurchased(pack); }, () => { return true; });
    }

    public static bool IsDlcInstalled( ChaptersSettings.Chapters chapter )
    {
		// Fallback also starts the asset bundle manager with a callback that raises
		// DlcInstalledEvent.
		return CheckControllerTypeAndApply<IDlcController, bool>( ( IDlcController c ) => { return c.IsDlcInstalled( chapter ); },
            () => { InitializeAssetBundleManager(); return true; });
    }

    public static void InstallDlc( ChaptersSettings.Chapters chapter )
    {
		CheckControllerTypeAndApply<IDlcController>((IDlcController c) => { c.InstallDlc(chapter); },
            () => { InitializeAssetBundleManager(); });
    }

    public static void PurchasePack(PurchaseSettings.Packs pack)
    {
        CheckControllerTypeAndApply<IDlcController>((IDlcController c) => { c.PurchasePack(pack); },
            () => {  });
    }

    public static float GetDlcDownloadProgress( ChaptersSettings.Chapters chapter )
    {
		// Fallback reports 100 as the progress value.
		return CheckControllerTypeAndApply<IDlcController, float>( ( IDlcController c ) => { return c.GetDlcDownloadProgress( chapter ); }, () => { return 100f; });
    }

    public static PurchaseData GetPurchaseData(PurchaseSettings.Packs pack)
    {
        // Fallback yields null, so callers need a null check.
        return CheckControllerTypeAndApply<IDlcController, PurchaseData>((IDlcController c) => { return c.GetPurchaseData(pack); }, () => { return null; });
    }

    public static void RestorePurchases()
    {
        CheckControllerTypeAndApply<IDlcController>((IDlcController c) => { c.RestorePurchases(); },
            () => {  });
    }

    public static void InitializeAssetBundleManager()
    {
		AssetBundleManager.Initialize( () =>
		{
			if( DlcInstalledEvent != null )
			{
				DlcInstalledEvent();
			}
		} );
    }

    public static void OnDlcPurchased( ChaptersSettings.Chapters chapter )
    {
        if( DlcPurchasedEvent != null )
        {
            DlcPurchasedEvent( chapter );
        }
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Wraps both actions into functions returning null, so a single generic helper does the type
    /// check for void and value calls alike.
    /// </summary>
    private static void CheckControllerTypeAndApply<T>( Action<T> applyIfCasted, Action applyElse = null ) where T : class
    {
        Func<T, object> applyIf = ( T c ) => { if( applyIfCasted != null ) { applyIfCasted( c ); } return null; };
        Func<object> applyElseF = () => { if( applyElse != null ) { applyElse(); } return null; };
        CheckControllerTypeAndApply<T, object>( applyIf, applyElseF );
    }

    private static TResult CheckControllerTypeAndApply<T, TResult>( Func<T, TResult> applyIfCasted, Func<TResult> applyElse = null ) where T : class
    {
        // A null s_controller also fails this test, so calls made before Initialize take the
        // fallback and log a warning.
        if( !( s_controller is T ) )
        {
            Debug.LogWarning( "Current service controller doesn't implement " + typeof( T ) );
            // Without a fallback the default value is returned, such as false, 0 or null.
            return applyElse != null ? applyElse() : default( TResult );
        }

        return applyIfCasted != null ? applyIfCasted( s_controller as T ) : default( TResult );
    }
    #endregion
}
