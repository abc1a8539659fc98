/*
 * Short forms of the Localization lookups. T(id) and T("$id") give the text of a string id (a text
 * without a leading "$" comes back unchanged, "$$x" gives "$x"); T(text, true) replaces every
 * "$id" inside a text. The named keys (MyTexts.Key, MyStrings.Keys, ui.k, SingleLocalizationString)
 * carry their string ids as values. I(key) looks up one of the raw keys below, whose ids use the
 * reserved block 990301+.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

public static class LC
{
    private static readonly Dictionary<string, int> m_RawKeys = new Dictionary<string, int>
    {
        { "patient_cured", 990301 },
        { "no_money_to_heal", 990302 }
    };

    private static readonly Regex m_Ids = new Regex(@"\$\$|\$(\d+)");

    public static string T(this int id)
    {
        return Localization.Get(id);
    }

    public static string T(this string text, bool localizeAllMatches = false)
    {
        if (!localizeAllMatches || text == null)
        {
            return Localization.Get(text);
        }
        return m_Ids.Replace(text, ReplaceId);
    }

    private static string ReplaceId(Match match)
    {
        if (!match.Groups[1].Success)
        {
            return "$";
        }
        int id;
        return int.TryParse(match.Groups[1].Value, out id) ? Localization.Get(id) : match.Value;
    }

    public static string T(MyTexts.Key key)
    {
        return Localization.Get((int)key);
    }

    public static string T(MyStrings.Keys key)
    {
        return Localization.Get((int)key);
    }

    public static string T(ui.k key)
    {
        return Localization.Get((int)key);
    }

    public static string T(SingleLocalizationString key)
    {
        return Localization.Get((int)key);
    }

    public static string I(string key)
    {
        int id;
        if (key != null && m_RawKeys.TryGetValue(key, out id))
        {
            return Localization.Get(id);
        }
        return Localization.Get(key);
    }
}
