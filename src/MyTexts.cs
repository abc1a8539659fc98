/*
 * Named strings of the report result and quest log views. Each key's value is its string id in
 * the strings files (LC.T(key) = Localization.Get(id)). report_header shares id 589 with the
 * report window title; the others are placeholder ids in the reserved block 990001+.
 */
public static class MyTexts
{
    public enum Key
    {
        report_header = 589,
        hour = 990001,
        report_result_index = 990002,
        report_result_date = 990003,
        report_result_npc_name = 990004,
        report_result_success = 990005,
        report_result_fail = 990006,
        report_result_money = 990007,
        report_result_penalty = 990008,
        report_result_blackmail = 990009,
        characteristic_blackmail_success = 990010,
        characteristic_result_index = 990011,
        characteristic_result_success = 990012,
        characteristic_result_fail = 990013
    }
}
