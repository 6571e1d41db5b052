/*
 * Carries a localized error text to the next scene's entry point. The text is set once at
 * construction and read through ErrorText.
 */
using IXBERO.Localization;

namespace TCG.SceneLoading
{
    /// <summary>
    /// Passes an error text to the loaded scene.
    /// </summary>
    public class ErrorTextSceneData : ISceneData
    {
        public ErrorTextSceneData(Localization.RawString errorText)
        {
            ErrorText = errorText;
        }

        public Localization.RawString ErrorText { get; private set; }
    }
}
