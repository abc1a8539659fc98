/// <summary>
/// GamepadGuide variant whose IsSelectable override always returns true.
/// </summary>
public class SelectableGuide : GamepadGuide
{
    protected override bool IsSelectable()
    {
        return true;
    }
}
