/*
 * Singleton component that reports achievements to Steam and SocialManager and shows the in-game
 * menu when the Steam overlay opens. Update waits for SteamManager and requests current stats
 * once. It then keeps storing stats until a store call succeeds. Each unlock clears m_StoreStats,
 * so the following frames store again. Before each store, achievements already unlocked on Steam
 * that appear as keys in AutoUnlockedAchievement trigger an unlock of their mapped value.
 */
using UnityEngine;
using System.Collections.Generic;
using FullInspector;
using Steamworks;
using Object = UnityEngine.Object;

public class SteamController : BaseBehavior
{
    private static SteamController s_instance;

    public InGameMenuWindow InGameMenu;

    protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;

    /// <summary>
    /// Key is an achievement checked on Steam; the value is unlocked when the key is, and may hold
    /// several ids separated by spaces.
    /// </summary>
    public Dictionary<string, string> AutoUnlockedAchievement;

    private static SteamController Instance
    {
        get
        {
            // Creates a GameObject with the component when none exists; Awake then registers it as
            // s_instance.
            return s_instance ?? new GameObject("SteamController").AddComponent<SteamController>();
        }
    }
    
    private void Awake()
    {
        if( s_instance != null )
        {
            Destroy( gameObject );
            return;
        }

        s_instance = this;        
        DontDestroyOnLoad( gameObject );
    }

    private void Start()
    {
    }

    /// <summary>
    /// Static so the static UnlockAchievement can clear it; false means stats still need storing.
    /// </summary>
    static bool m_StoreStats = false;
    bool m_RequestedStats = false;
    private void Update()
    {
        if( !SteamManager.Initialized )
            return;

        // Debug builds only: releasing R while holding LeftShift resets all stats and
        // achievements, then requests them again.
        if( Debug.isDebugBuild && Input.GetKeyUp( KeyCode.R ) && Input.GetKey(KeyCode.LeftShift) )
        {
            SteamUserStats.ResetAllStats( true );
            SteamUserStats.RequestCurrentStats();
        }

        if( !m_RequestedStats )
        {
            if( !SteamManager.Initialized )
            {
                m_RequestedStats = true;
                return;
            }            
            // Keeps the request's return value, so a failed request is retried on the next frame.
            m_RequestedStats = SteamUserStats.RequestCurrentStats();            
        }
        else
        {        
            if( !m_StoreStats )
            {
                if( !SteamManager.Initialized )
                {
                    m_StoreStats = true;
                    return;
                }
                // Auto-unlocks run first, so the achievements they set are included in this same
                // store.
                UpdateAutoUnlocks();
                // A failed store leaves the flag false, so the store is retried on the next frame.
                m_StoreStats = SteamUserStats.StoreStats();
            }
        }
    }

    void UpdateAutoUnlocks()
    {
        foreach( var item in AutoUnlockedAchievement )
        {
            bool unlocked = false;
            // GetAchievement returns false for an unknown name, and that entry is skipped.
            if( SteamUserStats.GetAchievement( item.Key, out unlocked ) && unlocked )
            {
                UnlockAchievement( item.Value );
            }
        }
    }

    private void OnEnable()
    {
        if( SteamManager.Initialized )
        {
            // Registers the overlay callback only when Steam was ready at enable time.
            m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create( OnGameOverlayActivated );
        }
    }

    public static void UnlockAchievement( string id )
    {
        if( !string.IsNullOrEmpty( id ) )
        {
            // Splits on spaces, so "a b" unlocks both a and b.
            UnlockAchievement( id.Split( ' ' ) );
        }
    }

    public static void UnlockAchievement( string[] ids )
    {
        // Each non-empty id goes to SocialManager when it exists and to Steam when it is
        // initialized; setting it on Steam clears m_StoreStats so Update stores it.
        Misc.Modify( ids, delegate( string id )
        {
            if( !string.IsNullOrEmpty( id ) )
            {
                if( SocialManager.instance != null )
                {
                    SocialManager.instance.ReportAchievement( id );
                }

                if( SteamManager.Initialized )
                {
                    SteamUserStats.SetAchievement( id );
                    m_StoreStats = false;
                }
            }
        } );
    }

    private void OnGameOverlayActivated( GameOverlayActivated_t pCallback )
    {
        // A nonzero m_bActive means the overlay opened; closing it does nothing.
        if( pCallback.m_bActive != 0 )
        {
            InGameMenu.Show();
        }
        else
        {
        }
    }
}
