/*
 * Extends the base item with an info flag and text used by the dossier logic. It also decides how
 * an NPC reacts to being given this item, by matching item names against the NPC's action lists.
 * Clone layers this class's fields on top of the base copy helper.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class InventoryItem : InventoryItemBase
{
    public bool Info;

    public string InfoText;

    public override InventoryItemBase Clone()
    {
        // Description is copied explicitly on top of the base helper, which itself sets only name,
        // icon and count.
        var item = this.Clone<InventoryItem>();
        item.Description = Description;
        item.Info = Info;
        item.InfoText = InfoText;

        return item;
    }

    public override void Present(Npc npc)
    {
        npc.PresentItem(this);
    }

    public override int GetPresentReaction(Npc npc)
    {
        // The reaction starts at ReactionNone. It becomes ReactionAccept if any usual or interest
        // action expends an item with this name, and is upgraded to ReactionJoy when this name is
        // not among npc.GetRequiredItems().
        int reaction = ReactionNone;

        var actions = new List<NPCAction>();
        actions.AddRange(npc.ActionsList.UsualActions);
        foreach (var interest in npc.Data.Interests)
        {
            actions.AddRange(interest.Actions);
        }
        foreach (var action in actions)
        {
            if (action.ExpendItems != null && action.ExpendItems.Count(i => i.name.Equals(name)) > 0)
            {
                reaction = ReactionAccept;
                break;
            }
        }

        if (reaction == ReactionAccept &&
            npc.GetRequiredItems().Count(i => i.name.Equals(name)) == 0)
        {
            reaction = ReactionJoy;
        }

        return reaction;
    }

    public override bool NeedForDossier(Npc[] npcs)
    {
        // The && binds tighter than ||, so the interest test is (Info and CheckInterests finds an
        // interest) or the item is forbidden. For any NPC, that test must hold while the NPC's
        // dossier has neither the interest nor the item.
        return base.NeedForDossier(npcs) || npcs.Any(npc =>
           (Info && NpcDossier.CheckInterests(npc, this) != null || Directives.instance.IsItemForbidden(this)) && // интерес
            !Dossier.instance.GetDossier(npc).IsInterestInDossierAlready(this)          && // не был в досье (не было подтверждено наблюдателем за окном)
            !Dossier.instance.GetDossier(npc).HasItem(this)                             // нет предмета в досье
            );
    }
}
