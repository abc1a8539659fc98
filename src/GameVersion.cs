/*
 * Joins the major, minor and build numbers with dots: 1, 2 and 30 give "1.2.30".
 */
using UnityEngine;

public class GameVersion : BalanceObject
{
    public readonly int MajorNumber;
    public readonly int MinorNumber;
    public readonly int BuildNumber;

    public string MakeVersionString()
    {
        return string.Concat(MajorNumber, ".", MinorNumber, '.', BuildNumber);
    }
}
