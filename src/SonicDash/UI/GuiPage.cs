/*
 * Extends GuiGroup into a full canvas page. It registers with GuiPageRegistry on Start and
 * unregisters on destroy. It binds its Canvas to the camera registered under the tag that
 * CameraTagForCanvas returns, and keeps its GraphicRaycasters off except while fully shown. After
 * a hide completes, it waits m_pageTransitionDelay and then raises OnPageTransitionDelayElapsed
 * for its listeners. Subclasses supply the camera tag and can refuse navigation through
 * CanLeavePage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;

namespace SonicDash.UI
{
    [RequireComponent(typeof(CanvasScaler))]
    [RequireComponent(typeof(Canvas))]
    [RequireComponent(typeof(GraphicRaycaster))]
    public abstract class GuiPage : GuiGroup
    {
        public delegate void OnPageTransitionDelayElapsedDelegate(GuiPage page);

        /// <summary>
        /// Starts with an empty handler, so it can be invoked without a null check when there are
        /// no subscribers.
        /// </summary>
        public event OnPageTransitionDelayElapsedDelegate OnPageTransitionDelayElapsed = (a) => {};

        [SerializeField]
        protected string m_identifier;
        [SerializeField]
        [Tooltip("How long subsequent pages should wait before starting their show animations")]
        protected float m_pageTransitionDelay;
        [SerializeField]
        protected List<NamedReference> m_namedReferences = new List<NamedReference>();
        [SerializeField]
        protected UnityEvent m_onEditorLoad = new UnityEvent();
        [SerializeField]
        protected UnityEvent m_onEditorSave = new UnityEvent();

        private Canvas m_canvas;
        /// <summary>
        /// Every raycaster in the page's children, inactive ones included, collected once in Awake;
        /// raycasters added later are not tracked.
        /// </summary>
        private GraphicRaycaster[] m_raycasters;

        public string Identifier
        {
            get
            {
                return m_identifier;
            }
            set
            {
                m_identifier = value;
            }
        }

        public float PageTransitionDelay
        {
            get
            {
                return m_pageTransitionDelay;
            }
        }

        public override void Hide()
        {
            // Raycasters are turned off after base.Hide, which has already made the CanvasGroup
            // non-interactable, so neither reaches the page while it closes.
            base.Hide();

            //Disable raycasters
            if (m_raycasters != null)
            {
                for (int i = 0; i < m_raycasters.Length; ++i)
                {
                    m_raycasters[i].enabled = false;
                }
            }
        }

        protected override void HideComplete()
        {
            base.HideComplete();

            // Starts after the objects are deactivated. The coroutine runs on this component, so
            // it needs this page's own GameObject to stay active.
            StartCoroutine(DoPageTransition());
        }

        public override void Show(object parameters)
        {
            base.Show(parameters);
        }

        protected override void ShowComplete()
        {
            // Raycasters come back only after base.ShowComplete, so they stay off for the whole
            // show animation even when m_immediatelyInteractable is set.
            base.ShowComplete();

            if(m_raycasters != null)
            {
                for(int i = 0; i < m_raycasters.Length; ++i)
                {
                    m_raycasters[i].enabled = true;
                }
            }
        }

        public virtual bool CanLeavePage()
        {
            return true;
        }

        public GameObject GetNamedReference(string referenceName)
        {
            // A null or empty name returns null without searching; otherwise the first entry with
            // a matching name wins.
            if(string.IsNullOrEmpty(referenceName))
            {
                return null;
            }

            for(int i = 0; i < m_namedReferences.Count; ++i)
            {
                if(m_namedReferences[i].m_referenceName == referenceName)
                {
                    return m_namedReferences[i].m_referenceValue;
                }
            }

            return null;
        }

        protected override void Awake()
        {
            base.Awake();

            m_canvas = GetComponent<Canvas>();

            //Add the native back button trigger if it isn't already there.
            if(GetComponent<AndroidBackButtonTrigger>() == null)
            {
                // Every page gets the back-button component, even when its prefab lacks one.
                gameObject.AddComponent<AndroidBackButtonTrigger>();
            }

            //Disable raycasters. They will be re-enabled once the show animation completes.
            m_raycasters = GetComponentsInChildren<GraphicRaycaster>(true);
            if(m_raycasters != null)
            {
                for(int i = 0; i < m_raycasters.Length; ++i)
                {
                    m_raycasters[i].enabled = false;
                }
            }
        }

        /// <summary>
        /// Registration happens in Start, after Awake has cached the Canvas and raycasters.
        /// Overrides must call the base method to keep the registry in step.
        /// </summary>
        protected virtual void Start()
        {
            // Register this page with the Page Registry
            GuiPageRegistry.Instance.RegisterGuiPage(this);

            // Find GUI camera for this canvas
            if (m_canvas != null)
            {
                // The camera may appear after the page does, so the lookup runs as a coroutine.
                StartCoroutine(FindUICameraForCanvas());
            }
        }

        protected virtual void OnDestroy()
        {
            // Unregister this page with the Page Registry
            GuiPageRegistry.Instance.UnregisterGuiPage(this);

            // Unregister HLEvent interest in page
            HLEventDispatch.UnregisterAllInterests(this);
        }

        protected IEnumerator FindUICameraForCanvas()
        {
            string cameraTag = CameraTagForCanvas();

            Camera camera = GuiPageCamera.GetCameraFromTag(cameraTag);

            // Polls once per frame, with no time limit, until a camera is registered under the
            // tag. Until then the canvas keeps its current worldCamera.
            while(camera == null)
            {
                yield return null;
                camera = GuiPageCamera.GetCameraFromTag(cameraTag);
            }

            m_canvas.worldCamera = camera;
        }

        protected abstract string CameraTagForCanvas();

        private IEnumerator DoPageTransition()
        {
            // Any non-zero delay waits. With zero there is no yield, so the event fires during
            // HideComplete itself.
            if (m_pageTransitionDelay != 0)
            {
                yield return StartCoroutine(Utilities.WaitForRealSeconds(m_pageTransitionDelay));
            }

            OnPageTransitionDelayElapsed(this);
        }
    }
}
