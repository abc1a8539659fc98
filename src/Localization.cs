/*
 * Loads one XML string table from Resources into an id-to-text dictionary and serves lookups by
 * numeric id or by a "$"-prefixed string. The settings choose which language's table is loaded.
 * Awake fills the table. ChangeLocalization stores a new language, reloads, then raises
 * OnLocalizationChange so listeners can redraw. GetText reloads lazily when the table is empty,
 * and both static Get overloads route through the singleton instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

[ExecuteInEditMode]
public class Localization : BehaviourSingleton<Localization>
{
	/// <summary>
	/// Static, so subscribers can hook it without holding the instance; it is raised only after the
	/// new language's table has been loaded.
	/// </summary>
	public static event Action OnLocalizationChange = null;
	public LanguageSettings m_Settings;

	Dictionary<string, string> m_Content = new Dictionary<string, string> ();

	void Awake ()
	{
		LoadText ();
	}

    public void ChangeLocalization(SystemLanguage lang)
    {
        m_Settings.m_CurrentLanguage = lang;
        // The reload comes before the event so handlers already read the new language's strings.
        LoadText ();
	    if (OnLocalizationChange != null)
		    OnLocalizationChange ();
    }
    
    public SystemLanguage currentLanguage {
		get {
			return m_Settings.lang.Lang;
		}
	}

	public SystemLanguage defaultLanguage {
		get {
			return m_Settings.m_DefaultLanguage;
		}
	}

	public string GetText (int id)
	{
		string val = string.Empty;
		// An empty table triggers a reload, so a lookup made before Awake still gets text; a
		// failed load leaves the table empty and the next call retries.
		if (m_Content.Count == 0) {
			LoadText ();
		}
		m_Content.TryGetValue (id.ToString (), out val);
		// Missing ids and empty values both give a visible placeholder, e.g. id 42 gives "{string
		// 42 not found}".
		if (string.IsNullOrEmpty(val)) {
			return "{string " + id + " not found}";
		}
        return val;
    }

	public static string Get (int id)
	{
		if (instance == null) {
			Debug.LogError ("Localization not instantiated");
			return id.ToString ();
        }
        return instance.GetText (id);
	}

	/// <summary>
	/// "$12" looks up id 12 and "$$abc" escapes to the literal "$abc". Null, one-character strings
	/// and text without a leading "$" come back unchanged. An unparseable id such as "$x1" is
	/// logged and returned as given.
	/// </summary>
	public static string Get(string id){
		if (id != null && id.Length > 1 && id [0] == '$') {
			if (id [1] == '$') {
				return id.Substring (1);
			} else {
				int parsedId = 0;
				if (int.TryParse (id.Substring (1), out parsedId)) {
					return Localization.Get (parsedId);
				}
				Debug.LogError ("Bad string id " + id.Substring (1));
			}
		}
		return id;
	}

	private string GetLocalizationFile ()
	{
        return Path.Combine(m_Settings.lang.Path, "strings");
	}

	private void LoadText ()
	{
		string file = GetLocalizationFile ();
		TextAsset resourceLoaded = Resources.Load (file) as TextAsset;

		if (resourceLoaded == null) {
			Debug.LogError ("Couldn't load " + file);
			return;
		}

		XmlDocument currentDocument = new XmlDocument ();
		currentDocument.XmlResolver = null;
		currentDocument.LoadXml (resourceLoaded.text);
		if (currentDocument == null) {
			Debug.LogError ("Couldn't load " + file);
			return;
		}

		ParseText (currentDocument);
	}

	void ParseText (XmlDocument xmlDocument)
	{
		// Only the first top-level element is read, and each of its direct "string" children
		// becomes an entry keyed by its "id" attribute text.
		m_Content.Clear ();
		foreach (XmlNode child in xmlDocument.ChildNodes) {
			if (child.NodeType == XmlNodeType.Element) {
				AddContent (child);
				break;
			}
		}
	}

	void AddContent (XmlNode xNode)
	{
		foreach (XmlNode x in xNode.ChildNodes) {
			if (x.LocalName.Equals ("string")) {
				string idStr = x.Attributes.GetNamedItem ("id").Value;
				string val = x.InnerText;
                // An empty inner text is stored as "String <id> not found"; a repeated id makes
                // Dictionary.Add throw.
                m_Content.Add(idStr, (string.IsNullOrEmpty(val)) ? "String " + idStr + " not found" : val);
			}
		}
	}

	private void LoadSre2Text ()
	{
		XmlDocument currentDocument = new XmlDocument ();
		currentDocument.XmlResolver = null;
		// Reads "beholder.sre2" from the working directory rather than Resources, and keys each
		// text as id plus language attribute, e.g. id "7" with language "en" gives "7en".
		string path = Path.Combine (Path.GetFullPath ("./"), "beholder.sre2");
		currentDocument.Load (path);
		if (currentDocument == null) {
			Debug.LogError ("Couldnt load " + path);
			return;
		}
		m_Content.Clear ();

		XmlNodeList stringsNodes = currentDocument.GetElementsByTagName ("string");
		for (int i = 0; i < stringsNodes.Count; ++i) {
			AddSre2Content (stringsNodes.Item (i));
		}
	}

	void AddSre2Content (XmlNode xNode)
	{
		string id = xNode.Attributes.GetNamedItem ("id").Value;
		foreach (XmlNode x in xNode.ChildNodes) {
			if (x.LocalName.Equals ("text")) {
				m_Content.Add (id + x.Attributes.GetNamedItem ("language").Value, x.Attributes.GetNamedItem ("value").Value);
			}
		}
	}
}
