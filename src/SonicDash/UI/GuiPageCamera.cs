/*
 * Keeps a static map from GameObject tag to Camera, so pages can find their canvas camera by tag.
 * The first camera to wake under a tag is registered. A later camera with the same tag destroys
 * its own GameObject while the registered camera is still alive.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SonicDash.UI
{
    [RequireComponent(typeof(Camera))]
    public class GuiPageCamera : MonoBehaviour
    {
        static private Dictionary<string, Camera> s_cameraRegistry = new Dictionary<string, Camera>();
        static public Camera GetCameraFromTag(string tag)
        {
            Camera camera;
            // An unknown tag leaves camera null, which FindUICameraForCanvas treats as a signal to
            // retry next frame. A null tag makes TryGetValue throw.
            s_cameraRegistry.TryGetValue(tag, out camera);
            return camera;
        }

        private void Awake()
        {
            Camera camera = GetComponent<Camera>();

            if (camera != null)
            {
                // Just destroy self if you share a tag with another camera
                Camera registered;
                // A destroyed registered camera compares equal to null under Unity's overloaded
                // ==, so a new camera with that tag replaces it.
                if (s_cameraRegistry.TryGetValue(gameObject.tag, out registered) && registered != null)
                {
                    Destroy(gameObject);
                }
                else
                {
                    s_cameraRegistry[gameObject.tag] = camera;
                }
            }
        }
    }
}
