/*
 * Keeps trail widths and the trail camera's size in step with the canvas scale applied by the
 * CanvasScaler, recomputing only when that scale changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
	public class TrailScaler : MonoBehaviour
	{
		[SerializeField] CanvasScaler canvasScaler;
		[SerializeField] Camera trailCam;
		[SerializeField] TrailRenderer[] trailRenderers = new TrailRenderer[0];

		Vector2[] _baseWidths = new Vector2[0];

		RectTransform _transform;
		/// <summary>
		/// Starts at 0, so the first Update always applies the scale.
		/// </summary>
		float _currentScale = 0.0f;

		void Awake()
		{
			_transform = canvasScaler.GetComponent<RectTransform>();
		}

		void OnEnable()
		{
			int len = trailRenderers.Length;

			_baseWidths = new Vector2[len];
			for (int i = 0; i < len; i++)
			{
				TrailRenderer tr = trailRenderers[i];
				// Widths already scaled by an earlier enable are brought back to their base.
				_baseWidths[i] = new Vector2(tr.startWidth, tr.endWidth) / (_currentScale > 0f ? _currentScale : 1f);
			}
		}

		void Update()
		{
			float scale = _transform.localScale.x;
			if (scale != _currentScale)
			{
				_currentScale = scale;

				// The orthographic size is half the visible height: a canvas 1920 units tall at
				// scale 0.5 gives 1920 * 0.5 / 2 = 480.
				trailCam.orthographicSize = _transform.sizeDelta.y * _currentScale / 2.0f;

				for (int i = 0, len = trailRenderers.Length; i < len; i++)
				{
					TrailRenderer tr = trailRenderers[i];
					Vector2 width = _baseWidths[i];
					tr.startWidth = width.x * _currentScale;
					tr.endWidth = width.y * _currentScale;
				}
			}
		}
	}
}
