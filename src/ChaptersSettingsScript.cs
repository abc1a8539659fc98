/*
 * Calls ServicesController.Initialize each time this component is enabled.
 */
using UnityEngine;


public class ChaptersSettingsScript : MonoBehaviour
{
    public ChaptersSettings m_Settings;

    public void OnEnable()
    {
        ServicesController.Initialize();
    }
}
