/*
 * Page transition that fades a page's CanvasGroup alpha linearly between 0 and 1. The duration is
 * the page's ShowDuration or HideDuration when that is non-negative, and otherwise a default by
 * page kind: 0.2 seconds for dialogs, 0.1 for overlays and 0.3333 for others. Each coroutine
 * advances a 0 to 1 progress by frame-independent time divided by the duration, and stops early if
 * the page or its CanvasGroup is gone. Awake publishes the most recently woken instance as
 * Instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SonicDash.UI
{
    public class FadeTransition : GuiPageTransition
    {       
        public static FadeTransition Instance { get; private set; }

        protected void Awake()
        {
            Instance = this;
        }

        private const float TransitionInTime = 0.3333f;
        private const float TransitionInTimeDialog = 0.2f;
        private const float TransitionInTimeOverlay = 0.1f;
        private const float TransitionOutTime = 0.3333f;
        private const float TransitionOutTimeDialog = 0.2f;
        private const float TransitionOutTimeOverlay = 0.1f;

        private float GetTransitionInTime(GuiGroup page)
        {
            // A negative duration on the page means no override, so the default for its kind is
            // used.
            if (page.ShowDuration < 0f)
            {
                if (page as DialogPage != null)
                    return TransitionInTimeDialog;
                else if (page as OverlayPage != null)
                    return TransitionInTimeOverlay;
                else
                    return TransitionInTime;
            }
            return page.ShowDuration;
        }

        private float GetTransitionOutTime(GuiGroup page)
        {
            if (page.HideDuration < 0f)
            {
                if (page as DialogPage != null)
                    return TransitionOutTimeDialog;
                else if (page as OverlayPage != null)
                    return TransitionOutTimeOverlay;
                else
                    return TransitionOutTime;
            }
            return page.HideDuration;
        }

        protected override IEnumerator ProcessTransitionOut(GuiGroup page)
        {
            if (page.PageCanvasGroup != null)
            {
                float transitionTime = 0.0f;
                float transitionOutTime = GetTransitionOutTime(page);
                // The reciprocal is computed once; a zero duration makes it infinite, so the fade
                // ends within a frame.
                float transitionOutTimeRecip = 1.0f / transitionOutTime;

                while (transitionTime < 1.0f)
                {
                    if (page == null || page.PageCanvasGroup == null)
                    {
                        yield break;
                    }

                    // Progress uses TimeDelta.Independent instead of Time.deltaTime.
                    transitionTime += TimeDelta.Independent * transitionOutTimeRecip;

                    // Pow with exponent 1 leaves the clamped value unchanged, so the fade is
                    // linear; e.g. 0.1 seconds into a 0.2 second fade-out gives alpha 0.5.
                    page.PageCanvasGroup.alpha = Mathf.Pow(1.0f - Mathf.Clamp01(transitionTime), 1.0f);

                    yield return null;
                }
                // Only reached when the loop finishes without the page vanishing, and it sets the
                // exact final alpha.
                page.PageCanvasGroup.alpha = 0.0f;
            }
        }

        protected override IEnumerator ProcessTransitionIn(GuiGroup page)
        {
            if (page.PageCanvasGroup != null)
            {
                float transitionTime = 0.0f;
                float transitionInTime = GetTransitionInTime(page);
                float transitionInTimeRecip = 1.0f / transitionInTime;

                // The fade-in starts fully transparent and yields once before counting, so the
                // first frame shows alpha 0 and adds no progress.
                page.PageCanvasGroup.alpha = 0.0f;

                yield return null;

                while (transitionTime < 1.0f)
                {
                    if (page == null || page.PageCanvasGroup == null)
                    {
                        yield break;
                    }

                    transitionTime += TimeDelta.Independent * transitionInTimeRecip;

                    page.PageCanvasGroup.alpha = Mathf.Pow(Mathf.Clamp01(transitionTime), 1.0f);

                    yield return null;
                }
                page.PageCanvasGroup.alpha = 1.0f;
            }
        }
    }
}
