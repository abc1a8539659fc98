/*
 * Each time the component is enabled, it plays the configured intensity and duration steps in
 * order and then stops vibrating. Disabling stops vibration at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(GamepadVibration))]
public class VibrateOnEnable : MonoBehaviour
{
    [System.Serializable]
    private struct VibrateSettings
    {
        public float Intensity;
        public float Duration;
    }

    [SerializeField]
    private List<VibrateSettings> m_Settings = new List<VibrateSettings>();
    private GamepadVibration m_Vibrate;

    private int m_Current;

    private void Awake()
    {
        m_Vibrate = GetComponent<GamepadVibration>();
    }

    private void OnEnable()
    {
        // Restarts from the first step on every enable.
        m_Current = 0;
        StartCoroutine(Vibrate());
    }

    private void OnDisable()
    {
        m_Vibrate.StopVibration();
    }

    private IEnumerator Vibrate()
    {
        // An empty list skips the loop and stops vibration immediately.
        while (m_Current < m_Settings.Count)
        {
            var current = m_Settings[m_Current];
            m_Vibrate.VibrateIntensity(current.Intensity);

            // WaitForSeconds uses scaled time, so step durations stretch or freeze with
            // Time.timeScale.
            yield return new WaitForSeconds(current.Duration);
            m_Current++;
        }

        m_Vibrate.StopVibration();
    }
}
