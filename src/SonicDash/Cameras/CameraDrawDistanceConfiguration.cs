/*
 * On start, if the current device type is set in the mask, it applies per-layer cull distances and
 * a far clip plane to the attached camera. It also picks skybox or solid-colour clearing.
 */
using System.Linq;
using UnityEngine;

namespace SonicDash.Cameras
{
    [RequireComponent(typeof(Camera))]
    public class CameraDrawDistanceConfiguration : MonoBehaviour
    {
        [SerializeField, BitMaskNonFlags(typeof(SupportedDevices.Type))]
        public Utils.BitFlags32 m_supportedDevices = Utils.BitFlags32.AllSelectedNonFlags<SupportedDevices.Type>();

        /// <summary>
        /// One distance per layer, 32 in all; a zero entry makes that layer use the far clip plane.
        /// </summary>
        [SerializeField]
        private float[] m_drawDistances = Enumerable.Repeat(1000.0f, 32).ToArray();

        [SerializeField]
        private float m_farClipPlane = 200.0f;

        private void Start()
        {
            // Devices outside the mask keep the camera's own settings untouched.
            bool enableConfiguration = m_supportedDevices.isIndexSet((int)SupportedDevices.getCurrentDeviceType());

            if (enableConfiguration)
            {
                Camera mainCamera = GetComponent<Camera>();

                mainCamera.layerCullDistances = m_drawDistances;
                mainCamera.farClipPlane = m_farClipPlane;

                if (SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.SkyboxEnabled) ||
                    SupportedDevices.getCurrentDeviceType() == SupportedDevices.Type.iPhone4 ||
                    SupportedDevices.getCurrentDeviceType() == SupportedDevices.Type.AndroidUltraLo)
                {
                    // Skybox programmable supported or iPhone4 in which case its more efficient to render skybox and not use layerCullDistances
                    mainCamera.clearFlags = CameraClearFlags.Skybox;
                }
                else
                {
                    // Any other device clears to a solid colour instead of drawing the skybox.
                    mainCamera.clearFlags = CameraClearFlags.SolidColor;
                }
            }
        }
    }
}
