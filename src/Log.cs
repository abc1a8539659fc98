/*
 * Binds the active-quest list to the QuestManager's active quests, building each row through the
 * sibling GroupedQuestViewsController. It hides or shows the log panel by mirroring the
 * controller's transform.
 */
using UnityEngine;
using System.Linq;

public class Log : MonoBehaviour
{
    public ListView ActiveQuestsList;
    /// <summary>
    /// Static so that Show can be called without an instance; it stays null until Start runs, and
    /// Show does nothing until then.
    /// </summary>
    static RectTransform m_LogObjectTransform = null;

    void Start()
    {
        var viewsController = GetComponent<GroupedQuestViewsController>();
        ActiveQuestsList.SetDataSource<QuestViewLog, Quest>(BehaviourSingleton<QuestManager>.instance.activeQuests, (questView, quest) =>
        {
            viewsController.CreateOrUpdateQuestView(questView, quest, quest.ShowInLog);
        }, true);

        m_LogObjectTransform = viewsController.GetComponent<RectTransform>();
        Show(true);
    }

    void Update()
    {

    }

    public bool AllViewsCollapsedExcept(QuestViewLog view)
    {
        var views = GetComponentsInChildren<QuestViewLog>();
        if (views.Length <= 1)
            return true;
        // For an ungrouped view, every other view must be collapsed. For a grouped view, only
        // views from other groups count, so views in the same group may stay open. Fewer than two
        // views always counts as true.
        return views.Where(v => (view.QuestsGroupId == string.Empty && !v.Equals(view)) || (v.QuestsGroupId != view.QuestsGroupId)).All(v => v.Collapsed);
    }

    public void OnQuestViewLogDestroyed(QuestViewLog view)
    {
    }

    public static void Show(bool _show)
    {
        if (m_LogObjectTransform)
        {
            Vector3 temp = m_LogObjectTransform.position;
            // Hiding flips the sign of the x position and x scale, e.g. x 300 becomes -300 with
            // scale -1, mirroring the panel across x = 0. Showing takes the absolute values back.
            temp.x = Mathf.Abs(m_LogObjectTransform.position.x) * (_show ? 1 : -1);
            m_LogObjectTransform.position = temp;

            temp = m_LogObjectTransform.localScale;
            temp.x = Mathf.Abs(m_LogObjectTransform.localScale.x) * (_show ? 1 : -1);
            m_LogObjectTransform.localScale = temp;
        }
    }
}
