/*
 * Counts purchases of ItemU, or of any item when ItemU is unset, down from Count, and the
 * description shows the number bought.
 */
using System.Collections.Generic;
public class BuyPropsCondition : QuestCondition
{
    public readonly ShopItem ItemU;
    public readonly int Count = 1;

    private int m_Count;

    public override void OnActivated()
    {
        m_Count = Count;
        DescriptionChanged();
    }

    public bool CheckCondition(ShopItem item)
    {
        if (ItemU == null || item.Equals(ItemU))
        {
            m_Count--;
            DescriptionChanged();
        }

        // Each matching purchase subtracts one, and the remaining count is checked even for other
        // items: with Count 2, the second matching purchase returns true.
        return m_Count <= 0;
    }

    protected override string DescriptionUpdater(string _description)
    {
        return string.Format(_description, (Count - m_Count).ToString());
    }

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
