/*
 * Lays out the recycling list along the x axis: each row of RecyclingListBase is a column whose
 * length is the item width, and the items of a row stack vertically across the content height. It
 * gives the base class its scroll position, item geometry, anchors and content size, choosing
 * signs and corners from the two serialized direction enums. Most getters refresh a private cache
 * only while layoutDataChanged is set, which RecyclingListBase.RefreshLayout does around Fill.
 * Otherwise they return the stored value, so geometry that changes outside a refresh is not picked
 * up.
 */
namespace TCG.UI
{

    using UnityEngine;

    /// <summary>
    /// Horizontal implementation of RecyclingListBase.
    /// </summary>
    public class HorizontalRecyclingList : RecyclingListBase
    {
        /// <summary>
        /// Sets which end the first column sits at, which flips the scroll position, the sign of x
        /// offsets and the x anchor and pivot.
        /// </summary>
        [SerializeField]
        private Layout layout;
        /// <summary>
        /// Sets whether the items in a column run down from the top or up from the bottom, which
        /// sets the sign of y offsets and the y anchor and pivot.
        /// </summary>
        [SerializeField]
        private ParallelOrder parallelOrder;

        /// <summary>
        /// The cached values below are written only while layoutDataChanged is true; between
        /// refreshes the getters return them unchanged.
        /// </summary>
        private uint cachedViewSizeInRows;
        private float cachedRowSize;
        private float cachedContainerWidth;
        private float cachedItemWidth;
        private float cachedScrollLength;
        private float cachedTotalLengthwisepadding;
        private float cachedTotalBreadthwisepadding;
        private Vector2 cachedItemAnchorPosition = Vector2.zero;
        private Vector2 cachedItemPivot = Vector2.zero;
        private Vector2 cachedItemSizeDelta = Vector2.zero;
        private Vector2 cachedContentParentSizeDelta = Vector2.zero;

        /// <summary>
        /// Gets or sets the horizontal position of the scroll list, between 0 and 1.
        /// </summary>
        protected override float scrollPosition
        {
            get
            {
                // ScrollRect's horizontalNormalizedPosition is 0 at the left edge, so RightToLeft
                // inverts it; either way 0 here means the start of the list.
                if (this.layout == Layout.LeftToRight)
                {
                    return this.scrollRect.horizontalNormalizedPosition;
                }
                else if (this.layout == Layout.RightToLeft)
                {
                    return 1 - this.scrollRect.horizontalNormalizedPosition;
                }
                else
                {
                    // An unknown layout logs and reports 0, which the base class treats as the
                    // first rows.
                    Debug.LogErrorFormat("Encountered unknown layout '{0}'.", this.layout);
                    return 0;
                }
            }

            set
            {
                // The setter applies the same inversion as the getter.
                if (this.layout == Layout.LeftToRight)
                {
                    this.scrollRect.horizontalNormalizedPosition = value;
                }
                else if (this.layout == Layout.RightToLeft)
                {
                    this.scrollRect.horizontalNormalizedPosition = 1 - value;
                }
                else
                {
                    Debug.LogErrorFormat("Encountered unknown layout '{0}'.", this.layout);
                    return;
                }
            }
        }

        /// <summary>
        /// Unity 'Awake' callback.
        /// Initializes ScrollRect component settings.
        /// </summary>
        protected override void Awake()
        {
            // base.Awake resolves scrollRect, which the next two lines need.
            base.Awake();

            // Only horizontal dragging is allowed, whatever the ScrollRect was set to in the
            // editor.
            this.scrollRect.vertical = false;
            this.scrollRect.horizontal = true;
        }

        /// <summary>
        /// Calculates the breadth of the content parent in order to fit all items inside.
        /// </summary>
        /// <returns>The new size delta.</returns>
        protected override Vector2 calculateContentParentSizeDelta()
        {
            if (this.layoutDataChanged)
            {
                // The width becomes the full length of all columns. The current height in
                // sizeDelta.y is kept, so the breadth stays under outside control.
                this.cachedContentParentSizeDelta = new Vector2(this.getContentParentSize(), this.contentParent.sizeDelta.y);
            }

            return this.cachedContentParentSizeDelta;
        }

        /// <summary>
        /// Gets the amount of rows that can be visible inside the scroll rect at the same time.
        /// </summary>
        /// <returns>The amount of visible rows.</returns>
        protected override uint getViewSizeInRows()
        {
            if (this.layoutDataChanged)
            {
                float viewSize = this.viewPortTransform.rect.width;
                // Counts columns that are even partly visible: a 450 wide viewport with 100 wide
                // columns and spacing 10 gives 450 / 110 = 4.09, rounded up to 5.
                this.cachedViewSizeInRows = (uint)Mathf.CeilToInt(viewSize / (this.getRowSize() + this.spacing));
            }

            return this.cachedViewSizeInRows;
        }

