/*
 * Two kinds of report about an NPC, each judged by Check against the live game state.
 * Characteristic records the NPC's department, apartment, gender, spouse, job and dossier
 * interests, and Raport names a published directive by number and date with dossier evidence
 * items. Each Check walks its rules in an else-if chain, appends only the first failing rule's
 * code after the prefix, and returns a ReportResult with the outcome, evidence names and
 * punishment type. CalculateAward prices a characteristic by its evidence count.
 */
using System;
using System.Linq;
using UnityEngine;

public class Characteristic
{
    public Characteristic(Npc npc, string department, int apartment, NPCData.NPCGender gender, Npc spouse, Job job, DossierInterest[] interests)
    {
        this.npc = npc;
        this.department = department;
        this.apartment = apartment;
        this.gender = gender;
        this.spouse = spouse;
        this.job = job;
        this.interests = interests;

        // Captured at construction, so Check reports when the characteristic was made, not when it
        // is checked.
        date = BehaviourSingleton<TimeManager>.instance.DateTime;
    }

    public Characteristic(Npc npc, string department, DossierInterest[] interests)
        : this(npc, department, npc.apartment.number, npc.Data.Gender, npc.apartment.roomers.FirstOrDefault(n => !n.Equals(npc)), npc.Job, interests)
    {
    }

    public Npc npc {get; private set;}
    public int num { get; private set; }
    public string department { get; private set; }
    public int apartment { get; private set; }
    public NPCData.NPCGender gender { get; private set; }
    public Npc spouse { get; private set; }
    public Job job { get; private set; }
    public DossierInterest[] interests { get; private set; }
    public DateTime date { get; private set; }

    public ReportResult Check(int num, Badge.Controller parent)
    {
        string mistakes = "$833 ";

        bool result = false;
        // Only dossier interests also passed in count; they form the evidence list whether or not
        // the check passes.
        DossierInterest[] npcInterests = BehaviourSingleton<Dossier>.instance.GetDossier(npc).interests.Intersect(interests).ToArray();

        if (npc == null || !Apartment.GetAllRoomers().Any(n => n.Data.Equals(npc.Data)))
        {
            mistakes += "$13605";
        }
        else if (!578.T().Equals(department))
        {
            mistakes += "$838";
        }
        else if (apartment != npc.apartment.number)
        {
            mistakes += "$834";
        }
        else if (npc.Data.Gender != gender)
        {
            mistakes += "$835";
        }
        else if(!npc.Job.Equals(job))
        {
            mistakes += "$837";
        }
        else if (npcInterests.Length > 0)
        {
            // A recorded null spouse requires the NPC now to live alone; otherwise the recorded
            // spouse must still share the apartment. With no matching interests this branch is
            // skipped, leaving result false and no code added.
            var npcs = npc.apartment.roomers.Where(n => !n.Equals(npc));
            result = spouse == null ? !npcs.Any() : npcs.Contains(spouse);

            if (!result)
            {
                mistakes += "$836";
            }
        }

        if (result)
        {
            // Matched interests are marked used only on success.
            npcInterests.Modify(i => i.usedInCharacteristic = true);
        }

        // Each interest gives its item's name, else its action's name; interests with neither are
        // dropped.
        var evidences = npcInterests
            .Select(i => i.item == null ? i.action == null ? null : i.action.name : i.item.name)
            .Where(i => i != null)
            .ToArray();

        return new ReportResult(num, result, npc, department, mistakes, date, apartment, ReportResult.RaportType.Characteristic, evidences, ReportResult.NpcPunishment.None);
    }

    public static int CalculateAward(int evidencesCount)
    {
        // With 3 evidences, award A and coefficient C this gives 3*A + C*(1+2+3) = 3A + 6C; zero
        // evidences gives 0.
        return evidencesCount*BalanceSingleton<GameSettings>.instance.CharacteristicAward + BalanceSingleton<GameSettings>.instance.CharacteristicAwardCoefficient*Enumerable.Range(1, evidencesCount).Sum();
    }
}

