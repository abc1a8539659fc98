/*
 * Each frame, when the quality level differs from the last one seen, reapplies vsync and sets
 * camera image effects by level: antialiasing above 0, vignette above 1, ambient occlusion above
 * 2, obscurance and bloom only at 3. Debug builds step the level with Q plus Control or Shift.
 */
using UnityEngine;

public class QualityManager : MonoBehaviour
{
    /// <summary>
    /// Starts at -1 so the first Update always applies the effects.
    /// </summary>
    int m_Current = -1;

    public static bool vSync { get; private set; }

    void Awake()
    {
    }

    void Start()
    {
        GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
    }

	void Update()
	{
		if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.Q))
		{
			// switch to higher quality setting
			if (Input.GetKey(KeyCode.LeftControl))
			{
				QualitySettings.IncreaseLevel();
			}
			// switch to lower quality setting
			else if (Input.GetKey(KeyCode.LeftShift))
			{
				QualitySettings.DecreaseLevel();
			}
		}

        int current = QualitySettings.GetQualityLevel();

        if (m_Current != current)
        {
            UpdateVSync();

            GetComponent<UnityStandardAssets.ImageEffects.Antialiasing>().enabled = (current > 0);
            GetComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>().enabled = (current > 1);
            GetComponent<UnityStandardAssets.ImageEffects.ScreenSpaceAmbientOcclusion>().enabled = (current > 2);

            GetComponent<UnityStandardAssets.ImageEffects.ScreenSpaceAmbientObscurance>().enabled = (current == 3);
            GetComponent<UnityStandardAssets.ImageEffects.Bloom>().enabled = (current == 3);

            m_Current = current;
        }
    }

    public static void EnableVSync(bool enable)
    {
        // vSync is static and shared by all instances; it takes effect at once and is reapplied on
        // each level change.
        vSync = enable;

        UpdateVSync();
    }

    static void UpdateVSync()
    {
        QualitySettings.vSyncCount = vSync ? 1 : 0;
    }
}
