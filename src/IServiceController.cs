/*
 * Marker for the platform services controller that ServicesController keeps. What it can do is
 * found by testing it for other interfaces, such as IDlcController.
 */
public interface IServiceController
{
}
