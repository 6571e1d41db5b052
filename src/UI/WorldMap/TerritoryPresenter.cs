/*
 * One battleground on the world map. Its polygon collider is the clickable area, and a click
 * (through the map's event trigger) focuses the map on it.
 */
using TCG.Controller;
using UnityEngine;

namespace TCG.UI.WorldMap
{
    public class TerritoryPresenter : MonoBehaviour
    {
        [SerializeField] private int index;
        [SerializeField] private PolygonCollider2D polygonCollider;
        [SerializeField] private MapViewDirector director;

        /// <summary>
        /// The territory's 0-based index, as CampaignController.Territories counts.
        /// </summary>
        public int Index
        {
            get { return index; }
        }

        public PolygonCollider2D PolygonCollider
        {
            get { return polygonCollider; }
        }

        /// <summary>
        /// Where the map camera looks when the territory is focused.
        /// </summary>
        public Vector3 FocusPoint
        {
            get { return transform.position; }
        }

        public void OnClicked()
        {
            director.OnTerritoryClicked(this);
        }
    }
}
