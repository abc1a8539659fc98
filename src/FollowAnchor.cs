/*
 * Drives the main camera from a list of anchor transforms, in play mode and in the editor. Each
 * frame it copies the pose of the anchor at Index. While enabled, it turns off the RTS camera
 * controller so the two don't both move the camera.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FollowAnchor : MonoBehaviour 
{
    public static FollowAnchor instance { get; private set; } 

    public Transform MainCamera;
    public Transform[] Cameras;
    public int Index;

    [ExecuteInEditMode]
    public void Current(int index)
    {
        Index = index;
    }

    void Start()
    {
        instance = this;
    }

    void OnEnable()
    {
        if (MainCamera == null)
            return;

        // The controller is looked up on the camera's parents and is switched back on in
        // OnDisable.
        RTSCameraController controller = MainCamera.GetComponentInParent<RTSCameraController>();
        if (controller)
        {
            controller.enabled = false;
        }
    }

    void OnDisable()
    {
        if (MainCamera == null)
            return;

        RTSCameraController controller = MainCamera.GetComponentInParent<RTSCameraController>();
        if (controller)
        {
            controller.enabled = true;
        }
    }

    [ExecuteInEditMode]
    void LateUpdate()
    {
        // LateUpdate runs after animation has moved the anchors. Index must be a valid position in
        // Cameras.
        if (MainCamera == null)
            return;

        if (Cameras.Length > 0)
        {
            MainCamera.position = Cameras[Index].position;
            MainCamera.rotation = Cameras[Index].rotation;
        }
    }
}
