/*
 * Drives the main menu's purchase flow through xUnit facts. Each test boots the menu with
 * TestGame.Boot, works its nag screens, buttons and ServicesController, then advances frames with
 * Scenes.Run and checks the scene, the chapter and purchase state. The constructor subscribes to
 * DlcPurchasedEvent so m_Purchased records each chapter reported as bought. Dispose unsubscribes,
 * then TakeBack resets the store and the settings, so every test starts unpaid. StandInStore.Paid
 * decides whether a buy goes through, and tests set it only after checking the unpaid path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Purchases, nag screens and chapters: the host's main menu with the services the boot scene starts.
// ServicesController's controller and the user settings outlive Engine.Reset (one store and one settings file per
// process), so Dispose takes back what a test bought, in memory and in the settings file, and sets the store unpaid.
public class PurchaseTests : IDisposable
{
    /// <summary>
    /// All values of the Packs enum, read once so TakeBack resets every pack the enum declares.
    /// </summary>
    static readonly PurchaseSettings.Packs[] s_Packs = (PurchaseSettings.Packs[])Enum.GetValues(typeof(PurchaseSettings.Packs));

    /// <summary>
    /// Chapters in the order DlcPurchasedEvent reported them during this test; asserts compare
    /// exact sequences, so a repeated report would show.
    /// </summary>
    readonly List<ChaptersSettings.Chapters> m_Purchased = new List<ChaptersSettings.Chapters>();

    public PurchaseTests()
    {
        // The event is static, so this instance's delegate must be removed in Dispose or later
        // tests would keep adding to this list.
        ServicesController.DlcPurchasedEvent += m_Purchased.Add;
    }

    public void Dispose()
    {
        ServicesController.DlcPurchasedEvent -= m_Purchased.Add;
        TakeBack();
        // DontClose is a static flag of the windows stack; it is cleared so a value left set
        // during a test doesn't carry into the next one.
        CloseableWindowsStack.DontClose = false;
    }

    // Sets the store unpaid and takes back every pack bought, in memory and in the settings file.
    internal static void TakeBack()
    {
        StandInStore.Paid = false;
        foreach (PurchaseSettings.Packs pack in s_Packs)
        {
            PurchaseData data = ServicesController.GetPurchaseData(pack);
            // GetPurchaseData may return null for a pack; then only its settings entry is reset.
            if (data != null) data.IsPurchased = false;
            // Each pack's settings entry is keyed by its enum name.
            SaveLoadManager.UserSettings.SetValue(pack.ToString(), false);
        }
        SaveLoadManager.UserSettings.SetValue("blissful_sleep_started", false);
        // Save writes the cleared values to the settings file, so the next boot reads every pack
        // as unowned.
        SaveLoadManager.UserSettings.Save();
    }

    // TestGame's boot, with a save of `savedQuest` from an earlier run if given.
    static MainMenuWindow Boot(string savedQuest = null) => TestGame.Boot(setup: () =>
    {
        // Without a saved quest the boot is left as is, and no save file is written.
        if (savedQuest == null) return;
        Directory.CreateDirectory(SaveLoadManager.GetSavesPath());
        // GetMeta takes the save's name (the quest), its data file name and its chapter; the
        // payload is empty and the number is zero.
        var meta = new SaveLoadData(savedQuest, "later.data", new byte[0], 0, DateTime.Now, ChaptersSettings.Chapters.Main).GetMeta();
        // Written with BinaryFormatter into the saves folder, where SaveLoadManager.GetSaves lists
        // it; the first test reads its name back from GetSaves()[0].
        using (FileStream file = File.Create(Path.Combine(SaveLoadManager.GetSavesPath(), "later.bin")))
            new BinaryFormatter().Serialize(file, meta);
    });

    static Nagscreen Nag(MainMenuWindow menu, PurchaseSettings.Packs pack)
    {
        // Inactive children are searched too, since nag screens stay hidden until shown; First
        // throws if no child nag screen sells the pack.
        return menu.GetComponentInChildren<NagscreensControler>(true).m_ChildNagscreens.First(n => n.m_Pack == pack).m_Nagscreen;
    }

    /// <summary>
    /// A bare Text under `parent`, named `name`, for a component field that the scene would
    /// otherwise wire.
    /// </summary>
    static Text Label(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<Text>();
    }

    [Fact]
    public void ContinueOutsideTheDemoShowsTheNagScreenAndOnlyAPaidPurchaseUnlocksTheQuest()
    {
        MainMenuWindow menu = Boot("$990502");
        var nag = menu.GetComponentInChildren<NagscreensControler>(true);
        // A quest that CanPlayQuest allows before any purchase, checked before the saved quest is
        // tried.
        Assert.True(NagscreensControler.CanPlayQuest("$990501"));

        menu.ContinueGame();
        Assert.True(nag.gameObject.activeSelf);
        // The store is unpaid, so the buy is refused: the pack stays unowned and the nag screen
        // stays open.
        nag.BuyMainPack();
        Scenes.Run(0.1f);
        Assert.False(ServicesController.IsPackPurchased(PurchaseSettings.Packs.Main));
        Assert.True(nag.gameObject.activeSelf);
        nag.Close();
        // Even after the nag screen is closed, Continue can't load the saved quest: the nag screen
        // returns and the menu scene stays active.
        menu.ContinueGame();
        Scenes.Run(0.5f);
        Assert.True(nag.gameObject.activeSelf);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Empty(m_Purchased);

        // Once paid, the same button goes through: one Main chapter is reported, the nag screen
        // and the Buy button hide, and the saved quest becomes playable.
        StandInStore.Paid = true;
        nag.BuyMainPack();
        Scenes.Run(0.1f);
        Assert.Equal(new[] { ChaptersSettings.Chapters.Main }, m_Purchased);
        Assert.False(nag.gameObject.activeSelf);
        Assert.False(menu.BuyButton.gameObject.activeSelf);
        Assert.True(NagscreensControler.CanPlayQuest(SaveLoadManager.GetSaves()[0].name));
    }

    [Fact]
    public void StartDlcIsRefusedUnpaidAndWithBothChaptersBoughtLoadsTheDlcMenu()
    {
        MainMenuWindow menu = Boot();
        // Unpaid, StartDlc leaves the chapter and the scene as they were, and its button stays
        // hidden.
        menu.StartDlc();
        Scenes.Run(1f);
        Assert.Equal(ChaptersSettings.Chapters.Main, BalanceSingleton<ChaptersSettings>.instance.CurrentChapter);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.False(menu.StartDlcButton.gameObject.activeSelf);

        StandInStore.Paid = true;
        menu.GetComponentInChildren<NagscreensControler>(true).ShowInfoMainAndDlcPack();
        // The bundle buys both chapters, reported Main first and then BlissfulSleep; no frame runs
        // between Buy and the assert, so the event fires within the call.
        Nag(menu, PurchaseSettings.Packs.MainAndBlissfulSleep).Buy();
        Assert.Equal(new[] { ChaptersSettings.Chapters.Main, ChaptersSettings.Chapters.BlissfulSleep }, m_Purchased);
        Assert.True(menu.StartDlcButton.gameObject.activeSelf);
        menu.StartDlc();
        Scenes.Run(1f);
        Assert.Equal(ChaptersSettings.Chapters.BlissfulSleep, BalanceSingleton<ChaptersSettings>.instance.CurrentChapter);
        Assert.Equal("MainMenuDlc", SceneManager.GetActiveScene().name);

        // The DLC menu is another scene, so its MainMenuWindow is looked up again rather than
        // reusing `menu`.
        UnityEngine.Object.FindObjectOfType<MainMenuWindow>().StartMainPart();
        Scenes.Run(1f);
        Assert.Equal(ChaptersSettings.Chapters.Main, BalanceSingleton<ChaptersSettings>.instance.CurrentChapter);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }

    // The DLC pack is sold only on top of the main pack; once the main pack is owned the nag screen offers the DLC.
    [Fact]
    public void TheDlcPackNeedsTheMainPackAndAnOwnedMainPackLeadsTheNagScreenToTheDlc()
    {
        MainMenuWindow menu = Boot();
        var nag = menu.GetComponentInChildren<NagscreensControler>(true);
        Nagscreen dlc = Nag(menu, PurchaseSettings.Packs.BlissfulSleep);
        StandInStore.Paid = true;
        nag.ShowInfoDlcPack();
        // Even with a paid store, buying the DLC without the main pack shows the alert and reports
        // nothing.
        dlc.Buy();
        Assert.True(nag.m_AlertDlcWithoutMain.activeSelf);
        Assert.Empty(m_Purchased);

        // The main pack is bought straight through the controller; after Close, hiding the
        // controller's own object leaves the DLC screen active.
        ServicesController.PurchasePack(PurchaseSettings.Packs.Main);
        dlc.Close();
        nag.Show(false);
        Assert.False(nag.gameObject.activeSelf);
        Assert.True(dlc.gameObject.activeSelf);
        dlc.Buy();
        Scenes.Run(0.1f);
        Assert.True(ServicesController.IsDlcPurchased(ChaptersSettings.Chapters.BlissfulSleep));
        Assert.False(dlc.gameObject.activeSelf);
    }

    // The bundle's nag screen shows its saving against its packs bought apart.
    [Fact]
    public void TheBundlesNagScreenShowsItsDiscount()
    {
        GameObject screen = Nag(Boot(), PurchaseSettings.Packs.MainAndBlissfulSleep).gameObject;
        // The discount component is added and wired while the screen is inactive, so it sees every
        // field once the screen is activated.
        var discount = screen.AddComponent<PurchaseDiscountGetter>();
        discount.m_MainPack = PurchaseSettings.Packs.MainAndBlissfulSleep;
        discount.m_AnotherPacks = new[] { PurchaseSettings.Packs.Main, PurchaseSettings.Packs.BlissfulSleep };
        discount.m_Text = Label(screen, "Discount");
        screen.SetActive(true);
        Scenes.Run(0.1f);

        // The expected text comes from the store's prices for the bundle and for the two packs
        // bought apart.
        Assert.Equal("-50%", discount.m_Text.text);
    }
}
