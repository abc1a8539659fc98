/*
 * Builds a Unity Gradient in Start from the inspector-editable alpha and color key arrays, and
 * samples it with Evaluate. The keys are copied in array order into GradientAlphaKey and
 * GradientColorKey arrays and set together with SetKeys. Evaluate is therefore usable only after
 * Start has run, and its time runs from 0 to 1.
 */
using System;
using UnityEngine;

public class GradientComponent : MonoBehaviour
{
    #region Serialised classes
    [Serializable]
    public struct AlphaKey
    {
        public float alpha;
        public float time;
    }

    [Serializable]
    public struct ColorKey
    {
        public Color color;
        public float time;
    }
    #endregion

    [SerializeField] public AlphaKey[] m_AlphaKeys;
    public ColorKey[] m_ColorKeys;

    private Gradient m_Gradient;

    void Start()
    {
        m_Gradient = new Gradient();

        var alphakeys  = new GradientAlphaKey[m_AlphaKeys.Length];
        var i = 0;
        foreach (var alphaKey in m_AlphaKeys)
        {
            alphakeys[i] = new GradientAlphaKey(alphaKey.alpha, alphaKey.time); ;
            i++;
        }

        var keys = new GradientColorKey[m_ColorKeys.Length];
        i = 0;
        foreach (var colorKey in m_ColorKeys)
        {
            keys[i] = new GradientColorKey(colorKey.color, colorKey.time);
            i++;
        }

        m_Gradient.SetKeys(keys, alphakeys);
    }

    public Color Evaluate(float time)
    {
        return m_Gradient.Evaluate(time);
    }
}
