/*
 * Records and restores the enabled flag of the components whose type names are listed in
 * ComponentsNames. OnSave puts one dictionary in the queue, keyed by type name, and OnLoad takes
 * it back and sets each matching component's enabled property by reflection.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(SaveLoadHandler))]
public class SaveLoadComponents : MonoBehaviour
{
    public string[] ComponentsNames;

    public void OnSave(Queue<object> data)
    {
        // Types without an "enabled" property are skipped; if several components share a type,
        // only the first one's flag is stored.
        Dictionary<string, bool> dict = GetComponents<Component>()
                                        .Where((c) => c.GetType().GetProperty("enabled") != null && ComponentsNames.Contains(c.GetType().Name))
                                        .GroupBy((c) => c.GetType().Name)
                                        .ToDictionary((g) => g.Key, (g) => (bool)g.First().GetType().GetProperty("enabled").GetValue(g.First(), null));
        data.Enqueue(dict);
    }
    public void OnLoad(Queue<object> data)
    {
        Dictionary<string, bool> dict = (Dictionary<string, bool>)data.Dequeue();
        IEnumerable<Component> query = GetComponents<Component>().Where((c) => c.GetType().GetProperty("enabled") != null);

        // The join matches on type name alone, so every component of a saved type is paired with
        // that type's single stored flag.
        IEnumerable<Component> savedComponents = dict.Keys.Join<string, Component, string, Component>(query, (c) => c, (c) => c.GetType().Name, (key, inner) => inner);
        savedComponents.Modify((c) => c.GetType().GetProperty("enabled").SetValue(c, dict[c.GetType().Name], null));
    }
}
