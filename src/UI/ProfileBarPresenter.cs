/*
 * The bar at the top of the screens showing the player's coins and diamonds. It follows the
 * player's currency changes, unless told to ignore them while a reward animation counts a number
 * up itself. SlideIn brings it on screen through its animator.
 */
using IXBERO.UI;
using TCG.Controller;
using UnityEngine;

namespace TCG.UI
{
	public class ProfileBarPresenter : UIBehaviourSingleton<ProfileBarPresenter>
	{
		private static readonly int SlideInTriggerHash = Animator.StringToHash("SlideIn");

		[SerializeField] private NumberChangeAnimator coins;
		[SerializeField] private NumberChangeAnimator diamonds;
		[SerializeField] private Animator animator;
		[SerializeField] private CanvasGroup canvasGroup;

		private bool _ignoreCoinUpdates;
		private bool _ignoreDiamondUpdates;

		public CanvasGroup CanvasGroup { get { return canvasGroup; } }

		public bool IgnoreCoinUpdates
		{
			set
			{
				_ignoreCoinUpdates = value;
				if (!value)
				{
					OnCurrenciesChanged();
				}
			}
		}

		public bool IgnoreDiamondUpdates
		{
			set
			{
				_ignoreDiamondUpdates = value;
				if (!value)
				{
					OnCurrenciesChanged();
				}
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			RootController.Instance.Player.CurrenciesChangedEvent += OnCurrenciesChanged;
			OnCurrenciesChanged();
		}

		protected override void OnDisable()
		{
			if (RootController.Instance != null)
			{
				RootController.Instance.Player.CurrenciesChangedEvent -= OnCurrenciesChanged;
			}
			base.OnDisable();
		}

		public void SlideIn()
		{
			animator.SetTrigger(SlideInTriggerHash);
		}

		/// <summary>
		/// A duration of 0 shows the end value at once.
		/// </summary>
		public void AnimateCoins(long from, long to, float duration)
		{
			coins.SetNumberChange(from, to, duration);
		}

		public void AnimateDiamonds(long from, long to, float duration)
		{
			diamonds.SetNumberChange(from, to, duration);
		}

		private void OnCurrenciesChanged()
		{
			var player = RootController.Instance.Player;
			if (!_ignoreCoinUpdates)
			{
				coins.SetNumberChange(player.Coins, player.Coins, 0f);
			}
			if (!_ignoreDiamondUpdates)
			{
				diamonds.SetNumberChange(player.Diamonds, player.Diamonds, 0f);
			}
		}
	}
}
