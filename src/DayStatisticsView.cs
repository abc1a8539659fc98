/*
 * Fills six economy figures (daily profit and costs in money and state points, plus totals) from a
 * Funds instance. With a date, the title shows the day and month name. Without one, the title is a
 * fixed text and every figure refreshes each frame. No tooltip lines are supplied, so the tooltips
 * stay hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class DayStatisticsView : MonoBehaviour {
    public Text m_Title;

    public DayStatisticsText m_ProfitMoney;
    public DayStatisticsText m_ProfitState;

    public DayStatisticsText m_CostsMoney;
    public DayStatisticsText m_CostsState;

    public DayStatisticsText m_TotalMoney;
    public DayStatisticsText m_TotalState;

    public void Init(System.DateTime? day, Funds funds) {
        m_Title.text = (day != null) ? string.Format(LC.T(399), day.Value.Day + " " + Misc.MonthToString(day.Value.Month)) : "$386";

        // Each lambda reads funds when it is invoked, so in live mode every frame shows the
        // current values.
        m_ProfitMoney.Init(() => funds.dailyProfitMoney.ToString(), null, day == null);
        m_CostsMoney.Init(() => funds.dailyCostsMoney.ToString(), null, day == null);
        m_ProfitState.Init(() => funds.dailyProfitSP.ToString(), null, day == null);
        m_CostsState.Init(() => funds.dailyCostsSP.ToString(), null, day == null);
        m_TotalMoney.Init(() => funds.Money.ToString(), null, day == null);
        m_TotalState.Init(() => funds.StatePoints.ToString(), null, day == null);
    }
}
