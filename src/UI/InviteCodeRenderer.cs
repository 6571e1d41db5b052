/*
 * Puts the invite code into the card text as an untranslated literal and renders the card to a
 * fixed PNG file, passing the path onward.
 */
using System;
using IXBERO.Localization;
using TMPro;
using UnityEngine;
using static IXBERO.Localization.Localization;

namespace TCG.UI
{
	public class InviteCodeRenderer : GameObjectToFileRenderer
	{
		[SerializeField] private TextMeshProUGUI inviteCodeText;
		
		public void SetInviteCode(string inviteCode)
		{
			TextLocalizer.SetOriginalText(inviteCodeText, Literal(inviteCode));
		}

		public void RenderToFile(Action<string> doWithImage)
		{
			RenderToFile("invitecode-share-image.png", doWithImage);
		}
	}
}
