/*
 * Builds a playable Game scene in code with the World builders, then drives tenants, dialogues and
 * player clicks through frames. World.Game must run first: it boots a new game and attaches the
 * assets, prefabs and scene objects that game code reaches through singletons. Flat, Furniture,
 * CameraSpot and Tenant then place objects at fixed depths inside it. Every TenantsTests test
 * starts with World.Game, and Dispose switches to an empty scene afterwards. Until and Click
 * advance time with Scenes.Run, and the asserts read the resulting NPC, player and UI state.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Yarn.Unity;
using Yarn.Unity.Example;

// Builders, reusable by other tests: the host's Game scene after a new game plus what it leaves out, flats, furniture,
// tenants and the player's actions, set up as a scene and its assets would. The camera looks along +z from the origin;
// furniture stands at z = 10 before its flat's volume (z 10.6 to 12.4), where tenants and waypoints are (z = 11.5).
internal static class World
{
    // A fresh engine, the host booted into a new game, and the scene parts NPCs, dialogues and player actions use.
    // `quests` may add quest states under the QuestManager before it starts, as the Game scene holds them.
    public static Player Game(Action<Transform> quests = null)
    {
        // Static events and caches still holding what Engine.Reset dropped (without OnDestroy).
        TestGame.ClearStatic(typeof(ExampleDialogueUI), "CommandEvent");
        TestGame.ClearStatic(typeof(ExtendedInput), "OnMouseClick");
        NPCData.AllNpcData = null;
        NPCAction.AllNpcActions = null;
        // The setup handler is added before boot and runs on each scene load. The first loaded
        // scene that holds a QuestManager gets the quest states, and then quests is nulled so a
        // later load adds nothing a second time.
        TestGame.NewGame(TestGame.Boot(setup: () => SceneManager.sceneLoaded += (scene, mode) =>
        {
            var manager = UnityEngine.Object.FindObjectOfType<QuestManager>();
            if (manager != null && quests != null) quests(manager.transform);
            if (manager != null) quests = null;
        }), 0);

        GameSettings settings = GameSettings.instance;
        settings.GeneratedAllItems = Asset<InventoryItemsList>("AllItems");
        settings.m_BrokeIcon = Prefab<Image>("Broke");
        // Tenants at home switch to this NPC action after a repair, as the repair test asserts. It
        // lasts one second, leaves mood unchanged and has no waypoints.
        settings.m_RepairedAction = Action("Repaired", 1f);
        new GameObject("GlobalWaypoints");
        new GameObject("Dossier").AddComponent<Dossier>();
        new GameObject("Directives").AddComponent<Directives>();
        Camera.main.gameObject.AddComponent<DarkZoneRenderer>();
        IconsLayer.instance.Bubbles = Bubbles();
        IconsLayer.instance.NpcName = Prefab<Text>("NpcName").gameObject;
        PlayerActionsUI.instance.ActionButton = ActionButton();
        Inventories();
        var dialogue = new GameObject("Dialogue");
        // The runner and its UI share one object.
        dialogue.AddComponent<DialogueRunner>().dialogueUI = dialogue.AddComponent<ExampleDialogueUI>();

        Player player = Player.instance;
        player.tag = "Player";
        player.Mask = 1;
        // Layer 2 is Unity's Ignore Raycast layer, so raycasts that use the default mask pass
        // through the player's collider.
        player.gameObject.layer = 2;
        player.gameObject.AddComponent<AudioSource>();
        // This collider has the same size as a tenant's.
        player.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.5f, 1f, 0.5f);
        player.gameObject.AddComponent<Rigidbody>();
        // Warp puts the agent at x = -8 on the tenants' depth z = 11.5. That is left of a flat at
        // x = 0, whose volume spans x -6 to 6, so the player starts outside it.
        player.GetComponent<NavMeshAgent>().Warp(new Vector3(-8f, 0f, 11.5f));
        // A tenth of a second of frames lets the new components start before callers go on to
        // build flats and tenants.
        Scenes.Run(0.1f);
        return player;
    }

    // A flat (its trigger volume tagged "Apartment") on a floor of its own, where its tenants live.
    public static Apartment Flat(string name, float x = 0f)
    {
        // The room stands at world (x, 0, 10) under a root object named Floor plus the flat's
        // name. A flat built with x = 20 therefore spans x 14 to 26 and cannot overlap one at 0.
        Transform room = Child<Transform>(name, Child<Transform>("Floor" + name, null), new Vector3(x, 0f, 10f));
        // While the room is inactive, Apartment's Awake is held back until the room is reactivated
        // at the end, after tag, volume, settings and props are all set.
        room.gameObject.SetActive(false);
        var flat = room.gameObject.AddComponent<Apartment>();
        flat.tag = "Apartment";
        var volume = room.gameObject.AddComponent<BoxCollider>();
        volume.size = new Vector3(12f, 4f, 1.8f);
        // The volume is 12 wide, centred 1.5 in front of the room, so it covers x -6 to 6 around
        // the room's x and z 11.5 ± 0.9.
        volume.center = new Vector3(0f, 0f, 1.5f);
        volume.isTrigger = true;
        // Each flat gets its own settings asset named after it, and the save test tells flats
        // apart by these assets.
        flat.m_Settings = Asset<ApartmentSettings>(name + " settings");
        flat.m_Props = Child<Transform>("Props", room, room.position).gameObject;
        room.gameObject.SetActive(true);
        return flat;
    }

    // Furniture of a flat with the player's actions on it and a waypoint "wp_<name>" behind it.
    public static SearchableProps Furniture(Apartment flat, string name, float x, params PlayerAction[] actions)
    {
        // Child sets the world position after parenting, so x is absolute rather than relative to
        // the flat, unlike Tenant's x.
        var props = Child<SearchableProps>(name, flat.m_Props.transform, new Vector3(x, 0f, 10f));
        props.m_Settings = Asset<PropsSettings>(name);
        // Set is needed because these fields are readonly. The settings, their shop item and the
        // item's name all carry the furniture's name.
        Set(props.m_Settings, "m_ShopItem", Asset<ShopItem>(name));
        Set(props.m_Settings.m_ShopItem, "m_Name", name);
        props.gameObject.AddComponent<BoxCollider>();
        // The menu shows one button per entry here; two actions give the two buttons the click
        // test counts.
        props.gameObject.AddComponent<ActionsList>().Actions = actions;
        // The waypoint is at the same world x, at depth 11.5, inside the flat's volume where
        // tenants walk.
        Waypoint(props.transform, "wp_" + name, new Vector3(x, 0f, 11.5f));
        return props;
    }

    // A spot for a spy camera with one level object, and the player's actions on it.
    public static CameraDeviceController CameraSpot(Apartment flat, float x, params PlayerAction[] actions)
    {
        var spot = Child<CameraDeviceController>("CameraSpot", flat.m_Props.transform, new Vector3(x, 0f, 10f));
        spot.CameraLevels = new[] { Child<Transform>("Level0", spot.transform).gameObject };
        // The single level starts inactive. After installing, the camera test waits for
        // CurrentLevel() to become 0.
        spot.CameraLevels[0].SetActive(false);
        spot.gameObject.AddComponent<BoxCollider>();
        spot.gameObject.AddComponent<AudioSource>();
        spot.gameObject.AddComponent<ActionsList>().Actions = actions;
        Waypoint(spot.transform, "wp_camera", new Vector3(x, 0f, 11.5f));
        return spot;
    }

    public static WayPoint Waypoint(Transform parent, string name, Vector3 position)
    {
        var point = Child<WayPoint>(name, parent, position);
        // Every waypoint the builders make goes through here, so each carries this tag.
        point.tag = "WayPoint";
        return point;
    }

    // A tenant of the flat (an adult whose default dialogue node is its name) with its actions and job, a body, a
    // collider and a waypoint beside it. With x outside -6..6 (of the flat) the tenant is not at home.
    public static Npc Tenant(Apartment flat, string name, float x, NPCAction[] usual = null, NPCSocialAction[] social = null, Job job = null)
    {
        var go = new GameObject(name);
        // The tenant is parented to the flat's floor, not the room, and offset from the flat's x.
        // For example, x = -10 in a flat at 0 puts it at -10, outside the volume's -6 to 6.
        go.transform.SetParent(flat.transform.parent, false);
        go.transform.position = new Vector3(flat.transform.position.x + x, 0f, 11.5f);
        go.tag = "NPC";
        // Agent, physics, audio and the animated body are all added before Npc, so they already
        // exist when Npc's Awake runs on this active object.
        go.AddComponent<NavMeshAgent>();
        go.AddComponent<BoxCollider>().size = new Vector3(0.5f, 1f, 0.5f);
        go.AddComponent<Rigidbody>();
        go.AddComponent<AudioSource>();
        Transform body = Child<Transform>("Body", go.transform, go.transform.position);
        body.gameObject.AddComponent<MeshRenderer>();
        // This Animator on the Body child is the tenant's only one, and one test removes it with
        // GetComponentInChildren.
        body.gameObject.AddComponent<Animator>();
        var npc = go.AddComponent<Npc>();
        npc.Data = Asset<NPCData>(name);
        npc.Data.Type = new NPCType();
        npc.Data.Job = job;
        npc.Data.defaultDialog = npc.Data.FirstName = name;
        npc.Data.LastName = "";
        npc.ActionsList = Asset<NPCActionsData>(name);
        // Null lists become empty arrays, so a tenant built without actions still has non-null
        // lists.
        npc.ActionsList.UsualActions = usual ?? new NPCAction[0];
        npc.ActionsList.SocialActions = social ?? new NPCSocialAction[0];
        npc.Anchor = Child<Transform>("Anchor", go.transform, go.transform.position + new Vector3(0f, 1f, 0f));
        npc.Settler = true;
        npc.ActionCallback = new UnityEngine.Events.UnityEvent();
        npc.CustomCallback = new UnityEngine.Events.UnityEvent();
        // The waypoint sits 0.5 to the tenant's right. A social action's initiator walks to its
        // partner's waypoint, as the pairing test asserts.
        Waypoint(go.transform, "wp_" + name, go.transform.position + new Vector3(0.5f, 0f, 0f));
        return npc;
    }

    // An NPC action of the given duration, done at the given waypoints, changing the mood by `mood`.
    public static T Action<T>(string name, float seconds, float mood = 0f, params GameObject[] waypoints) where T : NPCAction
    {
        var action = Asset<T>(name);
        action.Duration = new RealTime { seconds = seconds };
        action.WayPoints = waypoints;
        // The single modifier holds only a mood change. For example, mood 20 takes a tenant from 0
        // to 20 once the action has finished, not while it runs.
        action.Modifiers = new[] { new NPCActionModifier { Stats = new NPCStats { Mood = mood } } };
        return action;
    }

    public static NPCAction Action(string name, float seconds, float mood = 0f, params GameObject[] waypoints)
        => Action<NPCAction>(name, seconds, mood, waypoints);

    public static T Item<T>(string name) where T : InventoryItemBase
    {
        var item = Asset<T>(name);
        item.Name = name;
        return item;
    }

    // A player's action (half a second long) with its callback and icon, optionally bound to an item.
    public static PlayerAction PlayerAction(Player.PlayerActionCallback callback, InventoryItemBase item = null)
    {
        // The asset is named after the callback's type, for example Search for Player.Search.
        var action = Asset<PlayerAction>(callback.GetType().Name);
        action.Callback = callback;
        action.Item = item;
        action.Duration = 0.5f;
        // Each action gets its own empty sprite, and Button(action) finds the action's button by
        // comparing this reference with the button's overrideSprite.
        action.Icon = Sprite.Create(null, new Rect(), new Vector2());
        return action;
    }

    // A quest state with one completion made of the given conditions.
    public static Quest Quest(Transform manager, string name, params QuestCondition[] conditions)
    {
        var quest = Child<Quest>(name, manager);
        // All the given conditions form one completion, so the quest completes only when every one
        // of them holds.
        quest.Completions = new[] { new QuestCompletion { CompleteConditions = conditions } };
        quest.gameObject.AddComponent<BehaviourMachine.Blackboard>().fsmEvents = new[]
        {
            new BehaviourMachine.FsmEvent { id = BehaviourMachine.GlobalBlackboard.FINISHED, name = "FINISHED1" }
        };
        return quest;
    }

    // An NPC's bubbles: action, conversation and thoughts, each with frame, icon, negative and effects.
    static BubbleController Bubbles()
    {
        GameObject root = Engine.CreatePrefab("Bubbles");
        foreach (string kind in new[] { "action", "conversation", "thoughts" })
        {
            GameObject bubble = Engine.CreatePrefab(kind, root.transform);
            foreach (string part in new[] { "frame", "icon", "negative" })
                Engine.CreatePrefab(part, bubble.transform).AddComponent<Image>();
            Engine.CreatePrefab("effect", bubble.transform);
            Engine.CreatePrefab("interactive_effect", bubble.transform);
        }
        root.AddComponent<RectTransform>();
        return root.AddComponent<BubbleController>();
    }

    // A button of the player's action menu: icon "image", "mark", an outline and the progress animator.
    static Button ActionButton()
    {
        GameObject root = Engine.CreatePrefab("ActionButton");
        Engine.CreatePrefab("image", root.transform).AddComponent<Image>();
        Engine.CreatePrefab("mark", root.transform).AddComponent<Image>();
        Engine.CreatePrefab("progress", root.transform).AddComponent<Animator>();
        root.AddComponent<Image>();
        root.AddComponent<Outline>();
        root.AddComponent<PointerEnterHandler>();
        return root.AddComponent<Button>();
    }

    // The player's inventory window (one InventoryItemView per item) and the props' inventory window beside it.
    static void Inventories()
    {
        Transform windows = Child<Transform>("Inventories", null);
        // The root stays inactive while both windows are wired and is activated at the end, so
        // their Awake first runs with every reference set.
        windows.gameObject.SetActive(false);
        var inventory = Child<InventoryWindow>("InventoryWindow", windows);
        inventory.gameObject.AddComponent<CloseableWindow>();
        inventory.m_WindowOutline = inventory.gameObject.AddComponent<WindowOutline>();
        inventory.m_Animator = inventory.gameObject.AddComponent<Animator>();
        inventory.m_OpenSound = inventory.gameObject.AddComponent<AudioSource>();
        inventory.m_OpenButtonAnimator = Child<Animator>("OpenButton", windows);
        inventory.m_CloseButton = Child<Button>("Close", inventory.transform);
        inventory.m_Blackout = Child<Image>("Blackout", inventory.transform).gameObject;
        inventory.Description = Child<ItemDescription>("Description", inventory.transform);
        inventory.Description.gameObject.SetActive(false);
        var scroll = Child<ScrollRect>("Scroll", inventory.transform);
        scroll.content = Child<RectTransform>("Content", scroll.transform);
        Child<MoveableScrollRect>("Mover", inventory.transform).m_ScrollRect = scroll;
        inventory.m_ItemsList = scroll.content.gameObject.AddComponent<ListView>();
        var view = Prefab<InventoryItemView>("InventoryItem");
        view.m_Image = view.gameObject.AddComponent<Image>();
        view.m_SelectButton = view.gameObject.AddComponent<Toggle>();
        // Count and name share one Text, just as count image, buy button and price container share
        // one object.
        view.m_CountText = view.m_NameText = Engine.CreatePrefab("Text", view.transform).AddComponent<Text>();
        view.m_CountImage = view.m_BuyButton = view.m_PriceContainer = Engine.CreatePrefab("Count", view.transform);
        view.PriceText = new Text[0];
        inventory.m_ItemsList.m_ItemTemplate = view.gameObject;

        var props = Child<PropsInventoryWindow>("PropsInventoryWindow", windows);
        // The props window stays inactive after the root is switched on, and the search test waits
        // for it to become active.
        props.gameObject.SetActive(false);
        props.gameObject.AddComponent<CloseableWindow>();
        props.m_WindowOutline = props.gameObject.AddComponent<WindowOutline>();
        props.m_AnimationController = props.gameObject.AddComponent<ToggleAnimationController>();
        props.m_AnimationController.m_Animator = props.gameObject.AddComponent<Animator>();
        props.m_Title = Child<Text>("Title", props.transform);
        props.m_Description = Child<PropsItemDescription>("Description", props.transform);
        props.m_Description.TakeAllContainer = Child<Transform>("TakeAll", props.transform).gameObject;
        props.m_ItemsList = Child<ListView>("Items", props.transform);
        var item = Prefab<PropsInventoryItemView>("PropsItem");
        item.m_Toggle = item.gameObject.AddComponent<Toggle>();
        item.m_CountText = item.m_NameText = Engine.CreatePrefab("Text", item.transform).AddComponent<Text>();
        item.m_CountImage = item.m_Exclamation = Engine.CreatePrefab("Count", item.transform);
        item.m_Images = new Image[0];
        props.m_ItemsList.m_ItemTemplate = item.gameObject;
        // The game's scene GUI is given this props window, which the search test reads back from
        // it.
        SceneGui.instance.m_PropsInventoryWindow = props;
        windows.gameObject.SetActive(true);
    }

    public static T Asset<T>(string name) where T : ScriptableObject
    {
        // Each call makes a new instance, so Tenant's NPCData and NPCActionsData assets of the
        // same name are separate objects.
        var asset = ScriptableObject.CreateInstance<T>();
        asset.name = name;
        return asset;
    }

    static T Prefab<T>(string name) where T : Component => Engine.CreatePrefab(name).AddComponent<T>();

    public static T Child<T>(string name, Transform parent, Vector3 position = default) where T : Component
    {
        var go = new GameObject(name);
        // worldPositionStays is false, and the world position is then set directly, so position is
        // always in world space whatever the parent's place.
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.position = position;
        // Asking for a Transform returns the object's own transform rather than adding a
        // component.
        return typeof(T) == typeof(Transform) ? (T)(Component)go.transform : go.AddComponent<T>();
    }

    // Sets a readonly field of a balance asset or condition, as its serialized data would.
    public static void Set(object target, string field, object value)
    {
        // The lookup searches the target's runtime type for a public or non-public instance field.
        // An unknown name gives null, and SetValue then throws NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}

// Tenants' life, dialogue and the player's actions.
public class TenantsTests : IDisposable
{
    // Unloads the game: its objects' OnDestroy drops their static event handlers before the next test.
    public void Dispose()
    {
        // Loading empty_scene replaces the Game scene, and the short run lets the unload take
        // place.
        SceneManager.LoadScene("empty_scene");
        Scenes.Run(0.05f);
    }

    // Runs frames until the condition holds (at most `seconds`).
    static void Until(Func<bool> done, float seconds = 15f)
    {
        // The condition is checked before each 1/30 s step. When seconds runs out it returns
        // without failing, so 15 s means at most 450 steps, and the test's own asserts report the
        // timeout.
        for (float t = 0f; t < seconds && !done(); t += 1f / 30f) Scenes.Run(1f / 30f);
    }

    // A mouse click (press, release) on the object's place on the screen.
    static void Click(Component target, float hold = 0.05f)
    {
        // The pointer is placed on the object's screen point, and hold sets how long the button
        // stays down. In the click test, 1 s is past the long-press delay.
        Input.SetMousePosition(Camera.main.WorldToScreenPoint(target.transform.position));
        Input.SetMouseButton(0, true);
        Scenes.Run(hold);
        Input.SetMouseButton(0, false);
        Scenes.Run(0.05f);
    }

    /// <summary>
    /// Every Button under PlayerActionsUI counts as a menu entry, so an empty array means no menu
    /// is open.
    /// </summary>
    static Button[] Menu() => PlayerActionsUI.instance.GetComponentsInChildren<Button>();

    /// <summary>
    /// Single throws when no button, or more than one, shows the action's icon.
    /// </summary>
    static Button Button(PlayerAction action) => Menu().Single(b => b.image.overrideSprite == action.Icon);

    [Fact]
    public void ATenantDoesAnActionOfItsListAtItsWaypointAndGetsItsEffects()
    {
        World.Game();
        Apartment flat = World.Flat("Flat16");
        SearchableProps sofa = World.Furniture(flat, "sofa", 3f);
        WayPoint seat = sofa.GetComponentInChildren<WayPoint>();
        NPCAction sit = World.Action("Sit", 2f, 20f, seat.gameObject);
        sit.CraftedItems = new InventoryItemBase[] { World.Item<InventoryItem>("cup") };
        sit.Callback = new NPCCallbacks.NPCFullaccess();
        Npc npc = World.Tenant(flat, "Ivan", -3f, new[] { sit });

        // By 0.5 s the tenant has taken this flat as its home, picked its only action and is
        // heading for the sofa's waypoint.
        Scenes.Run(0.5f);
        Assert.Same(flat, npc.apartment);
        Assert.Same(sit, npc.CurrentAction);
        Assert.Same(seat.transform, npc.Target);
        // At 3 s the tenant stands on the seat, but its mood is still 0 because the 2 s action's
        // effects are not yet applied.
        Scenes.Run(2.5f);
        Assert.Equal(seat.transform.position, npc.transform.position);
        Assert.Equal(0f, npc.Stats.Mood);
        // By 5.5 s the action is over. Mood is 0 + 20, the crafted cup is in the sofa's inventory
        // and the NPCFullaccess callback has opened the flat.
        Scenes.Run(2.5f);
        Assert.Null(npc.CurrentAction);
        Assert.Equal(20f, npc.Stats.Mood);
        Assert.Equal(1, sofa.Inventory.Find("cup").count);
        Assert.True(flat.FullAccess);
    }

    [Fact]
    public void ATenantsJobStocksEachSaleItemWithItsOwnCount()
    {
        World.Game();
        var job = World.Asset<Job>("Seller");
        InventoryItem cup = World.Item<InventoryItem>("cup"), tea = World.Item<InventoryItem>("tea");
        job.SaleItems[cup] = 3;
        job.SaleItems[tea] = 5;
        Npc npc = World.Tenant(World.Flat("Flat16j"), "Gleb", 0f, job: job);
        npc.SaleItems.Add(tea);  // as a quest's AddNpcSaleItem gives it before the tenant starts

        Scenes.Run(0.1f);
        // Tea, already added before the tenant started, still ends at the job's 5, so each item
        // gets its own count from the job.
        Assert.Equal(3, npc.SaleItems.Find("cup").count);
        Assert.Equal(5, npc.SaleItems.Find("tea").count);
    }

    [Fact]
    public void ATenantWhoSeesADeadNeighbourWithNoWaypointGoesOnWithItsActions()
    {
        World.Game();
        Apartment flat = World.Flat("Flat16d");
        NPCAction sit = World.Action("Sit", 2f, 20f, World.Furniture(flat, "sofa", -3f).GetComponentInChildren<WayPoint>().gameObject);
        Npc npc = World.Tenant(flat, "Ivan", -1f, new[] { sit });
        Npc dead = World.Tenant(flat, "Oleg", 1f);
        dead.Dead = true;
        dead.gameObject.layer = 2;  // seen through: no sight line stops at its body
        // Without this waypoint the dead tenant has no place for anyone to go to it.
        UnityEngine.Object.DestroyImmediate(dead.GetComponentInChildren<WayPoint>().gameObject);

        // Five seconds allow the living tenant's 2 s sit to finish, and its 20 mood shows that
        // seeing the body did not stop it.
        Scenes.Run(5f);
        Assert.Equal(20f, npc.Stats.Mood);
    }

    [Fact]
    public void ATenantWithoutAnAnimatorShowsTheBubbleOfACustomActionWithAnEffect()
    {
        World.Game();
        Apartment flat = World.Flat("Flat16c");
        NPCAction dance = World.Action("Dance", 2f, 0f, World.Furniture(flat, "rug", 1f).GetComponentInChildren<WayPoint>().gameObject);
        dance.Action = Npc.NPCActions.Custom;
        dance.CustomEffect = Engine.CreatePrefab("Sparks");
        var icon = Sprite.Create(null, new Rect(), new Vector2());
        World.Set(dance, "BubbleIcon", icon);
        Npc npc = World.Tenant(flat, "Rita", 0f, new[] { dance });
        // With the Body's Animator gone, the tenant runs with no Animator at all.
        UnityEngine.Object.DestroyImmediate(npc.GetComponentInChildren<Animator>());

        Until(() => npc.CurrentAction == dance);
        // Half a second after the action starts, the action bubble's icon must be the sprite set
        // as BubbleIcon.
        Scenes.Run(0.5f);
        Assert.Same(icon, IconsLayer.instance.GetComponentInChildren<BubbleController>().transform.Find("action/icon").GetComponent<Image>().sprite);
    }

    [Fact]
    public void ASocialActionPairsTwoTenantsAndBothGetItsEffects()
    {
        World.Game();
        Apartment flat = World.Flat("Flat16s");
        // Listen has no waypoints; the partner gets it through talk.SocialAction.
        NPCAction listen = World.Action("Listen", 2f, 5f);
        var talk = World.Action<NPCSocialAction>("Talk", 2f, 10f);
        talk.SocialAction = listen;
        // One tenant has only the social action and the other has no actions, so any pairing must
        // start from the first.
        Npc anna = World.Tenant(flat, "Anna", -3f, null, new[] { talk });
        Npc boris = World.Tenant(flat, "Boris", 3f);

        Scenes.Run(0.5f);
        Assert.Same(talk, anna.CurrentAction);
        Assert.Same(listen, boris.CurrentAction);
        Assert.Same(boris.GetComponentInChildren<WayPoint>().transform, anna.Target);
        Until(() => anna.CurrentAction == null && boris.CurrentAction == null, 10f);
        // Each tenant gets the mood of the action it did: 10 from Talk and 5 from Listen.
        Assert.Equal(10f, anna.Stats.Mood);
        Assert.Equal(5f, boris.Stats.Mood);
    }

    [Fact]
    public void AnNpcActionThatMakesThePlayerActEndsWithThePlayerFreeToMove()
    {
        Player player = World.Game();
        Apartment flat = World.Flat("Flat16p");
        GameObject table = World.Furniture(flat, "table", 1f).GetComponentInChildren<WayPoint>().gameObject;
        var hand = World.Action<NPCPlayerAction>("Hand", 1f, 0f, table);
        hand.PlayerAction = World.PlayerAction(new Player.OpenWorktable());
        hand.PlayerAction.BlockClicks = true;
        Npc npc = World.Tenant(flat, "Lev", 0f, new NPCAction[] { hand });

        Until(() => npc.CurrentAction == hand);
        Scenes.Run(0.2f);
        // The player is locked while the NPC's action runs the player action, and must be free
        // again once the NPC's action is over.
        Assert.True(player.IsLocked);
        Until(() => npc.CurrentAction == null);
        Assert.False(player.IsLocked);
    }

    [Fact]
    public void ATenantsFlatIsSavedAndLoadedByItsSettingsName()
    {
        World.Game();
        // The second flat is at x = 20, so the two volumes do not overlap.
        Apartment home = World.Flat("Home"), other = World.Flat("Other", 20f);
        Npc saved = World.Tenant(home, "Vera", 0f);
        Npc loaded = World.Tenant(other, "Yuri", 0f);
        Scenes.Run(0.1f);

        // One tenant's OnSave feeds the other's OnLoad through one queue. The load must use up
        // every value written and take on the saved tenant's data, flat and floor parent.
        var data = new System.Collections.Generic.Queue<object>();
        ((SaveLoadHandler)saved).OnSave(data);
        ((SaveLoadHandler)loaded).OnLoad(data);
        Assert.Empty(data);
        Assert.Same(saved.Data, loaded.Data);
        Assert.Same(home, loaded.apartment);
        Assert.Same(home.transform.parent, loaded.transform.parent);
    }

    [Fact]
    public void TalkingToATenantRunsItsDialogueWhoseCommandsPayAndGiveAnItem()
    {
        TalkNpcCondition begin = new TalkNpcCondition(), end = new TalkNpcCondition();
        var take = new TakeObjectCondition();
        // begin keeps its default type, while end is set to EndDialog.
        World.Set(end, "Type", TalkNpcCondition.TalkType.EndDialog);
        Player player = World.Game(quests =>
        {
            NPCData olga = World.Asset<NPCData>("Olga");
            World.Set(begin, "DataU", olga);
            World.Set(end, "DataU", olga);
            World.Set(take, "ItemU", World.Item<InventoryItem>("key"));
            World.Quest(quests, "Talk", begin, end);
            World.Quest(quests, "Take", take);
        });
        Npc npc = World.Tenant(World.Flat("Flat17"), "Olga", 0f);
        // The node's title is the tenant's default dialogue, and its two commands run between the
        // two lines.
        string script = "title: Olga\n---\nHere is your pay.\n<<money 150>>\n<<get_item key>>\nGood night.\n===";
        DialogueRunner.instance.AddScript(new TextAsset(script));
        Scenes.Run(0.1f);
        // Money is read after setup, so only the dialogue's 150 is counted.
        int money = Funds.instance.Money;

        Assert.True(player.TalkToNpc(npc.transform));
        // begin completes once the dialogue starts, and end only after it ends.
        Until(() => begin.complete);
        Assert.True(DialogueRunner.instance.isDialogueRunning);
        Assert.False(end.complete);
        Until(() => end.complete);
        Assert.Equal(money + 150, Funds.instance.Money);
        // The given key lands in the player's inventory, the inventory window is shown and the
        // take condition completes.
        Assert.Equal(1, player.inventory.Find("key").count);
        Assert.True(InventoryWindow.instance.Shown);
        Assert.True(take.complete);
    }

    [Fact]
    public void DialogueCommandsReachOnlyTheLivePlayerAfterTheGameSceneIsLoadedAgain()
    {
        World.Game();
        // Reloading the active Game scene replaces the game's objects, and the runner below is a
        // new object too.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        Scenes.Run(1f);
        var runner = new GameObject("Dialogue").AddComponent<DialogueRunner>();
        runner.dialogueUI = runner.gameObject.AddComponent<ExampleDialogueUI>();
        runner.AddScript(new TextAsset("title: Pay\n---\n<<money 100>>\n<<state_points 7>>\n==="));
        int money = Funds.instance.Money, points = Funds.instance.StatePoints;

        runner.StartDialogue("Pay", null);
        Scenes.Run(0.5f);
        // Money and points each rise exactly once, so the commands reach only the objects of the
        // reloaded scene.
        Assert.Equal(money + 100, Funds.instance.Money);
        Assert.Equal(points + 7, Funds.instance.StatePoints);
    }

    [Fact]
    public void ClickingFurnitureShowsItsActionsAndSearchOpensItsInventory()
    {
        Player player = World.Game();
        Apartment flat = World.Flat("Flat18");
        PlayerAction search = World.PlayerAction(new Player.Search());
        PlayerAction repair = World.PlayerAction(new Player.Repair(), World.Item<InventoryItem>("glue"));
        SearchableProps wardrobe = World.Furniture(flat, "wardrobe", 2f, search, repair);
        wardrobe.Inventory.Add(World.Item<InventoryItem>("letter"));
        // At x = -10 this tenant is outside the flat's volume.
        World.Tenant(flat, "Petr", -10f);
        player.inventory.Add(repair.Item, 1);
        Scenes.Run(0.1f);

        // Held past the long-press delay, the press is no click.
        Click(wardrobe, 1f);
        Assert.Empty(Menu());
        Click(wardrobe);
        Assert.Equal(2, Menu().Length);
        // Repair stays disabled here even though the player holds the glue.
        Assert.False(Button(repair).interactable);
        Button(search).onClick.Invoke();
        PropsInventoryWindow window = SceneGui.instance.m_PropsInventoryWindow;
        // Search opens the props window only after frames run. By then the player is in this flat,
        // the window lists the letter and the player's inventory window is shown as well.
        Until(() => window.gameObject.activeSelf);
        Assert.Same(flat, player.CurrentApartment);
        Assert.Equal("letter", window.GetComponentInChildren<PropsInventoryItemView>().item.name);
        Assert.True(InventoryWindow.instance.Shown);
    }

    [Fact]
    public void RepairingBrokenFurnitureUsesUpTheItemAndTheTenantsAtHomeReact()
    {
        Player player = World.Game();
        Apartment flat = World.Flat("Flat18r");
        PlayerAction repair = World.PlayerAction(new Player.Repair(), World.Item<InventoryItem>("glue"));
        SearchableProps wardrobe = World.Furniture(flat, "wardrobe", 2f, repair);
        Npc npc = World.Tenant(flat, "Petr", -2f);
        player.inventory.Add(repair.Item, 1);
        Scenes.Run(0.1f);
        // TryToBroke reports true once the wardrobe is broken, which makes repair possible.
        Assert.True(wardrobe.TryToBroke());

        Click(wardrobe);
        Button(repair).onClick.Invoke();
        Until(() => !wardrobe.Broke);
        Scenes.Run(0.1f);
        Assert.False(wardrobe.Broke);
        // Repairing used up the only glue, so Find returns null. The tenant at -2, inside the
        // flat, has switched to m_RepairedAction.
        Assert.Null(player.inventory.Find("glue"));
        Assert.Same(GameSettings.instance.m_RepairedAction, npc.CurrentAction);
    }

    [Fact]
    public void ThePlayersFloorIsFoundAlsoAtTheHeightOfAFloorMarker()
    {
        Player player = World.Game(quests =>
        {
            // Five markers tagged Floor stand at heights 0, 3, 6, 9 and 12. They are made on scene
            // load through the quests callback.
            for (int i = 0; i < 5; i++) World.Child<Transform>("Floor" + i, null, new Vector3(0f, 3f * i, 0f)).tag = "Floor";
        });

        Assert.Equal(0, player.GetFloorNumber());
        player.transform.position = new Vector3(-8f, 6f, 11.5f);
        // A player at y = 6 stands at the height of Floor2 and gets 2, and one at y = 12 gets 4.
        Assert.Equal(2, player.GetFloorNumber());
        player.transform.position = new Vector3(-8f, 12f, 11.5f);
        Assert.Equal(4, player.GetFloorNumber());
    }

    [Fact]
    public void TheCameraSpotsMenuOffersInstallWithADeviceAndOnlyUninstallOnceOneIsMounted()
    {
        Player player = World.Game();
        Apartment flat = World.Flat("Flat18c");
        var device = World.Item<InventoryItemSpyDevice>("spycam");
        device.Type = InventoryItemSpyDevice.DeviceType.Camera;
        PlayerAction install = World.PlayerAction(new Player.InstallCamera(), device);
        PlayerAction uninstall = World.PlayerAction(new Player.UninstallCamera());
        CameraDeviceController spot = World.CameraSpot(flat, 1f, install, uninstall);
        World.Tenant(flat, "Petr", -10f);
        player.inventory.Add(device, 1);
        Scenes.Run(0.1f);

        Click(spot);
        // Uninstall is disabled until a device has been mounted.
        Assert.False(Button(uninstall).interactable);
        Button(install).onClick.Invoke();
        // Installing turns on level 0, the spot's only level.
        Until(() => spot.CurrentLevel() == 0);

        Click(spot);
        // Once the camera is mounted the menu holds a single button, and it is uninstall.
        Assert.Single(Menu());
        Assert.True(Button(uninstall).interactable);
    }
}
