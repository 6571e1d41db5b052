/*
 * Groups card objects under a titled section that shows itself only while it has cards. AddCard
 * reparents a card and reveals the section, and SetActive keeps an empty section hidden.
 */
using UnityEngine;
using TMPro;

using IXBERO.Localization;
public class CardCollectionSection : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI title;
	[SerializeField]
	private GameObject cardsParent;
	public void SetTitle(Localization.RawString localization)
	{
		TextLocalizer.SetOriginalText(this.title, localization);
	}
	
	public void AddCard(GameObject card)
	{
		// The false argument keeps the card's local layout values instead of preserving its world
		// position.
		card.transform.SetParent(cardsParent.transform, false);
		// The first card added makes a hidden section visible.
		if(!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}
	}
	/// <summary>
	/// Shows or hides the section, changing the active state only when it differs.
	/// </summary>
	/// <param name="visible">whether to show or hide</param>
	public void SetVisible(bool visible)
	{
		if(gameObject.activeSelf != visible)
		{
			gameObject.SetActive(visible);
		}
	}

	/// <summary>
	/// Activates the section only when requested and it contains at least one card.
	/// </summary>
	/// <param name="active">whether the section should be active</param>
	public void SetActive(bool active)
	{
		// A request to show an empty section still deactivates it.
		gameObject.SetActive(active && cardsParent.transform.childCount > 0);
	}
}