        /// <summary>
        /// Gets the size of a single row in pixels.
        /// A row might consist of more than one item.
        /// </summary>
        /// <returns>The row's size in pixels.</returns>
        protected override float getRowSize()
        {
            // A column's length is the prefab's width, or LayoutElement.preferredWidth when the
            // prefab has one. It is computed on every call rather than gated by layoutDataChanged.
            var layoutElement = this.itemPrefab.GetComponent<UnityEngine.UI.LayoutElement>();
            if (layoutElement == null)
            {
                this.cachedRowSize = (this.itemPrefab.transform as RectTransform).rect.width;
            }
            else
            {
                this.cachedRowSize = layoutElement.preferredWidth;
            }


            return this.cachedRowSize;
        }

        /// <summary>
        /// Gets the container width which is the size into which the items will be laid out.
        /// </summary>
        /// <returns>The container width.</returns>
        protected override float getContainerWidth()
        {
            if (this.layoutDataChanged)
            {
                // Items are packed into the content's height, because they stack vertically in
                // this variant.
                this.cachedContainerWidth = this.contentParent.rect.height;
            }

            return this.cachedContainerWidth;
        }

        /// <summary>
        /// Returns the item width. If no special item layout adjustments are enabled, we'll just return the item width or preferred width.
        /// </summary>
        /// <returns>The item with to use in the list.</returns>
        protected override float getItemWidth()
        {
            if (this.layoutDataChanged)
            {
                // In the base class, item width means the size across a row, which here is the
                // item height from getItemHeight.
                this.cachedItemWidth = this.getItemHeight();
            }

            return this.cachedItemWidth;
        }

        /// <summary>
        /// Returns the scrolling width in pixels.
        /// This is basically the content's width minus the viewport's width.
        /// </summary>
        /// <returns>The number of scrollable pixels.</returns>
        protected override float getScrollLength()
        {
            if (this.layoutDataChanged)
            {
                // Example: 2200 of content in a 500 wide viewport leaves 1700 scrollable pixels.
                // Content narrower than the viewport gives a negative length, which
                // CalculateLayout clamps to no scrollable lines.
                this.cachedScrollLength = this.getContentParentSize() - this.viewPortTransform.rect.width;
            }

            return this.cachedScrollLength;
        }

        /// <summary>
        /// Gets the total padding along the line of progression.
        /// </summary>
        /// <returns>The total padding along the line of progression.</returns>
        protected override float getTotalLengthwisePadding()
        {
            if (this.layoutDataChanged)
            {
                // Lengthwise runs along x here, so this is left plus right padding.
                this.cachedTotalLengthwisepadding = this.padding.left + this.padding.right;
            }

            return this.cachedTotalLengthwisepadding;
        }

        /// <summary>
        /// Gets the total padding along the main breadth direction. If your Horizontal List
        /// has vertically aligned items (via Parallel Order), then this is your top and bottom padding.
        /// </summary>
        /// <returns>The total padding along the main breadth.</returns>
        protected override float getTotalBreadthwisePadding()
        {
            if (this.layoutDataChanged)
            {
                // Breadthwise runs along y here, so this is top plus bottom padding.
                this.cachedTotalBreadthwisepadding = this.padding.top + this.padding.bottom;
            }

            return this.cachedTotalBreadthwisepadding;
        }

        /// <summary>
        /// Calculates the item position based on the azis parallel to the progression of rows and the axis parallel to the arrangement of elements in a row.
        /// </summary>
        /// <param name="rowIndex">The row index.</param>
        /// <param name="itemIndex">The element index.</param>
        /// <returns>The position in the content parent of the item.</returns>
        protected override Vector2 calculateItemPosition(int rowIndex, int itemIndex)
        {
            Vector2 newPos = Vector2.zero;
            if (this.layout == Layout.LeftToRight)
            {
                // Offsets are measured from the anchor corner chosen in getItemAnchorPosition.
                // With a column length of 100, spacing 10 and left padding 5, column 3 starts at x
                // = 110 * 3 + 5 = 335.
                newPos += Vector2.right * (this.getRowSize() + this.spacing) * rowIndex + Vector2.right * this.padding.left;
            }
            else if (this.layout == Layout.RightToLeft)
            {
                // RightToLeft measures from the right edge, so x is negative and the first column
                // starts one right padding away from that edge.
                newPos += Vector2.left * (this.getRowSize() + this.spacing) * rowIndex + Vector2.left * this.padding.right;
            }

            if (this.parallelOrder == ParallelOrder.TopToBottom)
            {
                // TopToBottom measures down from the top edge, so y is negative. It steps by
                // actualBreadthwiseSpacing, so the flexible spacing modes spread items across the
                // breadth.
                newPos += Vector2.down * (this.getItemHeight() + this.actualBreadthwiseSpacing) * itemIndex + Vector2.down * this.padding.top;
            }
            else if (this.parallelOrder == ParallelOrder.BottomToTop)
            {
                newPos += Vector2.up * (this.getItemHeight() + this.actualBreadthwiseSpacing) * itemIndex + Vector2.up * this.padding.bottom;
            }

            return newPos;
        }

