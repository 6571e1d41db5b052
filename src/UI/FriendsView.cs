/*
 * Drives the friends screen. It shows either a sign-in prompt or the add and invite buttons, and
 * it locks or unlocks the inherited tab bar to match the sign-in state. It refreshes the inherited
 * feed and friends list when shown or after a friend is added. The invite flow fetches a code,
 * renders it into an image and hands the text and image to ShareManager, with a busy spinner
 * covering both steps.
 */
using IXBERO.AlertSystem;
using IXBERO.Localization;
using TCG.Controller;
using TCG.GameSparks;
using UnityEngine;
using static IXBERO.Localization.Localization;

namespace TCG.UI
{
	public class FriendsView : FeedListView
	{
		[SerializeField]
		GameObject addInviteButtons;

		[SerializeField]
		GameObject pleaseLogInText;

		[SerializeField]
		InviteCodeRenderer renderPrefab;

		global::GameSparks.GameSparksAuthenticator _auth;

		global::GameSparks.GameSparksAuthenticator Authenticator
		{
			get
			{
				if (_auth == null)
				{
					GameSparksControllerForever gs = RootController.Instance.GameSparksControllerForever;
					_auth = gs.Authenticator;
				}

				return _auth;
			}
		}

		FriendsController _friends;

		FriendsController FriendsController
		{
			get
			{
				if (_friends == null)
				{
					GameSparksControllerForever gsg = RootController.Instance.GameSparksControllerForever;
					_friends = gsg.FriendsController;
				}

				return _friends;
			}
		}
		
		/// <summary>
		/// Refreshes on enable, then follows sign-in and sign-out while enabled.
		/// </summary>
		void OnEnable()
		{
			UpdateLoggedInState();
			
			Authenticator.LoggedInEvent += OnLoginChanged;
			Authenticator.LoggedOutEvent += OnLoginChanged;
		}

		void Start()
		{
			// Runs again here because the tab bar may not have run Awake during this OnEnable, and
			// UpdateLoggedInState skips the tabs until it has.
			UpdateLoggedInState();
		}

		void OnDisable()
		{
			Authenticator.LoggedInEvent -= OnLoginChanged;
			Authenticator.LoggedOutEvent -= OnLoginChanged;
		}

		public override void ShowContent(bool show)
		{
			base.ShowContent(show);

			if (show)
			{
				RefreshFeedAndList();
			}
		}

		public void OnAddButtonClicked()
		{
			AlertController.Instance.Show<ALDEFENAddFriendAlert>(alert =>
			{
				alert.AddOnHiddenEvent(hiddenAlert =>
				{
					// Only a successful add triggers a refresh, checked once the alert is hidden.
					if (alert.SuccessfullyAdded)
					{
						RefreshFeedAndList();
					}
				});
			});
		}

		public void OnInviteButtonClicked()
		{
			AlertController.Instance.Show<BusyWaitingAlert>();

			// The spinner stays up across both the code request and the image render; every exit
			// path hides it before showing an error or sharing.
			FriendsController.GetInviteCode(result =>
			{
				BusyWaitingAlert spinner = AlertController.Instance.GetAlert<BusyWaitingAlert>();

				if (!result.Success)
				{
					spinner.Hide();
					AlertController.Instance.Show<GenericAlert>(genericAlert =>
					{
						genericAlert.LookLikeOkAlert(Key("ALDEFEN_ERROR"));
					});
				}
				else
				{
					var shareText = Format(Key("sspmenu.friend_request.send_invite_code_share_text"),
						Literal(result.InviteCode), Literal("https://www.games.example/card-battle/"), SharedKeys.GetFullTitle()).Translate();

					var renderedCard = Instantiate(renderPrefab);
					renderedCard.SetInviteCode(result.InviteCode);
					renderedCard.RenderToFile(pathToImage =>
					{
						spinner.Hide();
						// A null path means the render failed.
						if (pathToImage == null)
						{
							AlertController.Instance.Show<GenericAlert>(genericAlert =>
							{
								genericAlert.LookLikeOkAlert(Key("ALDEFEN_ERROR"));
							});
						}
						else
						{
							ShareManager.ShareTextAndImage(shareText, pathToImage);
						}
					});
				}
			});
		}

		public void OnRequestButtonClicked()
		{
			AlertController.Instance.ShowAfterOthers<CardRequestAlert>(alert =>
			{
				alert.SetData(RootController.Instance.GameSparksControllerForever.FeedController.RequestableCards);
				// A sent request marks the feed as changed so it reloads.
				alert.OnRequestSent += feed.NotifyFeedChanged;
			});
		}

		void ShowAddInviteButtons(bool show)
		{
			addInviteButtons.SetActive(show);
		}

		void RefreshFeedAndList()
		{
			feed.NotifyFeedChanged();
			list.NotifyLeaderboardChanged();
		}

		public void OnLoginClicked()
		{
			AlertController.Instance.Show<ALDEFENLoginAlert>();
		}

		void UpdateLoggedInState()
		{
			bool isLoggedIn = Authenticator.IsLoggedIn;

			ShowPleaseLogInText(!isLoggedIn);
			ShowAddInviteButtons(isLoggedIn);

			// EnableTabs and DisableTabs need state the tab bar sets up in its Awake, so they are
			// called only after it has woken.
			if (toggleButtons.Awoken)
			{
				if (Authenticator.IsLoggedIn)
				{
					toggleButtons.EnableTabs();
				}
				else
				{
					toggleButtons.DisableTabs();
				}
			}
		}

		void ShowPleaseLogInText(bool show)
		{
			pleaseLogInText.SetActive(show);
		}

		void OnLoginChanged()
		{
			if (IsShown)
			{
				UpdateLoggedInState();
			}
		}
	}
}