public class Raport
{
    public Raport(Npc npc, string department, int apartment, int directive, string date, DossierItem[] items)
    {
        this.npc = npc;
        this.department = department;
        this.apartment = apartment;
        this.directive = directive;
        this.date = date;
        this.items = items;
    }

    public Npc npc { get; private set; }
    public string department { get; private set; }
    public int apartment { get; private set; }
    public int directive { get; private set; }
    public string date { get; private set; }
    public DossierItem[] items { get; private set; }

    public ReportResult Check(int num, Badge.Controller parent)
    {
        bool result = false;
        string mistakes = "$833 ";

        if (npc == null || !Apartment.GetAllRoomers().Any(n => n.Data.Equals(npc.Data)))
        {
            mistakes += "$13605";
        }
        else if (!577.T().Equals(department))
        {
            mistakes += "$838";
        }
        else if (apartment != npc.apartment.number)
        {
            mistakes += "$834";
        }
        else if (npc.ArrestImmune)
        {
            // Immune NPCs fail with their own message when set, else a fixed code.
            mistakes += String.IsNullOrEmpty(npc.Data.ImmuneMessage) ? "$9182" : npc.Data.ImmuneMessage;
        }
        else
        {
            // Only published directives count, and the report's date text must equal Misc.ToString
            // of the directive's date.
            Directive d = BehaviourSingleton<Directives>.instance.publishedDirectives.FirstOrDefault(dir => dir.number == directive);
            if (d == null)
            {
                mistakes += "$839";
            }
            else if (!Misc.ToString(d.Date).Equals(date))
            {
                mistakes += "$840";
            }
            else
            {
                // Passes only with at least one item, each belonging to this NPC and naming only
                // actions or objects the directive forbids, matched by name; the first bad item
                // ends the loop.
                bool checkResult = items.Length > 0;
                foreach (DossierItem item in items)
                {
                    if (item.Npc != npc)
                    {
                        checkResult = false;
                        break;
                    }

                    if (item.Action != null)
                    {
                        var action = d.ForbiddenActions == null ? null : d.ForbiddenActions.FirstOrDefault(a => a.Action.name.Equals(item.Action.name));
                        if (action == null)
                        {
                            checkResult = false;
                            break;
                        }
                    }

                    if (item.Item != null)
                    {
                        var forbiddenObject = d.ForbiddenObjects == null ? null : d.ForbiddenObjects.FirstOrDefault(i => item.Item.name.Equals(i.Object.name));
                        if (forbiddenObject == null)
                        {
                            checkResult = false;
                            break;
                        }
                    }
                }
                if (checkResult)
                {
                    result = true;

                    // Matching evidence is removed by name from the dossier of every roomer in the
                    // NPC's apartment, not only the accused.
                    npc.apartment.roomers.Modify(n =>
                        BehaviourSingleton<Dossier>.instance.GetDossier(n).RemoveAll
                            (item =>
                                items.Any
                                    (i => ((((i.Action != null) && (item.Action != null) && i.Action.name == item.Action.name)) ||
                                          ((i.Item != null) && (item.Item != null) && i.Item.name == item.Item.name)))));
                }
                else
                {
                    mistakes += "$841";
                }
            }
        }

        // Evidence names are collected even for a failed report, item name before action name.
        var evidences = items
            .Select(i => i.Item == null ? i.Action == null ? null : i.Action.name : i.Item.name)
            .Where(i => i != null)
            .ToArray();

        // The punishment flag is set only when some evidence item is an action.
        bool applyPunish = items.Any(i => i.Action != null);

        // Unlike Characteristic, the result is stamped with the current time.
        return new ReportResult(num, result, npc, department, mistakes, BehaviourSingleton<TimeManager>.instance.DateTime, apartment, ReportResult.RaportType.Raport,
            evidences, ReportResult.NpcPunishment.Arrest, applyPunish);
    }
}
