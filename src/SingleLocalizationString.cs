/*
 * Single named strings; each name carries its string id, which is the key's value.
 */
public enum SingleLocalizationString
{
    S315_Temperament_Sanguine = 315,
    S316_Temperament_Phlegmatic = 316,
    S317_Temperament_Holeric = 317,
    S318_Temperament_Melancholic = 318
}
