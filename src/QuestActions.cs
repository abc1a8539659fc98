/*
 * Quest step actions, each a QuestAction whose Run applies one effect to the game world: police
 * prop removal and global search, dropping NPCs from the rent list, stripping items from apartment
 * props or the player inventory, swapping skeleton data, setting animator parameters, forcing
 * actions or dialogs on NPCs and the player, and starting blood tests. Targets are found by
 * matching settings or NPCData against live apartments and NPCs, and the work is then handed to
 * singletons such as Police, Paramedic or Player.
 */
using FullInspector;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

#region POLICE

public class PoliceRemovePropsAction : QuestAction
{
    public ApartmentSettings ApartmentSettings;
    public PropsSettings PropsSettings;
    [InspectorHeader("Cancel if")]
    public NPCData NpcData;
    public NPCAction[] NpcActions;

    public override void Run()
    {
        // Apartment and props are found by comparing their settings with Equals; the first match
        // wins.
        var apartment = Apartment.GetAllApartments().FirstOrDefault(a => a.m_Settings.Equals(ApartmentSettings));
        var props = apartment.GetProps().FirstOrDefault(p => p.m_Settings.Equals(PropsSettings));
        BehaviourSingleton<Police>.instance.StartRemoveProps(apartment, props, NpcData, NpcActions);
    }
}

public class RemNpcFromRent : QuestAction
{
    public NPCData[] NpcData;

    public override void Run()
    {
        BehaviourSingleton<NPCRespawnController>.instance.RemFromList(NpcData);
    }
}

public class StartGlobalSearch : QuestAction
{
    public override void Run()
    {
        BehaviourSingleton<Police>.instance.StartGlobalSearch();
    }
}

#endregion
#region DECORATION

public class RemoveItemFromApartment : QuestAction
{
    public ApartmentSettings ApartmentSettings;
    public InventoryItemBase Item;

    public override void Run()
    {
        var apartment = Apartment.GetAllApartments().FirstOrDefault(a => a.m_Settings == ApartmentSettings);

        // Item is removed from the inventory of each props in the apartment, not only the first
        // one holding it.
        apartment.GetProps().Modify(p => p.Inventory.Remove(Item));
    }
}

public class SetSkeletonData : QuestAction
{
    public SkeletonAnimation Animation;
    public SkeletonDataAsset Data;

    public override void Run()
    {
        Animation.skeletonDataAsset = Data;
        // Reset follows the asset swap so the animation is rebuilt from the new data.
        Animation.Reset();
    }
}

#endregion

public class RemoveItemFromInventory : QuestAction
{
    public InventoryItemBase Item;

    public override void Run()
    {
        BehaviourSingleton<Player>.instance.inventory.Remove(Item);
    }
}

public class RemoveItemFromNpcApartment : QuestAction
{
    public NPCData Npc;
    public InventoryItemBase Item;

    public override void Run()
    {
        // Only roomers are searched; if none has matching Data an error is logged and nothing is
        // removed.
        var npc = Apartment.GetAllRoomers().FirstOrDefault(n => n.Data.Equals(Npc));
        if (npc)
        {
            var props = npc.apartment.GetProps();
            props.Modify(p => p.Inventory.Remove(Item));
        }
        else
        {
            Debug.LogError("can't found npc");
        }
    }
}

public class SetAnimatorParams : QuestAction
{
    public Animator Animator;
    /// <summary>
    /// Keys are parameter names and values are text parsed by the parameter's type; triggers ignore
    /// the value.
    /// </summary>
    public Dictionary<string, string> Params;

    public override void Run()
    {
        // Only parameters defined on the controller are visited, so keys with no matching
        // parameter are ignored.
        Animator.parameters.Modify(p =>
        {
            if (Params.ContainsKey(p.name))
            {
                var value = Params[p.name];
                if (p.type == AnimatorControllerParameterType.Trigger)
                    Animator.SetTrigger(p.name);
                else if (p.type == AnimatorControllerParameterType.Bool)
                    Animator.SetBool(p.name, bool.Parse(value));
                else if (p.type == AnimatorControllerParameterType.Int)
                    Animator.SetInteger(p.name, int.Parse(value));
                else if (p.type == AnimatorControllerParameterType.Float)
                    Animator.SetFloat(p.name, float.Parse(value, CultureInfo.InvariantCulture));
            }
        });
    }
}

public class SetGlobalAction : QuestAction
{
    public NPCAction Action;
    public NPCData[] ExcludedNpcs;

    public override void Run()
    {
        // An NPC gets Action only if it is a Settler, has an apartment or a current one, carries
        // the NPC tag and its Data is not in ExcludedNpcs; a null ExcludedNpcs excludes nobody.
        Npc.GetAllNpcs().Modify(n =>
        {
            if (n.Settler)
            {
                if (n.apartment != null || n.CurrentApatment != null)
                {
                    if (n.CompareTag("NPC"))
                    {
                        if (ExcludedNpcs == null || !ExcludedNpcs.Contains(n.Data))
                        {
                            n.ForceApplyAction(Action);
                        }
                    }
                }
            }
        });
    }
}

public class SetNpcAction : QuestAction
{
    public NPCData NpcData;
    public NPCAction Action;

    public override void Run()
    {
        // All NPCs are searched, not only roomers; the first with matching Data receives the
        // action.
        var npc = Npc.GetAllNpcs().FirstOrDefault(n => n.Data.Equals(NpcData));
        if (npc)
        {
            npc.ForceApplyAction(Action);
        }
        else
        {
            Debug.LogError("SetNpcAction: can't find NPC " + NpcData.name);
        }
    }
}

public class SetNpcDialog : QuestAction
{
    public NPCData NpcData;
    public string DialogId;

    public override void Run()
    {
        var npc = Npc.GetAllNpcs().FirstOrDefault(n => n.Data.Equals(NpcData));
        // When the NPC is missing, no dialog id changes and the error names both the NPC and the
        // dialog.
        if (npc == null)
        {
            Debug.LogError("SetNpcDialog cannot find npc " + NpcData.name + ", dialogid " + DialogId);
            return;
        }

        npc.DialogId = DialogId;
    }
}

public class SetPlayerAction : QuestAction
{
    public PlayerAction Action;

    public override void Run()
    {
        BehaviourSingleton<Player>.instance.ApplyAction(Action);
    }
}

#region PARAMEDIC

public class StartBloodTest : QuestAction
{
    public NPCData[] ExcludedNpcs;

    public override void Run()
    {
        // The query is lazy and is enumerated by Modify, starting one test per roomer whose Data
        // is not excluded.
        var npcs = Apartment.GetAllRoomers().Where(n => !ExcludedNpcs.Contains(n.Data));
        npcs.Modify(n =>
        {
            BehaviourSingleton<Paramedic>.instance.StartBloodTest(n);
        });
    }
}

#endregion
