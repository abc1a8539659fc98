/*
 * Counts spy devices named like DeviceU and installed in apartments with SettingsU towards Count,
 * with each filter matching anything when unset; the description shows how many are done.
 */
using System.Collections.Generic;
public class InstallSpyDeviceCondition : QuestCondition
{
    public readonly ApartmentSettings SettingsU;
    public readonly InventoryItemSpyDevice DeviceU;
    public readonly int Count = 1;

    private int m_Count;

    public override void OnActivated()
    {
        m_Count = Count;
        DescriptionChanged();
    }

    public bool CheckCondition(InventoryItemSpyDevice item, Apartment apartment, int _count)
    {
        if ((DeviceU == null || DeviceU.name.Equals(item.name)) && 
            (SettingsU == null || SettingsU.Equals(apartment.m_Settings)))
        {
            m_Count += _count;
            DescriptionChanged();

            // _count is added, so installs arrive as negatives: with Count 2 and two -1 events,
            // m_Count reaches 0 and the second event returns true.
            return m_Count <= 0;
        }

        return false;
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
