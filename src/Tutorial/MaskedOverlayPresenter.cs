/*
 * Places and sizes this RectTransform to a given local rect, and sets whether every overlay image
 * is a raycast target, so clicks on the overlays are either caught or let through.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TCG.Tutorial
{
  [RequireComponent(typeof(RectTransform))]
  public class MaskedOverlayPresenter : MonoBehaviour
  {
    [SerializeField]
    private Image[] overlays;

    private RectTransform _rectTransform;

    private void Awake()
    {
      _rectTransform = (RectTransform)transform;
    }

    public void MaskRect(Rect localRect, bool clickOverlayEnabled)
    {
      // The rect's position is assigned to localPosition directly, so the pivot is placed at that
      // point.
      _rectTransform.localPosition = localRect.position;
      _rectTransform.sizeDelta = localRect.size;

      for (int i = 0; i < overlays.Length; i++)
      {
        overlays[i].raycastTarget = clickOverlayEnabled;
      }
    }
  }
}
