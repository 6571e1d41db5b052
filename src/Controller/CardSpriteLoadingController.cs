/*
 * Loads and caches each card's head and full sprites from Resources, keyed by sprite identifier.
 * The constructor loads every card in CardProperties.AllCardNames, and LoadSprites can add more
 * later. The getters log an error and return null for unknown identifiers, and UnloadAllSprites
 * releases the cached sprites.
 */
using System;
using System.Collections.Generic;
using TCG.ExtensionMethods;
using UnityEngine;

namespace TCG.Controller
{
    public class CardSpriteLoadingController : IController
    {
        private Dictionary<string, CardSpriteSet> _cardSprites = new Dictionary<string, CardSpriteSet>();

        public CardSpriteLoadingController()
        {
	        List<string> names = new List<string>(Properties.CardProperties.AllCardNames);
            LoadSprites(names.ToArray());
        }

        public void Delete()
        {
        }

        public Sprite GetCardHeadSprite(string spriteIdentifier)
        {
	        if (!_cardSprites.ContainsKey(spriteIdentifier))
	        {
		        Debug.LogErrorFormat("No sprite was found for {0}.", spriteIdentifier);
		        return null;
	        }
	        CardSpriteSet set = _cardSprites[spriteIdentifier];
	        return set.HeadSprite;
        }

        public Sprite GetCardFullSprite(string spriteIdentifier)
        {
	        if (!_cardSprites.ContainsKey(spriteIdentifier))
	        {
		        Debug.LogErrorFormat("No sprite was found for {0}.", spriteIdentifier);
		        return null;
	        }
	        CardSpriteSet set = _cardSprites[spriteIdentifier];
	        return set.FullSprite;
        }

        /// <summary>
        /// Each card's sprites come from the Resources folder CardTextures/ followed by its
        /// SpriteIdentifier, and the set built from them replaces any entry under that identifier.
        /// </summary>
        public void LoadSprites(string[] names)
        {
	        foreach (string name in names)
	        {
		        if (_cardSprites.ContainsKey(name))	continue;
		        var properties = new Properties.CardProperties(name);
		        String path = "CardTextures/" + properties.SpriteIdentifier;
		        var sprites = Resources.LoadAll<Sprite>(path);
		        _cardSprites[properties.SpriteIdentifier] = new CardSpriteSet(sprites);
	        }
        }

        public void UnloadAllSprites()
        {
	        foreach (var name in _cardSprites.Keys)
	        {
		        CardSpriteSet set = _cardSprites[name];
		        Resources.UnloadAsset(set.HeadSprite);
		        Resources.UnloadAsset(set.FullSprite);
	        }
        }

        private class CardSpriteSet
        {
            /// <summary>
            /// A sheet must hold exactly two sprites, named Head and Full. Any other count is
            /// logged and leaves both properties null, so the getters then return null without
            /// logging; a missing name is logged and leaves only that sprite null.
            /// </summary>
            public CardSpriteSet(Sprite[] sprites) {
				if (sprites.Length != 2)
				{
					Debug.LogErrorFormat("CardSpriteSet sheets should contain 2 sprites, but found {0}", sprites.Length);
					return;
				}
				HeadSprite = sprites.Find(x => x.name == "Head");
				FullSprite = sprites.Find(x => x.name == "Full");
				if (HeadSprite == null)
				{
					Debug.LogErrorFormat("CardSpriteSet should have a HeadSprite defined with name: {0}", "Head");
				}
				if (FullSprite == null)
				{
					Debug.LogErrorFormat("CardSpriteSet should have a FullSprite defined with name: {0}", "Full");
				}
            }

            public Sprite FullSprite { get; private set; }
            public Sprite HeadSprite { get; private set; }
        }
    }
}
