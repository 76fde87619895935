namespace SonicDash.UI
{
    using UnityEngine;
    using System.Collections;

    /// <summary>
    /// Base for page transitions. Subclasses supply the in and out coroutines; this class runs them
    /// on its own GameObject and then fires the callback.
    /// </summary>
    public abstract class GuiPageTransition : MonoBehaviour
    {
        public delegate void OnTranstionOutFinished();

        /// <summary>
        /// Process the transition out. 
        /// Return from ProcessTransitionOut when the page is considered fully transitioned out. 
        /// </summary>
        /// <param name="page">Page to transition out.</param>
        protected abstract IEnumerator ProcessTransitionOut(GuiGroup page);

        /// <summary>
        /// Process the transition in. 
        /// Return from ProcessTransitionIn when the page is considered fully transitioned in. 
        /// </summary>
        /// <param name="page">Page to transition in.</param>
        protected abstract IEnumerator ProcessTransitionIn(GuiGroup page);

        public void StartTransitionOut(GuiGroup page, OnTranstionOutFinished callback)
        {
            // The coroutine belongs to this component, so disabling or destroying its GameObject
            // stops it and the callback never fires.
            StartCoroutine(StartTransitionOutCoroutine(page, callback));
        }

        /// <summary>
        /// The in-transition reuses the out-finished delegate type.
        /// </summary>
        public void StartTransitionIn(GuiGroup page, OnTranstionOutFinished callback)
        {
            StartCoroutine(StartTransitionInCoroutine(page, callback));
        }

        private IEnumerator StartTransitionOutCoroutine(GuiGroup page, OnTranstionOutFinished callback)
        {
            // Yielding on the nested coroutine holds the callback until the subclass's enumerator
            // finishes.
            yield return StartCoroutine(ProcessTransitionOut(page));

            if (callback != null)
            {
                callback();
            }
        }

        private IEnumerator StartTransitionInCoroutine(GuiGroup page, OnTranstionOutFinished callback)
        {
            yield return StartCoroutine(ProcessTransitionIn(page));

            if (callback != null)
            {
                callback();
            }
        }
    }
}
