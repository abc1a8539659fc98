/*
 * Reads regex capture groups by index, returning an empty string for a group that did not match.
 * Floats are parsed with the invariant culture, so "3.5" reads as 3.5 in any locale; empty or
 * unparsable text gives defaultValue.
 */
using System.Globalization;
using System.Text.RegularExpressions;

public static class MatchExtensions
{
	public static string GetStringValue(this Match match, int group)
	{
		Group g = match.Groups[group];
		return g.Success ? g.Value : string.Empty;
	}

	public static float GetFloatValue(this Match match, int group, float defaultValue = 0.0f)
	{
		float result;
		return float.TryParse(match.GetStringValue(group), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
	}
}
