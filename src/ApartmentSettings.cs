/*
 * Per-apartment balance data read by Apartment: display label, the number used for sorting and
 * lookup, repair time and cost, starting rent, upkeep costs and a go-home action.
 */
using UnityEngine;
using FullInspector;


public class ApartmentSettings: BalanceObject
{
    public string m_Label;
    public int m_Number = 1;
    public bool m_Visible = true;
    // Repair
    [InspectorName("Время ремонта")]
    public RealTime m_RepairTime = new RealTime { seconds = 10f };
    [InspectorName("Стоимость восстановления")]
    public int m_RepairCost;
    // Rent
    [InspectorName("Начальная рента")]
    public int m_InitialRentMoney;
    // Costs
    [InspectorName("Расходы на содержание")]
    public int m_Costs;
    public NPCAction m_GoHomeAction;
}
