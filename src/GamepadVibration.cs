/*
 * Sends InControl vibration commands to whichever device is active at the moment of each call;
 * VibrateDuration starts a coroutine that vibrates at m_Intensity and stops after the given
 * seconds.
 */
using System.Collections;
using UnityEngine;
using InControl;

public class GamepadVibration : MonoBehaviour
{
    [SerializeField]
    float m_Intensity = 1f;

    public void Vibrate()
    {
        InputManager.ActiveDevice.Vibrate(m_Intensity);
    }

    public void VibrateIntensity(float intensity)
    {
        InputManager.ActiveDevice.Vibrate(intensity);
    }

    public void VibrateDuration(float seconds)
    {
        StartCoroutine(VibrateCoroutine(seconds));
    }

    public void StopVibration()
    {
        InputManager.ActiveDevice.StopVibration();
    }

    IEnumerator VibrateCoroutine(float seconds)
    {
        Vibrate();

        yield return new WaitForSeconds(seconds);

        StopVibration();
    }
}
