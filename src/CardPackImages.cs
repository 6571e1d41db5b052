/*
 * Editor-created asset that holds the art of each kind of card pack: a small and a large sprite
 * and a texture for the 3D pack model. A kind without an entry gives null.
 */
using System;
using TCG.CardPacks;
using UnityEngine;

namespace TCG
{
	[CreateAssetMenu(menuName = "ScriptableObjects/CardPackImages")]
	public class CardPackImages : ScriptableObject
	{
		[Serializable]
		public class PackImages
		{
			public CardPackType packType;
			public Sprite smallSprite;
			public Sprite largeSprite;
			public Texture texture;
		}

		[SerializeField]
		private PackImages[] packs = new PackImages[0];

		public Sprite GetSmallSprite(CardPackType type)
		{
			var images = Find(type);
			return images != null ? images.smallSprite : null;
		}

		public Sprite GetLargeSprite(CardPackType type)
		{
			var images = Find(type);
			return images != null ? images.largeSprite : null;
		}

		public Texture GetTexture(CardPackType type)
		{
			var images = Find(type);
			return images != null ? images.texture : null;
		}

		private PackImages Find(CardPackType type)
		{
			return Array.Find(packs, images => images != null && images.packType == type);
		}
	}
}
