/*
 * Plays a pulse on an IPulseImage. Its alpha is set to 0 and cross-faded to 1 over 0.6 s, while
 * two chained Actions.Lerp coroutines scale it from 1 to 1.4 in 0.4 s and back to 1 in 0.2 s, all
 * ignoring Time.timeScale. The callback runs once the scale is back at Vector3.one, or at once if
 * the holder object is inactive.
 */
using UnityEngine;
using System;

public static class PulseImageExtensions
{
    public static void PulseImage(this IPulseImage _this, Action callback = null)
    {
        var image = _this.GetImage();
        var coroutineHolder = _this.GetObject();

        const float speed1 = 0.4f;
        const float speed2 = 0.2f;

        const int koeff1 = 1;
        const float koeff2 = 1.4f;

        image.GetComponent<CanvasRenderer>().SetAlpha(0f);
        image.CrossFadeAlpha(1f, speed1 + speed2, true);

        // activeSelf checks only the holder's own flag; Unity cannot start coroutines on an
        // inactive object.
        if (coroutineHolder.gameObject.activeSelf)
        {
            coroutineHolder.StartCoroutine(Actions.Lerp(koeff1, koeff2, speed1, (v1, f1) =>
            {
                if (f1)
                {
                    // The shrink starts from the first lerp's final true call, so it begins
                    // exactly at 1.4.
                    coroutineHolder.StartCoroutine(Actions.Lerp(koeff2, koeff1, speed2, (v2, f2) =>
                    {
                        if (f2)
                        {
                            image.transform.localScale = Vector3.one;
                            if (callback != null)
                            {
                                callback();
                            }
                        }
                        else
                        {
                            // Z stays at 1, so only width and height pulse.
                            image.transform.localScale = new Vector3(v2, v2, 1.0f);
                        }
                    }));
                }
                else
                {
                    image.transform.localScale = new Vector3(v1, v1, 1.0f);
                }
            }));
        }
        else
        {
            if (callback != null)
            {
                callback();
            }
        }
    }
}
