/*
 * Marker for components that drive a window's show/hide animation (ToggleAnimationController).
 */
public interface IAnimationController
{
}
