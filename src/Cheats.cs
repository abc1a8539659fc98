/*
 * Marker for the cheats object of debug builds: DossierView shows its cheat button only while an
 * active Cheats exists.
 */
public class Cheats : BehaviourSingleton<Cheats>
{
}
