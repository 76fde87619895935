using UnityEngine;

namespace SonicDash.Cameras
{
    /// <summary>
    /// How the camera moves from where it is to a new proxy. Prepare is called when the proxy is
    /// set; the Process calls run each frame until TransitionInProgress goes false.
    /// </summary>
    public abstract class CameraTransition : MonoBehaviour
    {
        public bool TransitionInProgress { get; protected set; }

        public abstract void Prepare(Camera camera, CameraProxy newProxy);

        public abstract LightweightTransform ProcessTransformTransition(LightweightTransform from, LightweightTransform to);

        public abstract float ProcessFOVTransition(float from, float to);
    }
}
