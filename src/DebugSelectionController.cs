using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Each frame, fills a panel with the name, type, job, stats, current action and target of the Npc
/// selected in the EventSystem. The panel is hidden whenever nothing is selected or the selected
/// Npc is not visible.
/// </summary>
public class DebugSelectionController : MonoBehaviour
{
    public Text Name;
    public Text Type;
    public Text Job;
    public Text MoodValue;
    public Text PatriotValue;
    public Text LoyaltyValue;
    public Text Event;
    public Text Target;

    CanvasRenderer[] m_Renderers;

	// Use this for initialization
	void Start () 
    {
        // Renderers are collected once, so only panel children present at Start are shown or
        // hidden.
        m_Renderers = GetComponentsInChildren<CanvasRenderer>();
        Unselect();
	}
	
	// Update is called once per frame
	void Update () 
    {
	    var current = EventSystem.current.currentSelectedGameObject;  
        
	    if (current)
	    {
	        var npc = current.GetComponent<Npc>();
	        if (npc && npc.IsVisible())
	        {
	            // Passing false sets alpha to 1, which shows the panel.
	            Unselect(false);
	            Name.text = npc.GetName();
	            Type.text = npc.NpcType.Id.ToString();
	            Job.text = npc.Job.Name;

	            // Stats are rounded to the nearest whole number for display.
	            MoodValue.text = Mathf.RoundToInt(npc.Stats.Mood).ToString();
                PatriotValue.text = Mathf.RoundToInt(npc.Stats.Patriotism).ToString();
                LoyaltyValue.text = Mathf.RoundToInt(npc.Stats.Loyalty).ToString();

                // "#n#" remains when there is no current action or no target.
                Event.text = "#n#";
                Target.text = "#n#";

	            if (npc.CurrentAction)
	            {
	                Event.text = npc.CurrentAction.name;
	            }

                if (npc.Target)
                {
                    Target.text = npc.Target.name;
                }
	        }
	        else
	        {
	            Unselect();
	        }
	    }
	    else
	    {
            Unselect();
	    }
	}

    void Unselect(bool _hide = true)
    {
        for (int i = 0; i < m_Renderers.Length; ++i)
        {
            // The panel is hidden through alpha instead of deactivation, so its objects keep
            // running.
            m_Renderers[i].SetAlpha(_hide ? 0 : 1);
        }
    }
}
