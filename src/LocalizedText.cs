/*
 * UI Text that keeps the raw string it was given and passes it through LC.T on every read of text.
 * While enabled, it redraws its geometry whenever the localization changes.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Localized Text")]
public class LocalizedText : Text
{
    public bool localizeAllMatches;

    protected override void OnEnable()
    {
        base.OnEnable();
        // It subscribes only while enabled and unsubscribes in OnDisable, so disabled components
        // are not redrawn.
        Localization.OnLocalizationChange += LocalizationChanged;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Localization.OnLocalizationChange -= LocalizationChanged;
    }
    
    /// <summary>
    /// Returns the raw stored string, skipping the LC.T pass that the text getter applies.
    /// </summary>
    public virtual string savableText {
        get { return base.text;}
        private set {}
    }

    public override string text {
        get {
            return LC.T(base.text, localizeAllMatches);
        }

        set {
            base.text = value;
            UpdateGeometry();
        }
    }

    protected virtual void LocalizationChanged()
    {
        UpdateGeometry();
    }

    

}
