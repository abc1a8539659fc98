/*
 * Service controller with no members that doesn't implement IDlcController, so DLC calls routed to
 * it would use ServicesController's fallbacks.
 */
using UnityEngine;

public class StandaloneController : IServiceController
{

}
