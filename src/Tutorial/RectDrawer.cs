/*
 * Tints the attached Image; RequireComponent guarantees the Image exists when SetColor fetches it.
 */
using UnityEngine.UI;
using UnityEngine;

namespace TCG.Tutorial
{
  [RequireComponent(typeof(RectTransform), typeof(Image))]
  public class RectDrawer : MonoBehaviour 
  {
    public void SetColor(Color color)
    {
      Image image = GetComponent<Image>();
      image.color = color;
    }
  }
}
