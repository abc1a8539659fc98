/*
 * Completes when Funds holds at least the target sum, checked at activation and on each money
 * event; the description shows the current money and the target.
 */
using FullInspector;
using System.Collections.Generic;

public class MoneyCondition : QuestCondition
{
    [InspectorHideIf(fiLogicalOperator.AND, "HideCount")]
	public readonly int		Count;
    [InspectorHideIf(fiLogicalOperator.AND, "HideVariableName")]
    public readonly string  VariableName;

    private int m_Count;

    public override void OnActivated()
	{
        // A non-empty VariableName takes the target from that dialogue variable, otherwise Count
        // is used; the chosen value is saved with the goal.
        m_Count = HideCount ? (int)BalanceSingleton<GameSettings>.instance.FindDialogueVar(VariableName) : Count;

        DescriptionChanged();		
		if (Funds.instance.Money >= m_Count)
			OnComplete ();
	}

	public bool CheckCondition(int _count)
    {
        DescriptionChanged();

        return Funds.instance.Money >= m_Count;
	}

	protected override string DescriptionUpdater(string _description)
	{
		return string.Format (_description, 
			Funds.instance.Money, 
			m_Count);
	}

    private bool HideCount { get { return !string.IsNullOrEmpty(VariableName); } }
    private bool HideVariableName { get { return Count > 0; } }

    public override void OnSave(Queue<object> data)
    {
        base.OnSave(data);
        data.Enqueue(m_Count);
    }

    public override void OnLoad(Queue<object> data)
    {
        base.OnLoad(data);
        m_Count = (int)data.Dequeue();
    }
}
