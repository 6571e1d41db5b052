/*
 * Announces that endurance mode has been unlocked. Its button takes the player straight to the
 * endurance scene; closing it leaves the player on the campaign screen.
 */
using IXBERO.AlertSystem;
using TCG.SceneLoading;

namespace TCG.UI
{
    public class EnduranceUnlockedAlert : Alert
    {
        public void OnPlayClicked()
        {
            Hide();
            RegularLoader.LoadScene("EnduranceMode");
        }

        public void OnCloseClicked()
        {
            Hide();
        }
    }
}
