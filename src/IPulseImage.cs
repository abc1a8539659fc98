/*
 * A view whose image can be pulsed (PulseImageExtensions.PulseImage): the image to scale and fade,
 * and the behaviour that runs the coroutine.
 */
using UnityEngine;
using UnityEngine.UI;

public interface IPulseImage
{
    MonoBehaviour GetObject();

    Image GetImage();
}
