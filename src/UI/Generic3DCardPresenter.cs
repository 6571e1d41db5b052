/*
 * Puts textures on a 3D card model that has a front mesh and a back mesh. Frame and back images
 * come from a CardFrameImages asset, chosen by rarity or by its currency variants, and the picture
 * goes on the front mesh's second material. Either mesh may be left unassigned and is then
 * skipped. Only SetCard resets the tint to white.
 */
using TCG.Properties;
using UnityEngine;

namespace TCG.UI
{
    public class Generic3DCardPresenter : MonoBehaviour
    {
        [SerializeField, Header("Meshes")]
        private MeshRenderer frontImage;
        [SerializeField]
        private MeshRenderer backImage;

        [Header("Texture locations")]
        [SerializeField]
        private CardFrameImages cardFrames;

        public void SetCard(CardProperties card, Texture cardTexture)
        {
            CardProperties.CardRarity rarity = card.Rarity;

            if (frontImage != null)
            {
                // Material 0 holds the frame and material 1 the artwork, so the front mesh needs
                // at least two materials.
                frontImage.materials[0].mainTexture = cardFrames.GetFrameImage3D(rarity);
                // A null texture leaves the previous artwork in place.
                if (cardTexture != null)
                {
                    frontImage.materials[1].mainTexture = cardTexture;
                }
            }

            if (backImage != null)
            {
                backImage.materials[0].mainTexture = cardFrames.GetBackImage3D(rarity);
            }

            SetColor(Color.white);
        }

        public void SetCurrency(Texture currencyTexture)
        {

            if (frontImage != null)
            {
                frontImage.materials[0].mainTexture = cardFrames.GetCurrencyFrameImage3D();
                if (currencyTexture != null)
                {
                    frontImage.materials[1].mainTexture = currencyTexture;
                }
            }

            if (backImage != null && backImage.materials.Length >= 1)
            {
                backImage.materials[0].mainTexture = cardFrames.GetCurrencyBackImage3D();
            }
        }

        public void SetColor(Color color)
        {
            if (frontImage != null)
            {
                // Both frame and artwork get the same tint; the back mesh is never tinted.
                frontImage.materials[0].color = color;
                frontImage.materials[1].color = color;
            }
        }
    }
}
