/*
 * Extends the shared FPS counter's GUI pass with a red warning box stating that a local properties
 * file is in use. The box is drawn only while _usesOverriddenProperties is true.
 */
using UnityEngine;

namespace TCG.UI
{
    public class TcgFpsCounter : IXBERO.Core.FPSCounter
    {
        static TcgFpsCounter _instance;
        private bool _usesOverriddenProperties;

        public static void Create(bool usesOverriddenProperties) {
        }

        protected override void OnGUI()
        {
    		base.OnGUI ();
            if (_usesOverriddenProperties)
            {
                GUI.contentColor = Color.red;
                // The group spans 250 by 30 pixels starting at (10, 50), and the box fills it.
                GUI.BeginGroup(Rect.MinMaxRect(10f, 50f, 260f, 80f));
                GUI.Box(Rect.MinMaxRect(0f, 0f, 250f, 30f), string.Empty);
                GUI.Label(Rect.MinMaxRect(10f, 0f, 240f, 20f), "using local properties file", _style);
                GUI.EndGroup();
            }
        }
    }
}
