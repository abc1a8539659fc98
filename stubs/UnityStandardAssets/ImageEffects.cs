// Stand-in for Unity Standard Assets image effects (UnityStandardAssets.ImageEffects): components that keep their settings; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Antialiasing : MonoBehaviour { }

    public class VignetteAndChromaticAberration : MonoBehaviour
    {
        public float intensity = 0.036f;
        public float chromaticAberration = 0.2f;
    }

    public class ScreenSpaceAmbientOcclusion : MonoBehaviour { }

    public class ScreenSpaceAmbientObscurance : MonoBehaviour { }

    public class Bloom : MonoBehaviour { }
}
