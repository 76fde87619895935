// Stand-in for the engine: one place that puts the static state of the UI, rendering and platform parts back to how it starts (for EngineHost.Reset).
namespace UnityEngine
{
    internal static class StandInStatics
    {
        /// <summary>
        /// Forgets what the game and the host set in static state outside Core: URLs opened, the
        /// quit request, reachability, quality level, shader globals, render settings, layer
        /// names, the download cache, registered asset bundles and Java classes, the current EventSystem. The data
        /// folders set on Application stay.
        /// </summary>
        internal static void Reset()
        {
            Application.ResetStatics();
            Random.InitState(0);
            Screen.ResetStatics();
            QualitySettings.ResetStatics();
            Caching.ResetStatics();
            AndroidJavaObject.ResetStatics();
            AssetBundle.ResetStatics();
            Shader.ResetStatics();
            Graphics.ResetStatics();
            RenderSettings.ResetStatics();
            Gizmos.ResetStatics();
            LayerMask.ResetStatics();
            AudioListener.ResetStatics();
            UnityEngine.EventSystems.EventSystem.ResetStatics();
            UnityEngine.Assertions.Assert.ResetStatics();
        }
    }
}
