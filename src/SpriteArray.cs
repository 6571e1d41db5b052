/*
 * Asset that wraps a sprite array so it can be indexed, counted and enumerated directly. The
 * indexer and both enumerators go straight to sprites, so a bad index raises the usual array
 * out-of-range exception.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TCG
{
	[CreateAssetMenu(menuName = "ScriptableObjects/SpriteArray")]
	public class SpriteArray : ScriptableObject, IEnumerable<Sprite>
	{
		public Sprite[] sprites;
		public int Length
		{
			get
			{
				return sprites.Length;
			}
		}

		public Sprite this[int i]
		{
			get
			{
				return sprites[i];
			}
		}

		public IEnumerator<Sprite> GetEnumerator()
		{
			return ((IEnumerable<Sprite>)sprites).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<Sprite>)sprites).GetEnumerator();
		}
	}
}
