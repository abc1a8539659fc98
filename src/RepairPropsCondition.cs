/*
 * Counts repairs of broken props, filtered by PropsU and ApartmentU, each matching anything when
 * unset. At activation it counts the props broken now and completes at once if there are none.
 * Repair events then move m_Repaired down towards zero, and the description shows the number
 * repaired and the total.
 */
using System.Collections.Generic;
using System.Linq;
public class RepairPropsCondition : QuestCondition
{
    public readonly PropsSettings PropsU;
    public readonly ApartmentSettings ApartmentU;

    private int m_Count;
    private int m_Repaired;

    public override void OnActivated()
    {
        Apartment[] apartments = Apartment.GetAllApartments()
            .Where(apartment => ApartmentU == null || ApartmentU.Equals(apartment.m_Settings)).ToArray();

        SearchableProps[] props = apartments.SelectMany(a => a.GetProps())
            .Where(prop => (PropsU == null || PropsU.Equals(prop.m_Settings)) && prop.Broke).ToArray();

        m_Count = props.Count();
        m_Repaired = m_Count;
        DescriptionChanged();

        if (m_Count == 0)
            OnComplete();
    }

    public bool CheckCondition(Apartment apartment, SearchableProps props, int _count)
    {
        if ((ApartmentU == null || ApartmentU.Equals(apartment.m_Settings)) &&
            (PropsU == null || PropsU.Equals(props.m_Settings)))
        {
            m_Repaired += _count;
            DescriptionChanged();

            // Repairs arrive as negative _count: with 4 broken props and three -1 events,
            // m_Repaired is 1, the description gets 3 and 4, and the fourth event returns true.
            return m_Repaired <= 0;
        }

        return false;
    }

    protected override string DescriptionUpdater(string _description)
    {
        return string.Format(_description, (m_Count - m_Repaired).ToString(), m_Count.ToString());
    }

    public override void OnSave(Queue<object> data)
    {
        base.OnSave(data);
        data.Enqueue(m_Count);
        data.Enqueue(m_Repaired);
    }

    public override void OnLoad(Queue<object> data)
    {
        base.OnLoad(data);
        m_Count = (int)data.Dequeue();
        m_Repaired = (int)data.Dequeue();
    }
}
