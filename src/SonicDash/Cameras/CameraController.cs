/*
 * Drives the camera rig each LateUpdate toward a main CameraProxy. The target can be blended with
 * a secondary proxy by a weight and eased by an optional CameraTransition. setProxy swaps the main
 * proxy and clears any secondary one, so setSecondaryProxy must be called after it. The field of
 * view comes from the main proxy alone. The rendering camera starts disabled and is switched on
 * only while CameraEnabled is true.
 */
using SonicDash.Utils;
using UnityEngine;

namespace SonicDash.Cameras
{
    public class CameraController : MonoBehaviour
    {
        [SerializeField]
        private Camera m_mainCamera;

        private CameraProxy m_proxy;
        private CameraProxy m_secondaryProxy;
        private float m_secondaryProxyWeight;
        private CameraTransition m_cameraTransition;

        /// <summary>
        /// Set in Awake, so the last controller to wake is the one exposed.
        /// </summary>
        public static CameraController Instance { get; private set; }
        public bool CameraEnabled { get; set; }
        public CameraProxy MainProxy { get { return m_proxy; } }

        public Camera MainCamera { get { return m_mainCamera; } }

        public void Awake()
        {
            Instance = this;
            // CameraEnabled defaults to false, so nothing renders until a caller sets it;
            // LateUpdate applies the flag again every frame.
            m_mainCamera.enabled = false;
            HLEventDispatch.RegisterInterest("ResetToOrigin", this);
        }

        public void setProxy(CameraProxy proxy, CameraTransition transition = null)
        {
            m_proxy = proxy;
            m_secondaryProxy = null;
            m_secondaryProxyWeight = 0;
            m_cameraTransition = transition;

            if (m_cameraTransition != null)
            {
                // The transition receives the camera and the new proxy here, once per proxy
                // change.
                m_cameraTransition.Prepare(m_mainCamera, proxy);
            }
        }

        public void setSecondaryProxy(CameraProxy proxy, float initialWeight = 0)
        {
            m_secondaryProxy = proxy;
            m_secondaryProxyWeight = initialWeight;
        }

        /// <summary>
        /// The weight feeds Lerp, which clamps it to the range 0 to 1. For example, 0.25 places the
        /// target a quarter of the way from the main proxy to the secondary one.
        /// </summary>
        public void setSecondaryProxyWeight(float weight)
        {
            m_secondaryProxyWeight = weight;
        }

        public float getSecondaryProxyWeight()
        {
            return m_secondaryProxyWeight;
        }

        public void LateUpdate()
        {
            m_mainCamera.enabled = CameraEnabled;

            // With no main proxy, the rig keeps its last transform and field of view.
            if (m_proxy != null)
            {
                Vector3 cameraMovementTargetPosition = m_proxy.transform.position;
                Quaternion cameraMovementTargetRotation = m_proxy.transform.rotation;

                if (m_secondaryProxy != null)
                {
                    // If there is a secondary proxy then interpolate between the main and secondary proxies
                    cameraMovementTargetPosition = Vector3.Lerp(cameraMovementTargetPosition, m_secondaryProxy.transform.position, m_secondaryProxyWeight);
                    cameraMovementTargetRotation = Quaternion.Lerp(cameraMovementTargetRotation, m_secondaryProxy.transform.rotation, m_secondaryProxyWeight);
                }

                LightweightTransform targetTransform = new LightweightTransform(cameraMovementTargetPosition, cameraMovementTargetRotation);

                if (m_cameraTransition)
                {
                    // The transition receives the rig's current transform and the blended target,
                    // and returns the transform to apply this frame.
                    targetTransform = m_cameraTransition.ProcessTransformTransition(new LightweightTransform(transform), targetTransform);
                }

                this.transform.position = targetTransform.Location;
                this.transform.rotation = targetTransform.Orientation;

                if (m_mainCamera)
                {
                    float newFieldOfView = m_proxy.getFieldOfView();

                    if (m_cameraTransition)
                    {
                        // The transition gets the camera's present field of view as its starting
                        // value.
                        newFieldOfView = m_cameraTransition.ProcessFOVTransition(m_mainCamera.fieldOfView, newFieldOfView);
                    }

                    m_mainCamera.fieldOfView = newFieldOfView;
                }
            }
        }

        /// <summary>
        /// With no transition this returns false.
        /// </summary>
        public bool isCameraTransitioning()
        {
            if (m_cameraTransition)
            {
                return m_cameraTransition.TransitionInProgress;
            }
            else
            {
                return false;
            }
        }

        private void Event_ResetToOrigin(Matrix4x4 resetTransform)
        {
            // Multiplying the reset matrix on the left moves the rig's world transform into the
            // reset frame. World position and rotation are written directly.
            Matrix4x4 newTransform = resetTransform * transform.localToWorldMatrix;

            transform.position = Vector3Extensions.ExtractTranslationFromMatrix(ref newTransform);
            transform.rotation = QuaternionExtensions.ExtractRotationFromMatrix(ref newTransform);
        }
    }
}
