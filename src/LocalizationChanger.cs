/*
 * Fills a DropdownEx with the supported languages each time it is enabled, and switches
 * Localization to whichever entry the user selects. The options follow the order of
 * SupportedLanguages, so a dropdown index maps straight back to a list index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
[RequireComponent (typeof(DropdownEx))]
public class LocalizationChanger : MonoBehaviour
{
	DropdownEx m_Dropdown;

	void Awake ()
	{
		m_Dropdown = GetComponent<DropdownEx> ();
		m_Dropdown.onValueChanged.AddListener (OnValueChanged);
    }

	void OnEnable ()
	{
		List<DropdownEx.OptionData> opt = new List<DropdownEx.OptionData> ();
		foreach (var l in Localization.instance.m_Settings.SupportedLanguages) {
			opt.Add (new DropdownEx.OptionData (l.SreID));
		}

		m_Dropdown.options = opt;
		// Preselects the current language by finding its settings entry's position in the same
		// list the options were built from.
		m_Dropdown.value = Localization.instance.m_Settings.SupportedLanguages.IndexOf (Localization.instance.m_Settings.GetLanguage (Localization.instance.currentLanguage));
	}

	void OnValueChanged (int idx)
	{
		Localization.instance.ChangeLocalization (Localization.instance.m_Settings.SupportedLanguages [idx].Lang);
	}

	void Update ()
	{
    }
}
