/*
 * Entry point of the client. On Start it sets the frame rate and creates the RootController from
 * the bundled properties text, using any pending cloud storage override. It then activates the
 * initializers object and chooses the first scene. The choice is a priority chain: an install lock
 * comes before a required update, which comes before the battle tutorial. The main scene loads
 * behind the splash loader only when none of these apply.
 */
using UnityEngine;
using TCG.Controller;
using SimpleJSON;
using TCG.Webservice;
using TCG.GameSparks;
using TCG.SceneLoading;

#pragma warning disable 0618
namespace TCG {
	public class First : MonoBehaviour {
		const string _tutorialScene = "Tutorial";

		[SerializeField]
		private TextAsset propertiesAsset;
#pragma warning disable 0649, 0414 // warning CS0414: The private field `TCG.First._localPropertiesOverride' is assigned but its value is never used
		private string _localPropertiesOverride;
#pragma warning restore 0649, 0414
		[SerializeField]
		private GameObject initializers;

		/// <summary>
		/// UseLocalPropertiesOverride always returns false, so this always yields the text of the
		/// serialized properties asset.
		/// </summary>
		private string Properties
		{
			get
			{
				if (UseLocalPropertiesOverride)
				{
					return LocalPropertiesOverride;
				}
				return propertiesAsset.text;
			}
		}

		private bool UseLocalPropertiesOverride
		{
			get
			{
				#pragma warning disable CS0162 // disabled as there are two different compile platforms which do have different outcomes here.
                return false;
				#pragma warning restore CS0162
			}
		}

		private string LocalPropertiesOverride
		{
			get
			{
				if (UseLocalPropertiesOverride)
				{
					return _localPropertiesOverride;
				}
				return null;
			}
		}

		[SerializeField]
		private int targetFrameRate = 60;

		protected virtual void Start() {
			FullInitialize();
		}

		private void FullInitialize()
		{
			Application.targetFrameRate = targetFrameRate;
			if (TCGGameSparksCloudSaveController.HasCloudStorageOverride)
			{
				RootController.Create(Properties, TCGGameSparksCloudSaveController.ConsumeCloudStorageOverride());
			}
			else
			{
				RootController.Create(Properties);
			}
			AwakeInitializers();
			Initialize();
		}

		private void AwakeInitializers() {
			initializers.SetActive (true);
		}

		private void Initialize() {
            UI.TcgFpsCounter.Create(UseLocalPropertiesOverride);
            // The shop is initialized before it is handed to the discount controller.
            RootController.Instance.ShopController.Init ();
            RootController.Instance.CardPackDiscountController.Init (RootController.Instance.ShopController);
            Tutorial.TutorialController tutorialController = RootController.Instance.TutorialController;

            // Both locked cases load the same LockedGameView scene and differ only in the
            // LockReason carried in the scene data.
            if (RootController.Instance.GameLockController.IsInstallLocked())
            {
                CalrofenSplashLoader.LoadScene ("LockedGameView", LockedGameSceneData.BetaEnded ());
            }
            else if (RootController.Instance.VersionUpdateController.UpdateRequired)
            {
                CalrofenSplashLoader.LoadScene ("LockedGameView", LockedGameSceneData.UpdateRequired ());
            }
            else if (tutorialController.ShouldStartBattleTutorial())
            {
                // The tutorial bypasses the splash loader and its update prompt, going straight to
                // BattleView with no scene data.
                WelcomeTutorialLoader.LoadScene ("BattleView", null);
            }
            else
            {
                CalrofenSplashLoader.LoadScene ("Main", null);
            }
		}
	}
}
#pragma warning restore 0618
