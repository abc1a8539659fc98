/*
 * Builds the windows that the furniture, inventory, shop and dealer scenarios open, on top of
 * World's game scene. Each test calls World.Game and then Windows, which adds the message box, the
 * item descriptions' parts, the shop and the dealer's shop, plus music and a police car. Decree
 * replaces the Directives with one decree forbidding a given item. Item sets a price and a stack
 * count, Until steps the scene in 0.1 s ticks until a condition holds, and Take clicks an item
 * view and then the take button as a player would.
 */
using System;
using System.Linq;
using BehaviourMachine;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

// Furniture search, inventory, shop and dealer: the tenants' World (with its inventory windows), plus what
// the Game scene holds for these tests: the message box, the shop, the dealer's shop, the descriptions' parts, the
// police car and the music.
public class ItemsTests
{
    /// <summary>
    /// Adds a child under the parent through World.Child.
    /// </summary>
    static T Part<T>(string name, Component parent) where T : Component => World.Child<T>(name, parent.transform);

    static T Prefab<T>(string name, Component parent = null) where T : Component
    {
        GameObject go = Engine.CreatePrefab(name, parent != null ? parent.transform : null);
        // A GameObject already has a Transform, so for Transform the asset's own transform is
        // returned instead of adding another component.
        return typeof(T) == typeof(Transform) ? (T)(Component)go.transform : go.AddComponent<T>();
    }

