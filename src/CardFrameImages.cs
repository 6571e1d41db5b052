/*
 * Editor-created asset that holds the card frame art for each rarity, in a 2D sprite form and a 3D
 * texture form, plus separate 3D front and back textures for currency cards. Each getter uses a
 * switch to map a CardRarity to its field. Adding a rarity therefore means adding fields and a
 * case to each of the four rarity getters. Any rarity without a case gets null, and callers must
 * handle that.
 */
using UnityEngine;
using TCG.Properties;



namespace TCG {
	/// <summary>
	/// The attribute adds an entry to the editor's create menu so instances of this asset can be
	/// made there.
	/// </summary>
	[CreateAssetMenu(menuName = "ScriptableObjects/CardFrameImages")]
	public class CardFrameImages : ScriptableObject {
		[SerializeField]
		public Texture2D commonBackImage3D;
		[SerializeField]
		public Texture2D commonFrontFrame3D;
		[SerializeField]
		public Sprite commonFrontFrame2D;
		[SerializeField]
		public Sprite commonBackFrame2D;

		[SerializeField]
		public Texture2D rareBackImage3D;
		[SerializeField]
		public Texture2D rareFrontFrame3D;
		[SerializeField]
		public Sprite rareFrontFrame2D;
		[SerializeField]
		public Sprite rareBackFrame2D;

		[SerializeField]
		public Texture2D epicBackImage3D;
		[SerializeField]
		public Texture2D epicFrontFrame3D;
		[SerializeField]
		public Sprite epicFrontFrame2D;
		[SerializeField]
		public Sprite epicBackFrame2D;

		[SerializeField]
		public Texture2D legendaryBackImage3D;
		[SerializeField]
		public Texture2D legendaryFrontFrame3D;
		[SerializeField]
		public Sprite legendaryFrontFrame2D;
		[SerializeField]
		public Sprite legendaryBackFrame2D;

		[SerializeField]
		public Texture2D currencyBackImage3D;
		[SerializeField]
		public Texture2D currencyFrontImage3D;
		
		public Sprite GetFrameImage2D(CardProperties.CardRarity rarity) {
			switch(rarity) {
				case CardProperties.CardRarity.Common:
					return commonFrontFrame2D;

				case CardProperties.CardRarity.Rare:
					return rareFrontFrame2D;

				case CardProperties.CardRarity.Epic:
					return epicFrontFrame2D;

				case CardProperties.CardRarity.Legendary:
					return legendaryFrontFrame2D;

				// Any rarity value other than the four listed yields null, not a fallback frame.
				default:
					return null;
			}
		}

		/// <summary>
		/// Returns the Texture2D field typed as its base Texture, so callers that need Texture2D
		/// members must cast.
		/// </summary>
		public Texture GetFrameImage3D(CardProperties.CardRarity rarity) {
			switch(rarity) {
				case CardProperties.CardRarity.Common:
					return commonFrontFrame3D;

				case CardProperties.CardRarity.Rare:
					return rareFrontFrame3D;

				case CardProperties.CardRarity.Epic:
					return epicFrontFrame3D;

				case CardProperties.CardRarity.Legendary:
					return legendaryFrontFrame3D;

				default:
					return null;
			}
		}

		/// <summary>
		/// Currency art does not depend on rarity and has no 2D variant here.
		/// </summary>
		public Texture GetCurrencyFrameImage3D() {
			return currencyFrontImage3D;
		}

		/// <summary>
		/// Reads the BackFrame2D sprites, which pair with the BackImage3D textures returned by
		/// GetBackImage3D.
		/// </summary>
		public Sprite GetBackImage2D(CardProperties.CardRarity rarity) {
			switch(rarity) {
				case CardProperties.CardRarity.Common:
					return commonBackFrame2D;

				case CardProperties.CardRarity.Rare:
					return rareBackFrame2D;

				case CardProperties.CardRarity.Epic:
					return epicBackFrame2D;

				case CardProperties.CardRarity.Legendary:
					return legendaryBackFrame2D;

				default:
					return null;
			}
		}

		public Texture GetBackImage3D(CardProperties.CardRarity rarity) {
			switch(rarity) {
				case CardProperties.CardRarity.Common:
					return commonBackImage3D;

				case CardProperties.CardRarity.Rare:
					return rareBackImage3D;

				case CardProperties.CardRarity.Epic:
					return epicBackImage3D;

				case CardProperties.CardRarity.Legendary:
					return legendaryBackImage3D;

				default:
					return null;
			}
		}

		public Texture GetCurrencyBackImage3D() {
			return currencyBackImage3D;
		}
	}
}
