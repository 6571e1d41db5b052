/*
 * Holds the visuals of one navigation bar button for a view type: whether it can be clicked, its
 * active and inactive graphics, a number badge and two exclamation badges.
 */
using IXBERO.Localization;
using TCG.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
	public class TabBarButton : MonoBehaviour
	{
		[SerializeField] ViewController.ViewType type;
		[SerializeField] Button button;
		[SerializeField] GameObject activeGraphics;
		[SerializeField] GameObject inactiveGraphics;
		[SerializeField] GameObject badgeRoot;
		[SerializeField] TextMeshProUGUI badgeText;
		[SerializeField] GameObject exclamationBadgeRoot;
		[SerializeField] GameObject specialExclamationBadgeRoot;
		
		public ViewController.ViewType Type { get { return type; } }

		public void ToggleButton(bool isActive)
		{
			// Switches only the Button component's click handling; the graphics change separately
			// through SetButtonActive.
			button.enabled = isActive;
		}

		public void SetButtonActive(bool active)
		{
			activeGraphics.SetActive(active);
			inactiveGraphics.SetActive(!active);
		}

		public void SetBadge(bool visible, Localization.RawString text)
		{
			badgeRoot.SetActive(visible);
			// The text is set even when the badge is hidden.
			TextLocalizer.SetOriginalText(badgeText, text);
		}

		public void SetExclamationBadge(bool visible)
		{
			exclamationBadgeRoot.SetActive(visible);
		}

		public void SetSpecialExclamationBadge(bool visible)
		{
			// The special badge is optional and may be left unassigned.
			if (specialExclamationBadgeRoot != null)
			{
				specialExclamationBadgeRoot.SetActive(visible);
			}
		}
	}
}