    // A window under SceneGui, inactive until shown, with its closeable part, outline and show/hide animation.
    static T Window<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        // The window is inactive before it is parented and its components are added, so their
        // Awake and OnEnable wait until something shows it.
        go.SetActive(false);
        go.transform.SetParent(SceneGui.instance.transform, false);
        go.AddComponent<CloseableWindow>();
        go.AddComponent<WindowOutline>();
        // The Animator is added to the window's own object and assigned to the controller, so show
        // and hide can run.
        go.AddComponent<ToggleAnimationController>().m_Animator = go.AddComponent<Animator>();
        return go.AddComponent<T>();
    }

    static GameObject Price(Component parent, string name, bool prefab = false)
    {
        // A price container holds a Text child. The shop cell's containers are assets, while the
        // shop's own containers are scene children.
        Transform price = prefab ? Prefab<Transform>(name, parent) : Part<Transform>(name, parent);
        if (prefab) Prefab<Text>("Text", price); else Part<Text>("Text", price);
        return price.gameObject;
    }

    static void Windows()
    {
        // The message box gets its text, close button and outline. Box finds it again by the name
        // message_box.
        var box = Window<MessageBox>("message_box");
        box.m_Text = Part<LocalizedText>("Text", box);
        box.m_CloseButton = Part<Button>("Close", box).gameObject;
        box.m_WindowOutline = box.GetComponent<WindowOutline>();

        // These are the parts of the props window's and the inventory window's item descriptions
        // that the take, steal and buy paths fill in.
        PropsItemDescription props = SceneGui.instance.m_PropsInventoryWindow.m_Description;
        props.m_ItemName = Part<Text>("Name", props);
        props.m_Descr = Part<Text>("Text", props);
        props.m_Info = Part<Text>("Info", props).gameObject;
        props.m_Info.AddComponent<HyperLink>();
        props.TakeContainer = Part<Transform>("Take", props).gameObject;
        props.StealContainer = Part<Transform>("Steal", props).gameObject;
        ItemDescription item = InventoryWindow.instance.Description;
        item.m_ItemName = Part<Text>("Name", item);
        item.m_Descr = Part<Text>("Text", item);
        item.TakeButton = Part<Button>("Take", item);
        item.m_BuyButton = Part<Button>("Buy", item);

        var shop = Window<ShopWindow>("ShopWindow");
        shop.gameObject.AddComponent<ToggleGroup>();
        shop.m_ItemsList = Part<ListView>("Items", shop);
        // The shop cell is an asset that serves as the shop's cell prefab. Its two toggles and two
        // price containers are assets too.
        var cell = Prefab<ShopCell>("ShopCell");
        cell.m_SelectButton = Prefab<Toggle>("Select", cell);
        cell.m_SelectButtonDisabled = Prefab<Toggle>("SelectDisabled", cell);
        cell.m_PriceMoneyContainer = Price(cell, "Money", true);
        cell.m_PriceStateContainer = Price(cell, "State", true);
        cell.m_Texture = Prefab<Image>("Texture", cell);
        cell.m_DisableImage = Prefab<Image>("Disabled", cell);
        shop.m_CellPrefab = cell.gameObject;
        shop.m_Preview = Part<Image>("Preview", shop);
        shop.m_NameText = Part<Text>("Name", shop);
        shop.m_DescriptionText = Part<Text>("Text", shop);
        shop.m_PriceMoneyContainer = Price(shop, "Money");
        shop.m_PriceStateContainer = Price(shop, "State");
        shop.m_BuyButton = Part<Button>("Buy", shop);
        shop.m_NotEnoughMoneyButton = Part<Button>("NotEnoughMoney", shop);
        // The not-enough-money button calls NotEnoughMoney, so invoking its onClick shows "Not
        // enough money." in the message box.
        shop.m_NotEnoughMoneyButton.onClick.AddListener(shop.NotEnoughMoney);
        shop.m_AnimationController = shop.GetComponent<ToggleAnimationController>();
        shop.m_Animator = shop.GetComponent<Animator>();
        shop.m_WindowOutline = shop.GetComponent<WindowOutline>();
        SceneGui.instance.m_ShopWindow = shop;

        var dealer = Window<NpcShopWindow>("NpcShopWindow");
        dealer.m_Items = Part<ListView>("Items", dealer);
        var sale = Prefab<NpcSaleItemView>("SaleItem");
        // One Image serves as both the icon and the toggle icon. The single price text is the
        // m_PriceText[0] that the dealer scenario reads.
        sale.m_Icon = sale.m_ToggleIcon = sale.gameObject.AddComponent<Image>();
        sale.m_Toggle = sale.gameObject.AddComponent<Toggle>();
        sale.m_PriceText = new[] { Prefab<Text>("Price", sale) };
        sale.m_BuyButton = Prefab<Button>("Buy", sale);
        sale.m_NameText = Prefab<Text>("Name", sale);
        sale.m_CountText = Prefab<Text>("Count", sale);
        sale.m_CountImage = Prefab<Transform>("CountImage", sale).gameObject;
        dealer.m_Items.m_ItemTemplate = sale.gameObject;
        dealer.m_Title = Part<Text>("Title", dealer);
        dealer.m_NameText = Part<Text>("Name", dealer);
        dealer.m_Descr = Part<Text>("Text", dealer);
        dealer.m_AnimationController = dealer.GetComponent<ToggleAnimationController>();
        dealer.m_WindowOutline = dealer.GetComponent<WindowOutline>();
        SceneGui.instance.m_NpcShopWindow = dealer;
        // Inventory views built from this template refer to the dealer window, which their
        // OnBuyClick uses to sell items to the dealer.
        InventoryWindow.instance.m_ItemsList.m_ItemTemplate.GetComponent<InventoryItemView>().ShopWindow = dealer;

        var music = new GameObject("Music").AddComponent<MusicPlayer>();
        music.TrackList = new[] { new AudioClip { name = "track", length = 60f } };
        music.TrackSnapshot = music.PoliceSnapshot = new AudioMixerSnapshot { audioMixer = new AudioMixer() };
        music.PoliceTrack = music.AlarmTrack = music.gameObject.AddComponent<AudioSource>();
        // The car goes under the police object with a NavMeshAgent and a Body animator, and all
        // three of its waypoints are its own transform.
        PoliceCar car = Part<PoliceCar>("Car", Police.instance);
        car.gameObject.AddComponent<NavMeshAgent>();
        car.m_Animator = Part<Animator>("Body", car);
        car.m_StartWayPoint = car.m_StopWayPoint = car.m_EndWayPoint = car.transform;
        Police.instance.Car = car;
        Scenes.Run(0.1f);
    }

    // Directives as the Game scene holds them (in place of World's empty one), with one decree forbidding the item.
    static void Decree(InventoryItemBase item)
    {
        UnityEngine.Object.DestroyImmediate(Directives.instance.gameObject);
        var root = new GameObject("Directives");
        // The root stays inactive while the chain is built, and activating it at the end starts
        // everything together.
        root.SetActive(false);
        root.AddComponent<Directives>();
        GameObject chain = Part<StateMachine>("Decrees", root.transform).gameObject;
        var decree = chain.AddComponent<Directive>();
        // A single empty effect object serves as both the mood and the patriotism effect, so
        // publishing leaves both stats as they were.
        decree.MoodEffect = decree.PatriotismEffect = new Directive.NpcEffect();
        decree.ForbiddenObjects = new[] { new Directive.ForbiddenObject { Object = item } };
        // An empty array, rather than null, means the decree forbids no action.
        decree.ForbiddenActions = new Directive.ForbiddenAction[0];
        var end = chain.AddComponent<AutoFinish>();
        end.enabled = false;
        decree.AddTransition(GlobalBlackboard.FINISHED).destination = end;
        root.SetActive(true);
        Scenes.Run(0.1f);
    }

    static T Item<T>(string name, int price = 0, int count = 1) where T : InventoryItemBase
    {
        // The price and count are set on the item that World.Item returns. The count can be used
        // to hand over a stack, as with two pills.
        T item = World.Item<T>(name);
        item.Price = price;
        item.count = count;
        return item;
    }

    /// <summary>
    /// GetComponentsInChildren without an argument skips inactive children, so only the views that
    /// are showing are counted.
    /// </summary>
    static T[] Views<T>(Component window) where T : Component => window.GetComponentsInChildren<T>();

    static MessageBox Box() => SceneGui.instance.FindChildObject("message_box").GetComponent<MessageBox>();

    static void Until(Func<bool> done, float seconds = 15f)
    {
        // The loop checks done before each 0.1 s step and gives up after about 150 steps when
        // seconds is 15. It returns silently either way, so the caller's assert reports a timeout.
        for (float t = 0f; t < seconds && !done(); t += 0.1f) Scenes.Run(0.1f);
    }

    // Selects the item's view in the props window and takes it (the description's take button).
    static void Take(PropsInventoryWindow window, string name)
    {
        // Only the view whose item has this name is selected. Take then presses the description's
        // take button and runs the scene for 0.1 s.
        Views<PropsInventoryItemView>(window).Single(v => v.item.name == name).OnClick(true);
        window.m_Description.OnTakeClick();
        Scenes.Run(0.1f);
    }

    [Fact]
    public void SearchingAnEmptyFlatOpensTheFurnitureTakingMovesItemsStealingTooMuchCallsThePolice()
    {
        var search = new SearchApartmentCondition();
        var find = new FindObjectCondition();
        var take = new TakeObjectCondition();
        var get = new GetToInventoryObjectCondition();
        Player player = World.Game(quests =>
        {
            var letter = World.Item<InventoryItem>("letter");
            World.Set(find, "Item", letter);
            World.Set(take, "ItemU", letter);
            World.Set(get, "Item", letter);
            // All four conditions track the letter: searching the flat, finding it, taking it and
            // getting it into the inventory.
            World.Quest(quests, "Letter", search, find, take, get);
        });
        Windows();
        Apartment flat = World.Flat("Flat19");
        PlayerAction action = World.PlayerAction(new Player.Search());
        SearchableProps wardrobe = World.Furniture(flat, "wardrobe", 2f, action);
        wardrobe.Inventory.Add(new InventoryItemBase[] { Item<InventoryItem>("letter"), Item<InventoryItem>("watch", 50), Item<InventoryItem>("ring", 80) });
        Npc petr = World.Tenant(flat, "Petr", -2f);
        PropsInventoryWindow window = SceneGui.instance.m_PropsInventoryWindow;
        Scenes.Run(0.5f);

        flat.FullAccess = true;
        // While Petr is at home, searching opens nothing and resets FullAccess, and the search
        // quest is not completed.
        wardrobe.Search();
        Assert.False(window.gameObject.activeSelf);
        Assert.False(flat.FullAccess);
        Assert.False(search.complete);

        // After Petr is warped out of the flat, the player's search action opens the props window
        // and the inventory window.
        petr.GetComponent<NavMeshAgent>().Warp(new Vector3(-10f, 0f, 11.5f));
        action.Callback.TryRun(player, wardrobe.transform, action);
        Until(() => window.gameObject.activeSelf);
        Assert.Same(flat, player.CurrentApartment);
        Assert.True(InventoryWindow.instance.Shown);
        // The views list the items in the reverse of the order they were added to the wardrobe.
        Assert.Equal(new[] { "ring", "watch", "letter" }, Views<PropsInventoryItemView>(window).Select(v => v.item.name));
        Assert.True(search.complete && find.complete);

        Take(window, "letter");
        Assert.Equal(1, player.inventory.Find("letter").count);
        Assert.Null(wardrobe.Inventory.Find("letter"));
        Assert.Equal(2, Views<PropsInventoryItemView>(window).Length);
        Assert.Equal("letter", Views<InventoryItemView>(InventoryWindow.instance).Single().item.name);
        Assert.True(take.complete && get.complete);
        // Taking the letter from the inventory's description puts it back into the wardrobe.
        Views<InventoryItemView>(InventoryWindow.instance).Single().OnClick(true);
        InventoryWindow.instance.Description.OnTakeClick();
        Scenes.Run(0.1f);
        Assert.Null(player.inventory.Find("letter"));
        Assert.Equal(1, wardrobe.Inventory.Find("letter").count);

        Take(window, "watch");
        // Taking the 50-priced watch first shows a message and takes nothing. Only pressing take
        // again after closing the box moves the watch, and no police call is made for it.
        Assert.Equal("$9141", ((LocalizedText)Box().m_Text).savableText);
        Assert.Null(player.inventory.Find("watch"));
        Box().Close(true);
        window.m_Description.OnTakeClick();
        Assert.Equal(1, player.inventory.Find("watch").count);
        Assert.Equal(0, Police.instance.GetCallsCount<PolicePenaltyPlayer>());
        // Taking the 80-priced ring as well brings the police with one penalty.
        Take(window, "ring");
        Assert.Equal(1, player.inventory.Find("ring").count);
        Assert.Equal(1, Police.instance.GetCallsCount<PolicePenaltyPlayer>());
        Assert.Equal(1, player.Penalties);
    }

    [Fact]
    public void TheInventoryWindowShowsOneViewPerItemAndFollowsAddsAndRemoves()
    {
        Player player = World.Game();
        Windows();
        player.inventory.Add(Item<InventoryItem>("cup"));
        InventoryWindow window = InventoryWindow.instance;

        // Showing the inventory pauses time, and hiding it resumes time.
        window.Show(true);
        Assert.True(window.Shown);
        Assert.True(TimeManager.instance.paused);
        Assert.Equal("cup", Views<InventoryItemView>(window).Single().item.name);

        player.inventory.Add(Item<InventoryItem>("key"));
        // A second cup stacks into the existing view, whose count reads 2, and the key gets a view
        // of its own.
        player.inventory.Add(Item<InventoryItem>("cup"));
        Scenes.Run(0.1f);
        Assert.Equal(new[] { "key", "cup" }, Views<InventoryItemView>(window).Select(v => v.item.name));
        Assert.Equal("2", Views<InventoryItemView>(window)[1].m_CountText.text);

        player.inventory.Remove(Item<InventoryItem>("key"));
        Scenes.Run(0.1f);
        Assert.Equal("cup", Views<InventoryItemView>(window).Single().item.name);

        window.Show(false);
        Assert.False(window.Shown);
        Assert.False(TimeManager.instance.paused);
    }

    [Fact]
    public void TheShopSellsForMoneyOrStatePointsAndSaysWhenThereIsTooLittle()
    {
        Player player = World.Game();
        Windows();
        ShopWindow shop = SceneGui.instance.m_ShopWindow;
        int money = Funds.instance.Money, points = Funds.instance.StatePoints;

        shop.ShowAll();
        // These notifications stand in for the start and end events of the show animation; the
        // cells are built after them.
        shop.m_AnimationController.NotifyAnimationState("start_show");
        shop.m_AnimationController.NotifyAnimationState("end_show");
        Scenes.Run(0.1f);
        ShopCell[] cells = Views<ShopCell>(shop);
        Assert.Equal(GameSettings.instance.m_ShopItems.Items.Select(i => i.name), cells.Select(c => c.m_Item.name));
        Assert.True(InventoryWindow.instance.Shown);

        cells[0].m_SelectButton.isOn = true;
        shop.BuyItem();
        // The first shop item is paid for with money and the second with state points, and each
        // one lands in the player's inventory.
        Assert.Equal(money - cells[0].m_Item.Price, Funds.instance.Money);
        Assert.Equal(1, player.inventory.Find(cells[0].m_Item.name).count);

        cells[1].m_SelectButton.isOn = true;
        shop.BuyItem();
        Assert.Equal(points - cells[1].m_Item.StatePointsPrice, Funds.instance.StatePoints);
        Assert.Equal(1, player.inventory.Find(cells[1].m_Item.name).count);
        Assert.Equal(2, Views<InventoryItemView>(InventoryWindow.instance).Length);

        // With the second cell still selected, buying is disabled and the not-enough-money button
        // is enabled. BuyItem adds nothing more, and the button shows the message.
        Assert.False(shop.m_BuyButton.interactable);
        Assert.True(shop.m_NotEnoughMoneyButton.enabled);
        shop.BuyItem();
        shop.m_NotEnoughMoneyButton.onClick.Invoke();
        Assert.Equal(1, player.inventory.Find(cells[1].m_Item.name).count);
        Assert.Equal("Not enough money.", Box().m_Text.text);
        Box().Close(true);

        shop.Close();
        // Once the hide animation ends, the shop deactivates and the inventory window closes with
        // it.
        shop.m_AnimationController.NotifyAnimationState("start_hide");
        shop.m_AnimationController.NotifyAnimationState("end_hide");
        Assert.False(shop.gameObject.activeSelf);
        Assert.False(InventoryWindow.instance.Shown);
    }

    [Fact]
    public void TheDealerSellsAndBuysAtItsCoefficientsAndForbiddenItemsAtTheirs()
    {
        var bought = new GetItemFromDealerCondition();
        var sold = new SellItemToDealer();
        Player player = World.Game(quests =>
        {
            World.Set(bought, "Item", World.Item<InventoryItem>("vodka"));
            World.Set(sold, "Item", World.Item<InventoryItem>("pills"));
            World.Quest(quests, "Buy", bought);
            World.Quest(quests, "Sell", sold);
        });
        Windows();
        var vodka = Item<InventoryItem>("vodka", 10, 2);
        // Vodka is priced 10 with a stack of two and is forbidden by the decree; pills are priced
        // 15.
        Decree(vodka);
        Npc dealer = World.Tenant(World.Flat("Flat22"), "Dealer", 0f);
        dealer.gameObject.AddComponent<Dealer>();
        dealer.SaleItems.Add(vodka);
        dealer.SaleItems.Add(Item<InventoryItem>("pills", 15));
        player.inventory.Add(Item<InventoryItem>("pills", 15, 2));
        player.inventory.Add(Item<InventoryItem>("vodka", 10));
        // This one-node script shows the dealer's inventory, which is how the dealer window opens.
        Yarn.Unity.DialogueRunner.instance.AddScript(new TextAsset("title: Deal\n---\n<<show_dealer_inventory>>\n==="));
        Scenes.Run(0.1f);
        int money = Funds.instance.Money;

        Yarn.Unity.DialogueRunner.instance.StartDialogue("Deal", null);
        NpcShopWindow window = SceneGui.instance.m_NpcShopWindow;
        Until(() => window.gameObject.activeSelf);
        window.m_AnimationController.NotifyAnimationState("start_show");
        Assert.True(InventoryWindow.instance.Shown);
        NpcSaleItemView[] wares = Views<NpcSaleItemView>(window);
        // The dealer's prices imply a factor of 2 for pills (15 gives 30) and 6 for the forbidden
        // vodka (10 gives 60).
        Assert.Equal(new[] { "pills 30", "vodka 60" }, wares.Select(v => v.m_NameText.text + " " + v.m_PriceText[0].text));

        wares[1].OnSelect(true);
        window.OnBuyButtonClick();
        // Buying one vodka costs 60. The player then holds 2 and the dealer 1.
        Assert.Equal(money - 60, Funds.instance.Money);
        Assert.Equal(2, player.inventory.Find("vodka").count);
        Assert.Equal(1, dealer.SaleItems.Find("vodka").count);
        Assert.True(bought.complete);

        InventoryItemView[] goods = Views<InventoryItemView>(InventoryWindow.instance);
        goods.Single(v => v.item.name == "vodka").OnBuyClick();
        goods.Single(v => v.item.name == "pills").OnBuyClick();
        // Selling one of each pays 5 for the forbidden vodka (half of 10) and 15 for the pills, so
        // the money ends at start − 60 + 5 + 15.
        Assert.Equal(money - 60 + 5 + 15, Funds.instance.Money);
        Assert.Equal(1, player.inventory.Find("vodka").count);
        Assert.Equal(1, player.inventory.Find("pills").count);
        Assert.Equal(2, dealer.SaleItems.Find("pills").count);
        Assert.True(sold.complete);
    }

    [Fact]
    public void SellingOneOfAStackIsCountedByTheInventoryAndTheDealersDevicesShowTheirNames()
    {
        // The description format shows the count held over the required count: 2 of 3 gives "2/3".
        var stock = new ItemInInventoryCondition { Description = "{0}/{1}" };
        Player player = World.Game(quests =>
        {
            World.Set(stock, "Item", World.Item<InventoryItem>("pills"));
            World.Set(stock, "Count", 3);
            World.Quest(quests, "Stock", stock);
        });
        Windows();
        Npc dealer = World.Tenant(World.Flat("Flat22s"), "Dealer", 0f);
        dealer.SaleItems.Add(Item<InventoryItemSpyDevice>("bug", 40));
        player.inventory.Add(Item<InventoryItem>("pills", 15, 2));
        Scenes.Run(0.1f);
        string shown = null;
        stock.ListenChanges(text => shown = text);
        Assert.Equal("2/3", shown);

        // The dealer window is shown directly, without a Dealer component.
        SceneGui.instance.ShowNpcShopWindow(dealer);
        NpcShopWindow window = SceneGui.instance.m_NpcShopWindow;
        window.m_AnimationController.NotifyAnimationState("start_show");
        // Selling one pill from the stack of two updates the listened text to "1/3", and the
        // dealer gains that pill.
        Views<InventoryItemView>(InventoryWindow.instance).Single().OnBuyClick();
        Assert.Equal(1, player.inventory.Find("pills").count);
        Assert.Equal("1/3", shown);

        Assert.Equal(1, dealer.SaleItems.Find("pills").count);
        // Selecting the spy device shows its name, bug, in the window's name text.
        Views<NpcSaleItemView>(window).Single(v => v.m_NameText.text == "bug").OnSelect(true);
        Assert.Equal("bug", window.m_NameText.text);
    }
}
