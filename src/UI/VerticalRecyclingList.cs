/*
 * Lays out the recycling list along the y axis: each row of RecyclingListBase is a horizontal band
 * whose height is the item height, and its items sit side by side across the content width. It
 * gives the base class its scroll position, item sizes, anchors, positions and content height,
 * choosing corners and signs from the two serialized direction enums. Most getters refresh a
 * private cache only while layoutDataChanged is set, during RecyclingListBase.RefreshLayout, and
 * otherwise return the stored value. Row height can also follow an AspectRatioFitter on the
 * prefab.
 */
namespace TCG.UI
{

    using UnityEngine;

    /// <summary>
    /// Vertical implementation of RecyclingListBase.
    /// </summary>
    public class VerticalRecyclingList : RecyclingListBase
    {
        /// <summary>
        /// Sets which end the first row sits at, which flips the scroll position, the sign of y
        /// offsets and the y anchor and pivot.
        /// </summary>
        [SerializeField]
        private Layout layout;
        /// <summary>
        /// Sets whether the items in a row run right from the left edge or left from the right
        /// edge, which sets the sign of x offsets and the x anchor and pivot.
        /// </summary>
        [SerializeField]
        private ParallelOrder parallelOrder;

        /// <summary>
        /// These caches are written only while layoutDataChanged is true; between refreshes the
        /// getters return them unchanged.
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
        /// Gets or sets the vertical position of the scroll list, between 0 and 1.
        /// </summary>
        protected override float scrollPosition
        {
            get
            {
                // ScrollRect's verticalNormalizedPosition is 1 at the top, so TopToBottom inverts
                // it; either way 0 here means the start of the list.
                if (this.layout == Layout.BottomToTop)
                {
                    return this.scrollRect.verticalNormalizedPosition;
                }
                else if (this.layout == Layout.TopToBottom)
                {
                    return 1 - this.scrollRect.verticalNormalizedPosition;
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
                // Writes apply the same inversion as reads.
                if (this.layout == Layout.BottomToTop)
                {
                    this.scrollRect.verticalNormalizedPosition = value;
                }
                else if (this.layout == Layout.TopToBottom)
                {
                    this.scrollRect.verticalNormalizedPosition = 1 - value;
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
            // base.Awake resolves scrollRect before the scroll flags are set.
            base.Awake();

            // Only vertical dragging is allowed, whatever the ScrollRect was set to in the editor.
            this.scrollRect.vertical = true;
            this.scrollRect.horizontal = false;
        }

        /// <summary>
        /// Calculates the breadth of the content parent in order to fit all items inside.
        /// </summary>
        /// <returns>The new size delta.</returns>
        protected override Vector2 calculateContentParentSizeDelta()
        {
            if (this.layoutDataChanged)
            {
                // The height becomes the full length of all rows. The current width in sizeDelta.x
                // is kept, so the breadth stays under outside control.
                this.cachedContentParentSizeDelta = new Vector2(this.contentParent.sizeDelta.x, this.getContentParentSize());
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
                float viewSize = this.viewPortTransform.rect.height;
                // Counts rows that are even partly visible: a 450 high viewport with rows of 100
                // and spacing 10 gives 4.09, rounded up to 5.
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
            // Row height is the prefab's height, or LayoutElement.preferredHeight when the prefab
            // has one. It is computed on every call rather than gated by layoutDataChanged.
            var layoutElement = this.itemPrefab.GetComponent<UnityEngine.UI.LayoutElement>();
            var rectTransform = this.itemPrefab.transform as RectTransform;
            if (layoutElement == null)
            {
                this.cachedRowSize = rectTransform.rect.height;
            }
            else
            {
                this.cachedRowSize = layoutElement.preferredHeight;
            }

            // An AspectRatioFitter set to WidthControlsHeight overrides that height with the width
            // divided by the ratio: an item 200 wide at ratio 2 gives rows of 100. The width comes
            // from getItemWidth, so outside a refresh it is the cached one.
            var aspectRatioFitter = this.itemPrefab.GetComponent<UnityEngine.UI.AspectRatioFitter>();
            if (aspectRatioFitter != null)
            {
                if (aspectRatioFitter.aspectMode == UnityEngine.UI.AspectRatioFitter.AspectMode.WidthControlsHeight)
                {
                    this.cachedRowSize = this.getItemWidth() / aspectRatioFitter.aspectRatio;
                }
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
                // Items are packed across the content width in this variant.
                this.cachedContainerWidth = this.contentParent.rect.width;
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
                // Cached from getItemWidthInternal, which accounts for ItemToContainer.
                this.cachedItemWidth = this.getItemWidthInternal();
            }

            return this.cachedItemWidth;
        }

        /// <summary>
        /// Returns the scrolling height in pixels.
        /// This is basically the content's height minus the viewport's height.
        /// </summary>
        /// <returns>The number of scrollable pixels.</returns>
        protected override float getScrollLength()
        {
            if (this.layoutDataChanged)
            {
                // Example: 2200 of content in a 500 high viewport leaves 1700 scrollable pixels.
                // Shorter content gives a negative length, which CalculateLayout clamps.
                this.cachedScrollLength = this.getContentParentSize() - this.viewPortTransform.rect.height;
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
                // Lengthwise runs along y here, so this is top plus bottom padding; breadthwise is
                // left plus right.
                this.cachedTotalLengthwisepadding = this.padding.top + this.padding.bottom;
            }

            return this.cachedTotalLengthwisepadding;
        }

        /// <summary>
        /// Gets the total padding along the main breadth direction. If your Vertical List
        /// has horizotally aligned items (via Parallel Order), then this is your left and right padding.
        /// </summary>
        /// <returns>The total padding along the main breadth.</returns>
        protected override float getTotalBreadthwisePadding()
        {
            if (this.layoutDataChanged)
            {
                this.cachedTotalBreadthwisepadding = this.padding.left + this.padding.right;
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

            // ReSharper disable once EnforceIfStatementBraces
            if (layout == Layout.BottomToTop)
            {
                // Offsets run from the anchor corner chosen in getItemAnchorPosition. BottomToTop
                // counts up from the bottom, so rows of 100 with spacing 10 and bottom padding 5
                // put row 3 at y = 335.
                newPos += Vector2.up * (this.getRowSize() + this.spacing) * rowIndex + Vector2.up * this.padding.bottom;
            }
            else if (this.layout == Layout.TopToBottom)
            {
                // TopToBottom counts down from the top, so y is negative.
                newPos += Vector2.down * (this.getRowSize() + this.spacing) * rowIndex + Vector2.down * this.padding.top;
            }

            // ReSharper disable once EnforceIfStatementBraces
            if (this.parallelOrder == ParallelOrder.LeftToRight)
            {
                // Across the row, x steps by item width plus actualBreadthwiseSpacing, so the
                // flexible spacing modes spread items. The width is computed fresh here rather
                // than taken from the cache, and RightToLeft uses negative x from the right edge.
                newPos += Vector2.right * (this.getItemWidthInternal() + this.actualBreadthwiseSpacing) * itemIndex + Vector2.right * this.padding.left;
            }
            else if (this.parallelOrder == ParallelOrder.RightToLeft)
            {
                newPos += Vector2.left * (this.getItemWidthInternal() + this.actualBreadthwiseSpacing) * itemIndex + Vector2.left * this.padding.right;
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
                this.cachedItemAnchorPosition = Vector2.zero;

                // The anchor is the content corner where the first item of the first row sits:
                // TopToBottom with LeftToRight gives (0, 1), and BottomToTop with RightToLeft
                // gives (1, 0).
                if (this.layout == Layout.TopToBottom)
                {
                    this.cachedItemAnchorPosition += Vector2.up;
                }

                if (this.parallelOrder == ParallelOrder.RightToLeft)
                {
                    this.cachedItemAnchorPosition += Vector2.right;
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
                // The pivot matches the anchor, so each offset puts the item's own corner on that
                // point and the item extends into the content.
                this.cachedItemPivot = Vector2.zero;

                if (this.layout == Layout.TopToBottom)
                {
                    this.cachedItemPivot += Vector2.up;
                }

                if (this.parallelOrder == ParallelOrder.RightToLeft)
                {
                    this.cachedItemPivot += Vector2.right;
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
                // With anchorMin equal to anchorMax this is the item's real size: breadthwise
                // width by row height.
                this.cachedItemSizeDelta = new Vector2(this.getItemWidthInternal(), this.getRowSize());
            }

            return this.cachedItemSizeDelta;
        }

        /// <summary>
        /// Gets the content parent's height that will contain the full list of items.
        /// </summary>
        /// <returns>The content parent height.</returns>
        private float getContentParentSize()
        {
            // Example: 20 rows of 100 with spacing 10 and top and bottom padding of 5 each give
            // 2000 + 190 + 10 = 2200.
            return (this.getRowSize() * this.rowCount) + this.getTotalSpacing() + this.getTotalLengthwisePadding();
        }

        /// <summary>
        /// Gets the item width based on the item's preffered value and the current item expand mode.
        /// </summary>
        /// <returns>The item's internal width.</returns>
        private float getItemWidthInternal()
        {
            if (this.expandMode == ExpandMode.ItemToContainer)
            {
                // ItemToContainer splits the content width into actualItemsPerRow equal parts
                // after spacing and padding. A width of 500, spacing 10, 3 items and padding 10 +
                // 10 give (500 - 20 - 20) / 3 = 153.33.
                return (this.contentParent.rect.width - (this.actualBreadthwiseSpacing * (this.actualItemsPerRow - 1)) - this.padding.left - this.padding.right) / this.actualItemsPerRow;
            }
            else
            {
                // Every other mode uses the prefab's own width, or LayoutElement.preferredWidth
                // when present.
                var layoutElement = this.itemPrefab.GetComponent<UnityEngine.UI.LayoutElement>();
                if (layoutElement == null)
                {
                    return (this.itemPrefab.transform as RectTransform).rect.width;
                }
                else
                {
                    return layoutElement.preferredWidth;
                }
            }
        }

        /// <summary>
        /// Describes the order of rows within the list.
        /// </summary>
        public enum Layout
        {
            TopToBottom,
            BottomToTop,
        }

        /// <summary>
        /// Describes the arrangement of items within a single row.
        /// </summary>
        public enum ParallelOrder
        {
            LeftToRight,
            RightToLeft,
        }
    }
}
