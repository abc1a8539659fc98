/*
 * Stores the caller's string in originText and writes the LC.T result into the underlying text. It
 * reapplies this on enable and on every localization change, and savableText returns originText
 * rather than the converted text.
 */
using System;
using UnityEngine;

[Serializable]
[AddComponentMenu("UI/True Localized Text")]
public class TrueLocalizedText : LocalizedText
{
    public string originText = string.Empty;

    protected override void OnEnable()
    {
        base.OnEnable();
        // Running the setter again on enable refreshes the stored text for whichever language is
        // active now.
        text = originText;
    }

    public override string text {
        get {
            return base.text;
        }

        set {
            originText = value;
            base.text = LC.T(originText, localizeAllMatches);
        }
    }

    public override string savableText {
        get { return originText; }
    }

    protected override void LocalizationChanged()
    {
        // The text is recomputed before the base call so that the geometry update uses the new
        // result.
        base.text = LC.T(originText, localizeAllMatches);
        base.LocalizationChanged();
    }
}
