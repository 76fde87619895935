/*
 * Drives an endlessly wrapping horizontal carousel of UI elements from drag input. On the first
 * Update where a main camera exists, SetupElements spaces the elements evenly across a wrap width
 * and, when both clips are set, adds select and deselect animations. Dragging moves the elements
 * directly; on release the last drag delta becomes a per-frame velocity that decays, and
 * MoveCarouselElements moves any element more than half the wrap width from this transform's x to
 * the other side. Selecting a character sets a velocity toward the centre, and Update snaps that
 * element onto this transform's x once it reaches or passes it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SonicDash.Player;
using SonicDash.Constants;
using SonicDash.Audio;
using SonicDash.Inventory;
using SonicDash.Cameras;
using SonicDash.UI.Content;

namespace SonicDash.UI
{
    public class Carousel : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        private const string selectAnimName = "select";
        private const string deselectAnimName = "deselect";

        [SerializeField]
        protected GameObject[] CarouselElements;

        [SerializeField]
        private float ElementPadding;

        [SerializeField]
        private float DecellerationRate = 0.3f;

        [SerializeField]
        private float CenteringSpeed = 10f;

        [SerializeField]
        private AnimationClip SelectionAnimation;

        [SerializeField]
        private AnimationClip DeSelectionAnimation;

        [SerializeField]
        private bool UseSelectionAnims = true;

        #region Protected Variables

        /// <summary>
        /// True between begin and end drag; while it is set Update doesn't apply the velocity,
        /// because OnDrag moves the elements itself.
        /// </summary>
        private bool IsDragging;
        /// <summary>
        /// Index into CarouselElements of the selected element, -1 until the first selection.
        /// </summary>
        private int m_currentlySelected = -1;

        /// <summary>
        /// While set, Update checks for the selected element reaching the centre instead of
        /// decaying the velocity.
        /// </summary>
        private bool m_CenteringSelectedTile = false;

        /// <summary>
        /// Horizontal offset in world units applied once per frame, not scaled by frame time; it is
        /// set from drag delta divided by ratio, or from the distance to centre divided by
        /// CenteringSpeed.
        /// </summary>
        private float m_DragVelocity = 0f;
        /// <summary>
        /// Wrap width: the length of one full cycle of elements; the elements are spaced this
        /// divided by their count apart and wrap at half of it either side of this transform's x.
        /// </summary>
        private float m_elementsWidth;

        /// <summary>
        /// Stays false until SetupElements finds a camera, so Update keeps retrying the layout.
        /// </summary>
        protected bool elementspositioned = false;
        private float m_prevDelta = 0f;
        #endregion
        // 100f is the number 
        // that you divide delta by in the OnDrag function
        private const float ratio = 100f;

        #region IEventHandler Interfaces

        public void OnBeginDrag(PointerEventData data)
        {
            this.IsDragging = true;
        }

        public void OnEndDrag(PointerEventData data) 
        {
            this.IsDragging = false;
            if (!m_CenteringSelectedTile)
            {
                // The final pointer delta becomes the fling velocity, e.g. a 50 pixel delta gives
                // 0.5 world units per frame.
                m_DragVelocity = data.delta.x / ratio;
            }
        }

        public void OnDrag(PointerEventData data)
        {
            m_DragVelocity = data.delta.x / ratio;
            MoveCarouselElements(m_DragVelocity);
            if (m_DragVelocity != m_prevDelta)
            {
                m_prevDelta = m_DragVelocity;
            }
        }

        #endregion

        void SetupElements()
        {
            // Without the camera controller or its main camera nothing is laid out, and the next
            // Update tries again.
            if (CameraController.Instance != null && CameraController.Instance.MainCamera != null)
            {
                // first set each element's position and calculate the combined length of the
                // elements.

                Camera mainCamera = CameraController.Instance.MainCamera;
                // width is double the offset between the middle of the screen (centre of camera)
                // and the middle of the left and right edges of the screen
                float halfWorldWidth = mainCamera.orthographicSize * Screen.width / Screen.height;
                // find the +ve edge
                float rightEdge = mainCamera.transform.position.x + halfWorldWidth;
                // and the -ve
                float leftEdge = mainCamera.transform.position.x - halfWorldWidth;
                // and finally get the total width
                m_elementsWidth = rightEdge - leftEdge;

                float accumulatedWidth = 0f;

                if (CarouselElements.Length > 0)
                {
                    // Adds one slot's width so the view is spread over count plus one gaps; e.g. a
                    // view 10 wide with 4 elements gives a wrap width of 12.5 and a spacing of
                    // 3.125.
                    m_elementsWidth += m_elementsWidth / CarouselElements.Length;

                    // Only the first element's world width is measured, from its corners, and
                    // every element is assumed to have the same width.
                    RectTransform element = CarouselElements[0].GetComponent<RectTransform>();
                    Vector3[] corners = new Vector3[4];
                    element.GetWorldCorners(corners);
                    float min = float.MaxValue;
                    float max = float.MinValue;
                    for (int i = 0; i < corners.Length; i++)
                    {
                        min = Mathf.Min(min, corners[i].x);
                        max = Mathf.Max(min, corners[i].x);
                    }
                    // Padding is added once per element, so it is also repeated in the total width
                    // below.
                    float elementWidth = max-min + ElementPadding;

                    accumulatedWidth = elementWidth * CarouselElements.Length;

                    // If the elements together are wider than the padded view, that total width
                    // becomes the wrap width, centred on this transform instead of the camera;
                    // e.g. 5 elements 4 wide give 20, starting 10 left of this transform.
                    if (accumulatedWidth > m_elementsWidth)
                    {
                        m_elementsWidth = accumulatedWidth;

                        rightEdge = transform.position.x + accumulatedWidth / 2f;
                        leftEdge = transform.position.x - accumulatedWidth / 2f;
                    }
                }

                float leftCarouselPosition = leftEdge;

                // Places the elements left to right from the left edge at equal spacing, all at
                // this transform's y and z.
                for (int i = 0; i < CarouselElements.Length; i++)
                {
                    CarouselElements[i].transform.position = new Vector3(leftCarouselPosition, transform.position.y, transform.position.z);
                    leftCarouselPosition += m_elementsWidth / CarouselElements.Length;

                    if (SelectionAnimation != null && DeSelectionAnimation != null)
                    {
                        // The clips are registered under the same names that
                        // SetCarouselElementSelected plays.
                        CarouselElements[i].gameObject.AddComponent<Animation>();
                        CarouselElements[i].GetComponent<Animation>().AddClip(SelectionAnimation, selectAnimName);
                        CarouselElements[i].GetComponent<Animation>().AddClip(DeSelectionAnimation, deselectAnimName);
                    }
                }

                elementspositioned = true;
            }
        }

        public void Update()
        {
            if (!elementspositioned)
            {
                SetupElements();
            }

            // The stored velocity moves the elements once per frame, so the speed depends on frame
            // rate.
            if (!IsDragging)
            {
                MoveCarouselElements(m_DragVelocity);
            }

            if (m_CenteringSelectedTile)
            {
                // Centring ends when the selected element reaches or passes this transform's x in
                // the direction of travel, or when the velocity is zero.
                if ((m_DragVelocity < 0f && CarouselElements[m_currentlySelected].transform.position.x <= this.transform.position.x)
                    || (m_DragVelocity > 0f && CarouselElements[m_currentlySelected].transform.position.x >= this.transform.position.x)
                    || m_DragVelocity == 0f)
                {
                    m_CenteringSelectedTile = false;
                    // The velocity is zeroed before the correction, so this final move never
                    // triggers wrapping; the exact remaining gap is applied so the element lands
                    // on the centre.
                    m_DragVelocity = 0f;
                    MoveCarouselElements(this.transform.position.x - CarouselElements[m_currentlySelected].transform.position.x);
                }
            }
            else
            {
                // Decays the velocity toward zero by DecellerationRate per frame, clamped so it
                // never changes sign; e.g. 0.5 with a rate of 0.3 becomes 0.2 and then 0.
                if (!IsDragging && m_DragVelocity != 0f)
                {
                    if (m_DragVelocity < 0f)
                    {
                        m_DragVelocity += DecellerationRate;
                        m_DragVelocity = Mathf.Min(m_DragVelocity, 0f);
                    }
                    else
                    {
                        m_DragVelocity -= DecellerationRate;
                        m_DragVelocity = Mathf.Max(m_DragVelocity, 0f);
                    }
                }
            }
        }

        /// <summary>
        /// Shifts every element by velocity and wraps it by the full wrap width; the wrap direction
        /// follows the sign of m_DragVelocity, not of the argument. E.g. with centre 0 and wrap
        /// width 12.5, an element moving right to 6.3 passes 6.25 and goes to -6.2.
        /// </summary>
        private void MoveCarouselElements(float velocity)
        {
            for (int i = 0; i < CarouselElements.Length; i++)
            {
                Vector3 pos = CarouselElements[i].transform.position;
                pos.x += velocity;

                if (m_DragVelocity > 0f)
                {
                    if (pos.x >= this.transform.position.x + m_elementsWidth/2f)
                    {
                        pos.x -= m_elementsWidth;
                    }
                }

                if (m_DragVelocity < 0f)
                {
                    if (pos.x <= this.transform.position.x - m_elementsWidth/2f)
                    {
                        pos.x += m_elementsWidth;
                    }
                }

                CarouselElements[i].transform.position = new Vector3(pos.x, pos.y, pos.z);
            }
        }
        /// <summary>
        /// Selects each element whose CharacterSelectionButton matches the character; it doesn't
        /// stop at the first match.
        /// </summary>
        public void OnCharacterSlotChanged(CharacterDefines.Type character)
        {
            for (int i = 0; i < CarouselElements.Length; ++i)
            {
                CharacterSelectionButton button = CarouselElements[i].GetComponentInChildren<CharacterSelectionButton>();
                if (button != null && button.GetCharacter() == character)
                {
                    SetCarouselElementSelected(CarouselElements[i]);
                }
            }
        }

        /// <summary>
        /// Starts centring on the first matching element without playing any selection animation.
        /// </summary>
        public void CenterOnCharacter(CharacterDefines.Type character)
        {
            for (int i = 0; i < CarouselElements.Length; ++i)
            {
                CharacterSelectionButton button = CarouselElements[i].GetComponentInChildren<CharacterSelectionButton>();
                if (button != null && button.GetCharacter() == character)
                {
                    m_currentlySelected = i;
                    m_CenteringSelectedTile = true;
                    // CenteringSpeed is a divisor, so larger values centre more slowly; e.g. an
                    // element 5 units right of centre with speed 10 gives -0.5 per frame.
                    m_DragVelocity = (this.transform.position.x - CarouselElements[i].transform.position.x)/CenteringSpeed;
                    break;
                }
            }
        }

        /// <summary>
        /// For each character element, shows its cost and unlock level; a reached level or an owned
        /// character shows it unlocked, with the purchase group enabled only when it isn't owned
        /// yet, and otherwise it shows locked with the purchase group disabled.
        /// </summary>
        public virtual void UpdatePurchaseStatus()
        {
            for (int i = 0; i < CarouselElements.Length; ++i)
            {
                // try to find a CharacterSelectionButton and setup the specific team swap character information.
                CharacterSelectionButton button = CarouselElements[i].GetComponentInChildren<CharacterSelectionButton>();
                if (button != null)
                {
                    // Every element that has a CharacterSelectionButton is expected to also hold a
                    // CharacterUnlockCostsBinding.
                    CharacterUnlockCostsBinding cost_binding = CarouselElements[i].GetComponentInChildren<CharacterUnlockCostsBinding>();
                    int levelUnlocked = CharacterInformationController.Instance.GetTeamSwapCharacterInformation(button.GetCharacter()).m_unlocksAtLevel;

                    cost_binding.SetPurchaseCostText(CharacterUnLocks.Instance.GetCharacterCost(button.GetCharacter()).ToString());
                    cost_binding.SetLevelUnlockedAtText(levelUnlocked.ToString());

                    if (PlayerState.Instance.GetXPLevel >= levelUnlocked || CharacterUnLocks.Instance.GetIsUnlocked(button.GetCharacter()))
                    {
                        cost_binding.SetIsLocked(false);
                        cost_binding.SetPurchaseGroupEnable(!CharacterUnLocks.Instance.GetIsUnlocked(button.GetCharacter()));
                    }
                    else
                    {
                        cost_binding.SetPurchaseGroupEnable(false);
                        cost_binding.SetIsLocked(true);
                    }  
                }
            }
        }

        /// <summary>
        /// Locks each character element's specific content unless the character is unlocked; such
        /// elements are expected to hold a CharacterSpecificContent.
        /// </summary>
        public virtual void UpdateLockedStatus()
        {
            for (int i = 0; i < CarouselElements.Length; ++i)
            {
                CharacterSelectionButton button = CarouselElements[i].GetComponentInChildren<CharacterSelectionButton>();
                if (button != null)
                {
                    CharacterSpecificContent contentObjects = CarouselElements[i].GetComponentInChildren<CharacterSpecificContent>();

                    contentObjects.Lock(!CharacterUnLocks.Instance.GetIsUnlocked(button.GetCharacter()));
                }
            }
        }

        /// <summary>
        /// Plays deselect on the previous selection, then selects and starts centring the carousel
        /// element that contains the given object. The whole selection step, including the index
        /// update and centring, runs only when SelectionAnimation is set and UseSelectionAnims is
        /// true.
        /// </summary>
        public void SetCarouselElementSelected(GameObject element)
        {
            if (m_currentlySelected >= 0 && DeSelectionAnimation != null && UseSelectionAnims)
            {
                CarouselElements[m_currentlySelected].GetComponent<Animation>().Play(deselectAnimName);
            }

            if (SelectionAnimation != null && UseSelectionAnims)
            {
                for (int i = 0; i < CarouselElements.Length; i++)
                {
                    // IsChildOf is also true for the element's own transform, so either the
                    // element or any object beneath it matches.
                    if (element.transform.IsChildOf(CarouselElements[i].transform))
                    {
                        CarouselElements[i].GetComponent<Animation>().Play(selectAnimName);
                        m_currentlySelected = i;
                        m_CenteringSelectedTile = true;
                        m_DragVelocity = (this.transform.position.x - CarouselElements[i].transform.position.x) / CenteringSpeed;
                    }
                }
            }
        }
        public int NumElements { get { return CarouselElements.Length; } }
        /// <summary>
        /// Returns null for an index outside the array instead of throwing.
        /// </summary>
        public GameObject GetElement(int index)
        {
            if (index >= 0 && index < CarouselElements.Length)
            {
                return CarouselElements[index];
            }
            return null;
        }
    }
}
