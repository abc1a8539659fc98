/*
 * Holds balance data of per-day duty entries, each with a day, money and trust award and penalty.
 */
using UnityEngine;

public class DutySettings : BalanceObject
{
    public readonly DailyDuty[] Duty;

    public class DailyDuty
    {
        public readonly int Day = 1;
        public readonly int Money;
        public readonly int TrustAward = 0;		
        public readonly int TrustPenalty = 0;
    }
}
