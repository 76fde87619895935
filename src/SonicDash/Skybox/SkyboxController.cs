/*
 * Moves and turns the skybox to follow the main camera and the track bend. Each late frame the
 * vertical rotator is centred on the camera's x and z, the model spins about y in step with the
 * character's speed and the horizontal bend, and the rotator pitches with the vertical bend and
 * camera height; a ResetToOrigin event shifts the whole skybox by the reset matrix.
 */
using SonicDash;
using SonicDash.Cameras;
using SonicDash.Player;
using SonicDash.Track;
using SonicDash.Utils;
using UnityEngine;

namespace SonicDash.Skybox
{
    public class SkyboxController : MonoBehaviour
    {
        [SerializeField]
        public Material m_lowSkyboxMaterial;
        
        [SerializeField]
        private GameObject m_verticalRotator = null;
        
        [SerializeField]
        private GameObject m_model;
        
        [SerializeField]
        private float m_horizontalRotationSpeed = 0.1f;
        
        [SerializeField]
        private float m_verticalRotationStrength = 1.0f;

        [SerializeField]
        private float m_heightBasedRotationStrength = 0.15f;


        void Awake()
        {
            HLEventDispatch.RegisterInterest("ResetToOrigin", this);
        }

        void OnDestroy()
        {
            HLEventDispatch.UnregisterAllInterests(this);
        }

        void Event_ResetToOrigin(Matrix4x4 resetTransform)
        {
            // Premultiplying by the reset matrix applies the reset on top of the skybox's current
            // world placement.
            Matrix4x4 transformMatrix = resetTransform * transform.localToWorldMatrix;
            transform.position = Vector3Extensions.ExtractTranslationFromMatrix(ref transformMatrix);
            transform.rotation = QuaternionExtensions.ExtractRotationFromMatrix(ref transformMatrix);
        }

        void LateUpdate()
        {
            if (Team.Instance == null || Team.Instance.CurrentCharacter == null)
                return;

            if (CameraController.Instance == null)
                return;

            // The camera position centres the rotator below and its height feeds the pitch: with
            // default strengths, a VerticalOffset of 0 and the camera at height 20, the pitch is 1
            // × (0 + 10) + 0.15 × 20 = 13 degrees.
            Vector3 origin = CameraController.Instance.MainCamera.transform.position;

            // Position the main authored arc in the right place.
            m_verticalRotator.transform.position = new Vector3(origin.x, m_verticalRotator.transform.position.y, origin.z);
            
            // Rotate the arc (when the tracks bend).
            Vector3 rotation = m_model.transform.localRotation.eulerAngles;
            float speedDependentRotation = m_horizontalRotationSpeed * Team.Instance.CurrentCharacter.MainTrackMovementController.SpeedMultiplier;
            // x and z get the negated current angles, so after the add only the y angle remains; y
            // advances against the horizontal bend, e.g. 0.1 × 1 × 0.02 s × 5 = 0.01 degrees for a
            // bend of -5.
            Vector3 deltaRotation = new Vector3(-rotation.x, speedDependentRotation * Time.deltaTime * -GlobalBendShader.Instance.HorizontalOffset, -rotation.z);
            rotation += deltaRotation;
            m_model.transform.localRotation = Quaternion.Euler(rotation);
            
            // Choose the arc we're going to use for parallax based on the vertical bending of the track.
            m_verticalRotator.transform.rotation = Quaternion.Euler(m_verticalRotationStrength * (GlobalBendShader.Instance.VerticalOffset + 10) + m_heightBasedRotationStrength * origin.y, 0, 0);
        }
    }
}