        /// <summary>
        /// Calculates the item anchor position.
        /// More or less alwaus 0 or 1, depending on what layout you chose.
        /// </summary>
        /// <returns>A vector with the anchor X/Y position.</returns>
        protected override Vector2 getItemAnchorPosition()
        {
            if (this.layoutDataChanged)
            {
                // The anchor is the content corner where the first item of the first column sits:
                // LeftToRight with TopToBottom gives (0, 1), and RightToLeft with BottomToTop
                // gives (1, 0).
                this.cachedItemAnchorPosition = Vector2.zero;
                if (this.layout == Layout.RightToLeft)
                {
                    this.cachedItemAnchorPosition += Vector2.right;
                }

                if (this.parallelOrder == ParallelOrder.TopToBottom)
                {
                    this.cachedItemAnchorPosition += Vector2.up;
                }
            }

            return this.cachedItemAnchorPosition;
        }

        /// <summary>
        /// Calculates the item pivot.
        /// More or less alwaus 0 or 1, depending on what layout you chose.
        /// </summary>
        /// <returns>The item pivot.</returns>
        protected override Vector2 getItemPivot()
        {
            if (this.layoutDataChanged)
            {
                // The pivot matches the anchor, so each position offset puts the item's own corner
                // on that point and the item extends into the content.
                this.cachedItemPivot = Vector2.zero;
                if (this.layout == Layout.RightToLeft)
                {
                    this.cachedItemPivot += Vector2.right;
                }

                if (this.parallelOrder == ParallelOrder.TopToBottom)
                {
                    this.cachedItemPivot += Vector2.up;
                }
            }

            return this.cachedItemPivot;
        }

        /// <summary>
        /// Calculates the size delta of an item contained within the scroll list.
        /// The dimensions will become the item's RectTransform.sizeDelta field.
        /// </summary>
        /// <returns>A vector with the width/height sizeDelta of the item.</returns>
        protected override Vector2 getItemSizeDelta()
        {
            if (this.layoutDataChanged)
            {
                // Because anchorMin equals anchorMax for every item, sizeDelta is the item's real
                // size: column length by breadthwise item size.
                this.cachedItemSizeDelta = new Vector2(this.getRowSize(), this.getItemHeight());
            }

            return this.cachedItemSizeDelta;
        }

        /// <summary>
        /// Gets the content parent's width that will contain the full list of items.
        /// </summary>
        /// <returns>The content parent width.</returns>
        private float getContentParentSize()
        {
            // Example: 20 columns of 100 with spacing 10 and left and right padding of 5 each give
            // 2000 + 190 + 10 = 2200.
            return (this.getRowSize() * this.rowCount) + this.getTotalSpacing() + this.getTotalLengthwisePadding();
        }

        /// <summary>
        /// Gets the height of a single list item.
        /// </summary>
        /// <returns>The list item's height.</returns>
        private float getItemHeight()
        {
            if (this.expandMode == ExpandMode.ItemToContainer)
            {
                // ItemToContainer splits the content height into actualItemsPerRow equal parts
                // after spacing and padding. A height of 500, spacing 10, 3 items and padding 10 +
                // 10 give (500 - 20 - 20) / 3 = 153.33.
                return (this.contentParent.rect.height - (this.actualBreadthwiseSpacing * (this.actualItemsPerRow - 1)) - this.padding.top - this.padding.bottom) / this.actualItemsPerRow;
            }
            else
            {
                // Every other mode uses the prefab's own height, or LayoutElement.preferredHeight
                // when present.
                var layoutElement = this.itemPrefab.GetComponent<UnityEngine.UI.LayoutElement>();
                if (layoutElement == null)
                {
                    return (this.itemPrefab.transform as RectTransform).rect.height;
                }
                else
                {
                    return layoutElement.preferredHeight;
                }
            }
        }

        /// <summary>
        /// Describes the order of rows.
        /// </summary>
        public enum Layout
        {
            LeftToRight,
            RightToLeft,
        }

        /// <summary>
        /// Describes the arrangement of items in a single row.
        /// </summary>
        public enum ParallelOrder
        {
            TopToBottom,
            BottomToTop,
        }
    }
}
