/*
 * Top-level purchase prompt that gates chapters behind packs. Show picks between the DLC child
 * nagscreen and this window's own layout, chosen by screen aspect; child nagscreens are found by
 * pack and report back through BuyResultEvent. Buying Main, or Main plus DLC, here sets
 * m_PackForUnlock, and Update closes the window once that pack is owned. Shown in game it pauses
 * time, and closing then calls ApplicationQuit instead of hiding.
 */
using UnityEngine;
using System.Linq;
using System;

public class NagscreensControler : MonoBehaviour 
{
    [Serializable]
    public class NagscreenObject
    {
        public PurchaseSettings.Packs m_Pack;
        public Nagscreen m_Nagscreen;
    }

    bool m_InGame = false;

    [SerializeField]
    public NagscreenObject[] m_ChildNagscreens;

    public GameObject m_HdResolutionObject;
    public GameObject m_AnotherResolutionsObject;

    public GameObject m_AlertDlcWithoutMain;

    PurchaseSettings.Packs m_PackForUnlock;

    bool m_BuyInProgress = false;

    public void Show(bool in_game)
    {
        if (ServicesController.IsDlcPurchased(ChaptersSettings.Chapters.Main))
        {
            ShowChildNagscreen(PurchaseSettings.Packs.BlissfulSleep);
        }
        else
        {
            // An aspect above 1.7 picks the HD layout: 1920x1080 gives 1.78 and uses it, 1024x768
            // gives 1.33 and does not.
            bool isHD = ((float)Screen.width) / ((float)Screen.height) > 1.7f;
            m_HdResolutionObject.SetActive(isHD);
            m_AnotherResolutionsObject.SetActive(!isHD);
            ShowInternal(in_game);
        }
    }

    void ShowInternal(bool in_game)
    {
        // Showing again while active changes nothing, m_InGame included.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            GetComponent<CloseableWindow>().AddToStack();
            m_InGame = in_game;
            if (m_InGame)
            {
                TimeManager.instance.Pause(true);
            }
        }
    }

    public void Close()
    {
        if (m_BuyInProgress)
        {
            m_BuyInProgress = false;
            CloseableWindowsStack.DontClose = false;
        }
        GetComponent<CloseableWindow>().RemoveFromStack();
        // In-game closing leaves the object active and calls Level.instance.ApplicationQuit
        // instead of hiding the window.
        if (m_InGame)
        {
            TimeManager.instance.Pause(false);
            Level.instance.ApplicationQuit();
        }
        else
            gameObject.SetActive(false);
    }

    void Update()
    {
        if (ServicesController.IsPackPurchased(m_PackForUnlock))
        {
            this.Close();
        }
    }

    public void ShowInfoMainPack()
    {
        ShowChildNagscreen(PurchaseSettings.Packs.Main);
    }

    public void ShowInfoDlcPack()
    {
        ShowChildNagscreen(PurchaseSettings.Packs.BlissfulSleep);
    }

    public void ShowInfoMainAndDlcPack()
    {
        ShowChildNagscreen(PurchaseSettings.Packs.MainAndBlissfulSleep);
    }

    public void BuyMainPack()
    {
        m_BuyInProgress = true;
        CloseableWindowsStack.DontClose = true;
        m_PackForUnlock = PurchaseSettings.Packs.Main;
        ServicesController.PurchasePack(PurchaseSettings.Packs.Main);
    } 

    public void BuyDlcPack()
    {
        // The DLC alone is never bought from here; the alert is shown instead.
        m_AlertDlcWithoutMain.SetActive(true);
    }


    public void BuyMainAndDlcPack()
    {
        m_BuyInProgress = true;
        CloseableWindowsStack.DontClose = true;
        m_PackForUnlock = PurchaseSettings.Packs.MainAndBlissfulSleep;
        ServicesController.PurchasePack(PurchaseSettings.Packs.MainAndBlissfulSleep);
    }

    public void OnDemoComplete()
    {
        if (!ServicesController.IsDlcPurchased(BalanceSingleton<ChaptersSettings>.instance.CurrentChapter))
        {
            Show(true);
        }
    }

    public static bool CanPlayQuest(string quest_name)
    {
        // A null or empty quest name, or one listed in the current chapter's DemoAvailableQuests,
        // is playable without purchase; any other needs the current chapter's DLC.
        bool is_demo_mission = string.IsNullOrEmpty(quest_name) || BalanceSingleton<ChaptersSettings>.instance.CurrentSettings.DemoAvailableQuests.Any(x => x == quest_name);
        return is_demo_mission || ServicesController.IsDlcPurchased(BalanceSingleton<ChaptersSettings>.instance.CurrentChapter);
    }

    void ShowChildNagscreen(PurchaseSettings.Packs pack)
    {
        var nagscreen = GetNagscreenObject(pack);
        if (nagscreen != null && nagscreen.m_Nagscreen != null)
        {
            // Assigned, not added, so each opening replaces the previous handler; true closes this
            // controller, false shows the DLC-without-main alert.
            nagscreen.m_Nagscreen.BuyResultEvent = delegate(bool result)
            {
                if (result)
                {
                    Close();
                }
                else
                {
                    m_AlertDlcWithoutMain.SetActive(true);
                }
            };
            nagscreen.m_Nagscreen.Show();
        }
        else
        {
            Debug.LogError("Can't find nagscreen", gameObject);
        }
    }

    NagscreenObject GetNagscreenObject(PurchaseSettings.Packs pack)
    {
        // First entry with a matching pack, or null when none matches.
        return m_ChildNagscreens.FirstOrDefault(x => x.m_Pack == pack);
    }
}
