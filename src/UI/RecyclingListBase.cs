/*
 * Keeps a small pool of item GameObjects under a ScrollRect's content, grouped into rows, and
 * refills them as the view moves, so only the visible rows plus a few spare ones exist however
 * many entries there are. Fill sizes the pool for an entry count and stores a fill callback.
 * CalculateLayout runs at the end of Fill and on every ScrollRect value change; it rotates the
 * pooled rows, then places and refills those whose row index changed. Subclasses supply all
 * axis-specific geometry through the abstract getters. InitComponentReferences must resolve the
 * component references, normally from Awake, before anything else works.
 */
namespace TCG.UI
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Abstract class for implementing a ScrollRect containing a potentially infinite amount of items while keeping instantiated items minimalistic.
    /// 
    /// All instantiated GameObjects are stored in a LinkedList.
    /// Clipping is made possible by setting the GameObject.active states of offscreen rows and enabling it onscreen.
    /// While scrolling, items are swapped in the list, grabbing the first items and appending them as the last one.
    /// </summary>
    [RequireComponent(typeof(ScrollRect))]
    public abstract class RecyclingListBase : MonoBehaviour
    {
        /// <summary>
        /// Amount of additionally instantiated rows, which would be positioned offscreen.
        /// This is for not clipping elements, in case the clipping process of the LayoutElement is not instant.
        /// </summary>
        [SerializeField]
        protected int offScreenRows = 2;

        /// <summary>
        /// Spacing between two rows.
        /// </summary>
        [SerializeField]
        protected float spacing;

        /// <summary>
        /// Outer padding around the scroll rect content.
        /// </summary>
        [SerializeField]
        protected RectOffset padding;

        /// <summary>
        /// The amount of items that fit into one row.
        /// </summary>
        [SerializeField]
        protected int itemsPerRow = 1;

        /// <summary>
        /// The prefab (with a RectTransform) to instantiate into the scroll rect content.
        /// </summary>
        [SerializeField]
        protected GameObject itemPrefab;

        /// <summary>
        /// How to expand the items inside the list by themselves.
        /// </summary>
        [SerializeField]
        protected ExpandMode expandMode;

        /// <summary>
        /// The content parent object for instantiating items into.
        /// Basically this is the "ScrollRect.Content" object that'll be resized to contain all of the list's items.
        /// You'll also want to give it a LayoutElement or Layout Group component for making the ScrollRect happy.
        /// </summary>
        [SerializeField]
        protected RectTransform contentParent;

        /// <summary>
        /// The amount of rows needed to hold all entries.
        /// </summary>
        protected int rowCount;

        /// <summary>
        /// The amount of entries to instantiate.
        /// </summary>
        protected int entryCount;

        /// <summary>
        /// The off screen rows to use in practice.
        /// Normally this equals OffScreenRows, but if the list is smaller than the viewport, we might not have enough rows to require that much actualOffScreenRowCount.
        /// </summary>
        protected int actualOffScreenRowCount;

        /// <summary>
        /// The actual amount of items per row.
        /// In case of an expand mode of type FillContainer, this can be more than ItemsPerRow due to not having else space.
        /// </summary>
        protected int actualItemsPerRow;

        /// <summary>
        /// Spacing between items in the item breadth direction.
        /// ("Breadth" goes up-down in a LeftToRight HorizontalRecyclingList, and left-right in TopToBottom VerticalRecyclingList)
        /// </summary>
        protected float actualBreadthwiseSpacing;

        /// <summary>
        /// The ScrollRect's viewport transform.
        /// </summary>
        protected RectTransform viewPortTransform;

        /// <summary>
        /// The ScrollRect containing the list.
        /// </summary>
        protected ScrollRect scrollRect;

        /// <summary>
        /// Callback for performing user logic to fill an instantiated element.
        /// </summary>
        private FillCallback _fillCallback;

        /// <summary>
        /// Gets the amount of rows that can be visible inside the scroll rect at the same time.
        /// </summary>
        /// <returns>The amount of visible rows.</returns>
        protected abstract uint getViewSizeInRows();

        /// <summary>
        /// Gets the size of a single row in pixels.
        /// A row might consist of more than one item.
        /// </summary>
        /// <returns>The row's size in pixels.</returns>
        protected abstract float getRowSize();

        /// <summary>
        /// Gets the container width which is the size into which the items will be laid out.
        /// </summary>
        /// <returns>The container width.</returns>
        protected abstract float getContainerWidth();

        /// <summary>
        /// Returns the item width. If no special item layout adjustments are enabled, we'll just return the item width or preferred width.
        /// </summary>
        /// <returns>The item with to use in the list.</returns>
        protected abstract float getItemWidth();

        /// <summary>
        /// Returns the scrolling length in pixels.
        /// This is basically the content's size minus the viewport's size.
        /// </summary>
        /// <returns>The number of scrollable pixels.</returns>
        protected abstract float getScrollLength();

        /// <summary>
        /// Gets the total padding along the line of progression.
        /// </summary>
        /// <returns>The total padding along the line of progression.</returns>
        protected abstract float getTotalLengthwisePadding();

        /// <summary>
        /// Gets the total padding along the main breadth direction. If your Horizontal List
        /// has vertically aligned items (via Parallel Order), then this is your top and bottom padding.
        /// </summary>
        /// <returns>The total padding along the main breadth.</returns>
        protected abstract float getTotalBreadthwisePadding();

        /// <summary>
        /// Calculates the breadth of the content parent in order to fit all items inside.
        /// </summary>
        /// <returns>The new size delta.</returns>
        protected abstract Vector2 calculateContentParentSizeDelta();

        /// <summary>
        /// Calculates the item position based on the azis parallel to the progression of rows and the axis parallel to the arrangement of elements in a row.
        /// </summary>
        /// <param name="rowIndex">The row index.</param>
        /// <param name="itemIndex">The element index.</param>
        /// <returns>The position in the content parent of the item.</returns>
        protected abstract Vector2 calculateItemPosition(int rowIndex, int itemIndex);

        /// <summary>
        /// Calculates the item anchor position.
        /// More or less alwaus 0 or 1, depending on what layout you chose.
        /// </summary>
        /// <returns>A vector with the anchor X/Y position.</returns>
        protected abstract Vector2 getItemAnchorPosition();

        /// <summary>
        /// Calculates the item pivot.
        /// More or less alwaus 0 or 1, depending on what layout you chose.
        /// </summary>
        /// <returns>The item pivot.</returns>
        protected abstract Vector2 getItemPivot();

        /// <summary>
        /// Calculates the size delta of an item contained within the scroll list.
        /// The dimensions will become the item's RectTransform.sizeDelta field.
        /// </summary>
        /// <returns>A vector with the width/height sizeDelta of the item.</returns>
        protected abstract Vector2 getItemSizeDelta();

        /// <summary>
        /// Internal value buffer to flag structural updates to the ScrollList.
        /// Basically this is set to true after changed layout values are set and then back to false after the layouting is done.
        /// This is especially used in derived classes, which use this flag to cache needed computations otherwise offloaded onto the CPU.
        /// </summary>
        protected bool layoutDataChanged = true;

        /// <summary>
        /// All instantiated rows, containing all items.
        /// </summary>
        private LinkedList<Row> _rows = new LinkedList<Row>();

        /// <summary>
        /// Gets or sets the current spacing property.
        /// </summary>
        /// <value>The list's current spacing.</value>
        public float Spacing
        {
            get
            {
                return this.spacing;
            }

            set
            {
                this.spacing = value;
                // Every layout setter stores its value and then runs RefreshLayout, which rebuilds
                // with the current entry count and callback. On a list that was never filled the
                // count is 0, so no rows are created.
                this.RefreshLayout();
            }
        }

        /// <summary>
        /// Gets or sets the current scroll position, between 0 and 1.
        /// </summary>
        /// <value>The current scroll rect position.</value>
        public float ScrollPosition
        {
            get
            {
                // Reads 0, after logging, while the ScrollRect, viewport or content reference is
                // missing. Otherwise the subclass maps the ScrollRect position so that 0 is the
                // start of the list.
                return this.checkComponents() == false
                    ? 0
                    : this.scrollPosition;
            }

            set
            {
                // Writes are dropped, after logging, when the references are missing.
                if (this.checkComponents() == false)
                {
                    return;
                }

                this.scrollPosition = value;
            }
        }

        /// <summary>
        /// Gets the amount of rows needed to hold all entries.
        /// </summary>
        /// <value>The amount of rows.</value>
        public int RowCount
        {
            get
            {
                // This is the number of rows needed for all entries, not the number of pooled
                // rows, which RowInstanceCount reports.
                return this.rowCount;
            }
        }

        /// <summary>
        /// Gets the currently active amount of entries to display in the list content.
        /// </summary>
        /// <value>The amount of entries.</value>
        public int ItemCount
        {
            get
            {
                // The count last passed to Fill; Clear resets it to 0.
                return this.entryCount;
            }
        }

        /// <summary>
        /// Gets or sets the value indicating the amount of items per row currently set to layout the list.
        /// </summary>
        /// <value>The amount of items per row.</value>
        public int ItemsPerRow
        {
            get
            {
                // This is the requested count; the count actually used may differ under the
                // FillContainer modes, as computed in updateValuesByExpandMode.
                return this.itemsPerRow;
            }

            set
            {
                this.itemsPerRow = value;
                this.RefreshLayout();
            }
        }

        public int OffscreenRows
        {
            get
            {
                // The number of spare pooled rows beyond the visible ones; setting it rebuilds the
                // pool through RefreshLayout.
                return offScreenRows;
            }
            set
            {
                offScreenRows = value;
                RefreshLayout();
            }
        }

        /// <summary>
        /// Gets the amount of all actually existing instantiated row containers.
        /// </summary>
        /// <value>The amount of instantiated rows.</value>
        public int RowInstanceCount
        {
            get
            {
                // Never more than RowCount, because Fill caps the pool at the row count.
                return this._rows.Count;
            }
        }

        /// <summary>
        /// Gets or sets the padding to use in the list layouting.
        /// </summary>
        /// <value>The padding.</value>
        public RectOffset Padding
        {
            get
            {
                return this.padding;
            }

            set
            {
                // RectOffset is a class, so the object is kept by reference. Later changes to that
                // same object apply only at the next refresh.
                this.padding = value;
                this.RefreshLayout();
            }
        }

        /// <summary>
        /// Gets or sets the prefab instantiated for filling the scroll list.
        /// </summary>
        /// <value>The item prefab.</value>
        public GameObject ItemPrefab
        {
            get
            {
                return this.itemPrefab;
            }

            set
            {
                // Rows already pooled keep their instances of the previous prefab; only rows
                // created by the following Fill instantiate the new one.
                this.itemPrefab = value;
                this.RefreshLayout();
            }
        }

        /// <summary>
        /// Gets or sets the item expand mode.
        /// </summary>
        /// <value>The item expand mode.</value>
        public ExpandMode ItemExpandMode
        {
            get
            {
                return this.expandMode;
            }

            set
            {
                this.expandMode = value;
                this.RefreshLayout();
            }
        }

        /// <summary>
        /// Gets or sets the position of the scroll list, between 0 and 1.
        /// </summary>
        protected virtual float scrollPosition { get; set; }

        /// <summary>
        /// Unity 'Awake' callback.
        /// </summary>
        protected virtual void Awake()
        {
            // The scroll listener is added only when every reference resolved. Otherwise the list
            // stays inert and later Fill calls log and return.
            if (this.InitComponentReferences())
            {
                this.scrollRect.onValueChanged.AddListener(this.onScrollValueChanged);
            }
        }

        /// <summary>
        /// Unity 'OnDestroy' callback.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (this.scrollRect != null)
            {
                // The listener is removed before Clear destroys the pooled items.
                this.scrollRect.onValueChanged.RemoveListener(this.onScrollValueChanged);
            }

            this.Clear();
        }

        /// <summary>
        /// Fills the list with the specified amount of items.
        /// This will instantiate new rows or delete old ones, updating the entry callback.
        /// </summary>
        /// <param name="count">The amount of items to fill in.</param>
        /// <param name="entryInitializeCallback">An optional callback for filling an item.</param>
        public void Fill(int count, FillCallback entryInitializeCallback)
        {
            // Checks only the object's own active flag, not its parents'.
            if (!this.gameObject.activeSelf)
            {
                Debug.LogError("I can't be filled while I'm inactive.");
                return;
            }

            if (!this.checkComponents())
            {
                Debug.LogError("Did you try to fill the list before Awake was called? This is not supported. Try calling InitComponentReferences() before you call Fill().");
                return;
            }

            if (this.itemPrefab == null)
            {
                Debug.LogError("itemPrefab is NULL. I have nothing to instantiate.", this);
                return;
            }

            // Runs first because actualItemsPerRow and actualBreadthwiseSpacing feed the row count
            // below and, through the subclasses, item sizes and positions.
            this.updateValuesByExpandMode();

            if (this._rows.Count > 0 && this._rows.First.Value.Items.Length != this.actualItemsPerRow)
            {
                this.Clear();
            }

            this.entryCount = count;
            // Example: 10 entries at 3 per row give ceil(3.33) = 4 rows, the last holding one
            // entry.
            this.rowCount = Mathf.CeilToInt((float)count / (float)this.actualItemsPerRow);
            // Starts from the configured value and may be cut to 0 below.
            this.actualOffScreenRowCount = this.offScreenRows;
            this._fillCallback = entryInitializeCallback;

            // The pool holds the visible rows, the spare rows and one more, since a view spanning
            // N row lengths overlaps N + 1 rows when scrolled by part of a row. It is capped at
            // rowCount: 50 rows with 5 visible and 2 spare give 8 pooled rows, while 6 rows give
            // 6.
            int newInstanceCount = (int)Mathf.Max(0, Mathf.Min(this.rowCount, this.getViewSizeInRows() + this.offScreenRows + 1));
            if (newInstanceCount >= this.rowCount)
            {
                // When every row has its own instance there is nothing to recycle. Setting 0 stops
                // CalculateLayout from starting the pooled rows before the current row.
                this.actualOffScreenRowCount = 0;
            }

            // Add new instances.
            if (this._rows.Count < newInstanceCount)
            {
                // Grows the pool from its current size, keeping existing rows and their items.
                for (int i = this._rows.Count; i < newInstanceCount; ++i)
                {
                    var newLineInstance = new Row();
                    newLineInstance.Items = new Item[this.actualItemsPerRow];
                    // int.MinValue never equals a real row index, so CalculateLayout always places
                    // and fills a new row.
                    newLineInstance.Index = int.MinValue;

                    this._rows.AddLast(newLineInstance);

                    for (int j = 0; j < this.actualItemsPerRow; ++j)
                    {
                        var obj = Instantiate(this.itemPrefab);
                        // worldPositionStays false keeps the prefab's local values under the
                        // content. The object starts inactive until CalculateLayout gives it an
                        // entry.
                        obj.transform.SetParent(this.contentParent, false);
                        obj.SetActive(false);
                        var rectTransform = obj.transform as RectTransform;

                        if (rectTransform == null)
                        {
                            Debug.LogError("The item added has no RectTransform.", obj);
                            Destroy(obj);
                            continue;
                        }

                        // Anchor min and max are the same point, so sizeDelta is the item's real
                        // size and anchoredPosition is an offset from that corner.
                        this.setItemLayout(rectTransform);

                        newLineInstance.Items[j] = new Item() { GameObject = obj };
                    }
                }
            }

            // Remove old isntances.
            else if (this._rows.Count > newInstanceCount)
            {
                // Shrinks the pool by destroying rows from the head. The order does not matter,
                // because every row is re-indexed below.
                int numLastRows = this._rows.Count - newInstanceCount;
                for (int i = 0; i < numLastRows; ++i)
                {
                    foreach (var item in this._rows.First.Value.Items)
                    {
                        Destroy(item.GameObject);
                    }

                    this._rows.RemoveFirst();
                }
            }

            foreach (var row in this._rows)
            {
                // Resetting every index forces CalculateLayout to re-place and refill all pooled
                // items, so a new count or callback also reaches rows that did not move.
                row.Index = int.MinValue;

                foreach (var pooled in row.Items)
                {
                    this.setItemLayout(pooled.GameObject.transform as RectTransform);
                }
            }

            this.CalculateLayout();
        }

        private void setItemLayout(RectTransform rectTransform)
        {
            rectTransform.anchorMin = this.getItemAnchorPosition();
            rectTransform.anchorMax = this.getItemAnchorPosition();
            rectTransform.pivot = this.getItemPivot();
            rectTransform.sizeDelta = this.getItemSizeDelta();
        }

        /// <summary>
        /// Destroys all current instances of items, along with the instances themselves.
        /// </summary>
        public void Clear()
        {
            foreach (var line in this._rows)
            {
                foreach (var item in line.Items)
                {
                    Destroy(item.GameObject);
                }
            }

            this._rows.Clear();
            // Clear leaves layoutDataChanged and the subclass caches as they are; the next Fill
            // rebuilds the pool from nothing.
            this.entryCount = 0;
            this.rowCount = 0;
            this._fillCallback = null;
        }

        /// <summary>
        /// Refreshes the list's layout without modifying the amount of items.
        /// This will tell all rows, spawned in order to fill the list with items, to reevaluate their items.
        /// </summary>
        public void RefreshLayout()
        {
            // The flag tells subclass getters to recompute their cached sizes during this Fill,
            // and clearing it afterwards lets scroll-driven CalculateLayout calls reuse the
            // caches. It starts true and only this method clears it, so until the first
            // RefreshLayout the getters recompute on every call.
            this.layoutDataChanged = true;
            this.Fill(this.entryCount, this._fillCallback);
            this.layoutDataChanged = false;
        }

        /// <summary>
        /// Sets and applies the specified layout data.
        /// </summary>
        /// <param name="offScreenRows">The rows that are placed off screen. This prevents items from being invisible while scrolling.</param>
        /// <param name="itemsPerRow">The itmas to place in a single row.</param>
        /// <param name="spacing">The spacing between rows.</param>
        /// <param name="padding">The padding to use in the list.</param>
        /// <param name="itemPrefab">The prefab to instantiate for each item within the list.</param>
        /// <param name="itemExpandMode">The item expand mode to use for resizing items.</param>
        public void SetLayoutData(int offScreenRows, int itemsPerRow, float spacing, RectOffset padding, GameObject itemPrefab, ExpandMode itemExpandMode)
        {
            // The fields are written directly rather than through the properties, so the layout is
            // rebuilt once instead of once per value.
            this.offScreenRows = offScreenRows;
            this.itemsPerRow = itemsPerRow;
            this.spacing = spacing;
            this.padding = padding;
            this.itemPrefab = itemPrefab;
            this.expandMode = itemExpandMode;

            this.RefreshLayout();
        }

        /// <summary>
        /// Updates the layout of the currently instantiated rows in the list.
        /// Usually this is called on scroll rect update.
        /// 
        /// The algorithm in use:
        /// - Get the current starting row, seen by the scroll position.
        /// - Calculate how the rows need to be exchanged, compared to the latest change to the scrolling position.
        /// - Flip the row linked list accordingly.
        /// - Set the position of all rows in the linked list and update the item index and current GameObject.activeState.
        /// 
        /// Because we store the row in a linked list, we can instantiate actualItemsPerRow.
        /// This prevents out-of-bounds or missing entries, as the offscreen rows can allow the user to skip rows.
        /// </summary>
        public void CalculateLayout()
        {
            // Does nothing, after logging, when the component references are missing.
            if (this.checkComponents() == false)
            {
                return;
            }

            // Set content parent height and calculate scroll position difference.
            this.contentParent.sizeDelta = this.calculateContentParentSizeDelta();

            // Get needed numbers for recycling list items, depending on child class.
            float elementSpacing = this.getRowSize() + this.spacing;
            // This is the number of row steps the content can scroll through: rows of 100 with
            // spacing 10 give a step of 110, and 1100 scrollable pixels make 10 lines. A zero step
            // yields 0 instead of dividing by zero, and a negative scroll length clamps to 0.
            float numScrollableLines = Mathf.Max(0, elementSpacing == 0 ? 0 : (this.getScrollLength() / elementSpacing));
            // Finds the row at the start of the view. Scroll position 0.5 over 10 lines with no
            // padding gives row 5, and any lengthwise padding, divided by the step, is subtracted
            // first.
            int currentRow = Mathf.FloorToInt(this.scrollPosition * numScrollableLines - this.getTotalLengthwisePadding() / elementSpacing);

            // Get the first node in the row LinkedList.
            var node = this._rows.First;
            // Index of the first pooled row, half the spare rows before the current row and never
            // below 0; with currentRow 5 and 2 spare rows it is 4.
            int numRowsToShow = Mathf.Max(0, currentRow - (this.actualOffScreenRowCount / 2));
            int scrolledRows = 0;

            if (node != null)
            {
                // The gap between the head row's index and the wanted first index gives how many
                // rows to rotate and in which direction. Right after Fill every index is
                // int.MinValue and this difference is extreme, so the loops are bounded only by
                // the pool size, and the relayout below rewrites every row regardless.
                scrolledRows = node.Value.Index - numRowsToShow;
            }

            // Scroll down:
            // Grab items ONLY from the list HEAD and move them to the END of the list,
            // giving it a new updated Item.Index.
            if (scrolledRows > 0)
            {
                // Positive means the view moved toward the start, so rows are taken from the tail
                // and put at the head, where the loop below gives them the lower indices.
                for (int i = 0; i < scrolledRows && i < this._rows.Count; i++)
                {
                    var lastNode = this._rows.Last;
                    this._rows.RemoveLast();
                    this._rows.AddFirst(lastNode);
                }
            }

            // Scroll up:
            // Do the same with items from the list END.
            // These need to be moved to the HEAD tough.
            else if (scrolledRows < 0)
            {
                // Negative means the view moved toward the end, so rows move from the head to the
                // tail, at most once per pooled row.
                scrolledRows *= -1;
                for (int i = 0; i < scrolledRows && i < this._rows.Count; i++)
                {
                    var firstNode = this._rows.First;
                    this._rows.RemoveFirst();
                    this._rows.AddLast(firstNode);
                }
            }

            // Layout the newly set items, based on their new index.
            // Get the new first node.
            node = this._rows.First;
            // Walks the pool from the head, giving consecutive row indices from numRowsToShow. A
            // row is changed only when its index differs and the new index lies between 0 and
            // rowCount - 1; rows past the last data row keep whatever state they had.
            while (node != null)
            {
                // Skip non-flagged nodes.
                if (node.Value.Index != numRowsToShow && numRowsToShow < this.rowCount && numRowsToShow >= 0)
                {
                    for (int j = 0; j < node.Value.Items.Length; ++j)
                    {
                        var item = node.Value.Items[j].GameObject;
                        var rectTransform = item.transform as RectTransform;
                        if (rectTransform == null)
                        {
                            Debug.LogError("The instantiated item has no RectTransform.", item);
                            continue;
                        }

                        bool inUsedRange = false;
                        // Entry index of this slot: with 3 items per row, slot 1 of row 2 is entry
                        // 7.
                        int key = j + numRowsToShow * this.actualItemsPerRow;
                        // Slots past entryCount in the last row are hidden instead of filled; 7
                        // entries at 3 per row leave only slot 0 of row 2, entry 6, shown.
                        if (key >= 0 && key < this.entryCount)
                        {
                            inUsedRange = true;
                            rectTransform.anchoredPosition = this.calculateItemPosition(numRowsToShow, j);
                            if (this._fillCallback != null)
                            {
                                // The callback receives the entry index and the reused GameObject
                                // each time its row is re-placed, so it must overwrite everything
                                // a previous entry set.
                                this._fillCallback(key, item);
                            }
                        }

                        // Only show instances that hold an entry.
                        item.SetActive(inUsedRange);
                    }

                    // Recording the index lets the next pass skip this row unless the view moves
                    // it.
                    node.Value.Index = numRowsToShow;
                }

                ++numRowsToShow;
                node = node.Next;
            }
        }

        /// <summary>
        /// Creates prerequisites for the recycling list to work.
        /// These are mostly the scroll rect and the viewport.
        /// 
        /// The Awake() method of this class tries to automatically call this.
        /// If you need to do it yourself, make sure to call it on component start (or Awake()), because Fill() will throw errors several errors at you, the dear user.
        /// </summary>
        /// <returns><c>true</c> if everything'll work, otherwise <c>false</c>.</returns>
        public bool InitComponentReferences()
        {
            // A missing padding is replaced by a new default RectOffset so the padding getters
            // always have an object to read.
            if (this.padding == null)
            {
                this.padding = new RectOffset();
            }

            if (this.scrollRect == null)
            {
                // References are resolved once and kept. A value already set, in the inspector or
                // by an earlier call, is not replaced.
                this.scrollRect = this.GetComponent<ScrollRect>();
                if (this.scrollRect == null)
                {
                    Debug.LogError("I don't have a ScrollRect component.", this);
                    return false;
                }
            }

            if (this.viewPortTransform == null)
            {
                this.viewPortTransform = this.scrollRect.viewport;
                if (this.viewPortTransform == null)
                {
                    Debug.LogError("My ScrollRect doesn't have a viewport component.", this);
                    return false;
                }
            }

            if (this.contentParent == null)
            {
                // A serialized contentParent takes precedence over ScrollRect.content.
                this.contentParent = this.scrollRect.content;
                if (this.contentParent == null)
                {
                    Debug.LogError("My ScrollRect doesn't have a content component.", this);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Toggles all currently active items.
        /// This allows you to temporary toggle the list to0 not show anything.
        /// </summary>
        /// <param name="active">A boolean indicating whether to enable or disable all items.</param>
        public void ToggleAllItems(bool active)
        {
            // AllItems includes hidden slots, so passing true also shows slots without an entry.
            // Items stay as set here until their row is next re-placed.
            foreach (var item in this.AllItems)
            {
                item.SetActive(active);
            }
        }

        /// <summary>
        /// Returns all currently active items GameObjects, as an IEnumerate list.
        /// </summary>
        public IEnumerable<GameObject> AllItems
        {
            // Yields every pooled item in row order, active or not. Changing the pool during the
            // iteration makes the LinkedList enumerator throw.
            get
            {
                foreach (var row in this._rows)
                {
                    foreach (var item in row.Items)
                    {
                        yield return item.GameObject;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the toal spacing between all Rows.
        /// </summary>
        /// <returns>The total spacing in pixels.</returns>
        protected virtual float getTotalSpacing()
        {
            // Gaps fall only between rows: 4 rows with spacing 10 give 30, and no rows give 0.
            return this.rowCount <= 0
                ? 0
                : (this.rowCount - 1) * this.spacing;
        }

        /// <summary>
        /// Checks if this component has valid references for scroll rect and viewport transform.
        /// </summary>
        /// <returns><c>true</c>, if components are valid, <c>false</c> otherwise.</returns>
        private bool checkComponents()
        {
            // Logs on every failed check, so each read of ScrollPosition on an uninitialized list
            // logs again.
            if (this.scrollRect == null)
            {
                Debug.LogError("I don't have a ScrollRect component.", this);
                return false;
            }

            if (this.viewPortTransform == null)
            {
                Debug.LogError("The ScrollRect doesn't have a viewport.", this);
                return false;
            }

            if (this.contentParent == null)
            {
                Debug.LogError("The ScrollRect doesn't have a content object.", this);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Callback method for the current list ScrollRect's onValueChanged.
        /// </summary>
        /// <param name="position">The new ScrollRect position.</param>
        private void onScrollValueChanged(Vector2 position)
        {
            // The reported position is ignored; CalculateLayout rereads scrollPosition itself.
            this.CalculateLayout();
        }

        /// <summary>
        /// Updates the needed internal values for Fill() depending on the expand mode.
        /// </summary>
        private void updateValuesByExpandMode()
        {
            // These defaults are used by None, ItemToContainer and FlexibleSpacing with one item
            // per row: the configured count and spacing.
            this.actualBreadthwiseSpacing = this.spacing;
            this.actualItemsPerRow = this.itemsPerRow;

            // The amount of items is not strictly limited by the settings of ItemsPerRow, but to the container width.
            if (this.expandMode == ExpandMode.FillContainerFlexibleSpacing)
            {
                // Breadth left for items once padding is removed.
                float containerWidth = this.getContainerWidth() - this.getTotalBreadthwisePadding();
                float itemWithSpacing = this.getItemWidth() + this.spacing;
                float numPotentialItems = containerWidth / itemWithSpacing;
                // Example: breadth 480, item 100 and spacing 10 give 480 / 110 = 4.36, so 4 items.
                // A breadth below one item plus spacing floors to 0.
                this.actualItemsPerRow = Mathf.FloorToInt(numPotentialItems);

                // With one item or none there is no gap to widen, so the configured spacing stays.
                if (this.actualItemsPerRow > 1)
                {
                    // Determine how much space the items take up, including their spacings.
                    float spaceForItemsWithSpacing = this.actualItemsPerRow * itemWithSpacing - this.spacing;

                    // Divide free space with number of gaps.
                    float freeSpace = containerWidth - spaceForItemsWithSpacing;
                    // The leftover breadth is shared among the gaps: 4 items take 4 * 110 - 10 =
                    // 430, leaving 50 for 3 gaps, or 16.67 each.
                    float calculatedSpacing = freeSpace / (this.actualItemsPerRow - 1);

                    // In the example the gap becomes 26.67, and 4 * 100 + 3 * 26.67 fills the 480
                    // exactly.
                    this.actualBreadthwiseSpacing = this.spacing + calculatedSpacing;
                }
            }

            // The amount of items is not strictly limited by the settings of ItemsPerRow, but to the container width.
            else if (this.expandMode == ExpandMode.FillContainer)
            {
                // Adding one spacing allows for n items needing only n - 1 gaps. A breadth of 430
                // with items of 100 and spacing 10 gives 440 / 110 = 4 items, where 430 / 110
                // alone would give 3.
                float containerWidth = this.getContainerWidth() - this.getTotalBreadthwisePadding() + this.spacing;
                // The cast truncates toward zero, and the breadthwise spacing stays as configured.
                this.actualItemsPerRow = (int)(containerWidth / (this.getItemWidth() + this.spacing));
            }

            // The item will spread over the container and the spacing will be flexible, too.
            else if (this.expandMode == ExpandMode.FlexibleSpacing && this.itemsPerRow > 1)
            {
                // Calculate the size, including the spacings needed to make everything fitting.
                float containerWidth = this.getContainerWidth() - this.getTotalBreadthwisePadding();
                float itemWithSpacing = this.getItemWidth() + this.spacing;
                // Example: breadth 480 and 3 items of 100 with spacing 10 take 320, leaving 160
                // over 2 gaps, so the gap becomes 10 + 80 = 90.
                float spaceForItemsWithSpacing = itemWithSpacing * this.itemsPerRow - this.spacing;

                // Divide free space with number of gaps.
                float freeSpace = containerWidth - spaceForItemsWithSpacing;
                // If the requested items don't fit, the free space is negative and the gap shrinks
                // below the configured spacing.
                float calculatedSpacing = freeSpace / (this.itemsPerRow - 1);

                this.actualBreadthwiseSpacing = this.spacing + calculatedSpacing;
            }
        }

        /// <summary>
        /// A row of recycled items, containing multiple children.
        /// </summary>
        private class Row
        {
            /// <summary>
            /// Gets or sets the row index.
            /// This consolidates the actual row in which this Row is shown (in terms of rows).
            /// To get the element's actual index, access the items in Items[Index]
            /// </summary>
            public int Index;

            /// <summary>
            /// Gets or sets the child instances of elements.
            /// </summary>
            public Item[] Items;
        }

        /// <summary>
        /// An single item within the recycling list.
        /// </summary>
        private class Item
        {
            /// <summary>
            /// Gets or sets the referenced GameObject.
            /// </summary>
            public GameObject GameObject;
        }

        /// <summary>
        /// How recycling list items are stretched.
        /// </summary>
        public enum ExpandMode
        {
            /// <summary>
            /// Rows will use the perfromed or user-defined size.
            /// </summary>
            None,

            /// <summary>
            /// A single item will be stretched to use all space the container provides.
            /// Including the spacing and padding.
            /// This mode might cause the items to be bigger than ItemsPerRow.
            /// </summary>
            ItemToContainer,

            /// <summary>
            /// Ignoring the spacing, this only takes the items per row and max size into account.
            /// If there's free space left, the items count will be exceeded.
            /// </summary>
            FillContainer,

            /// <summary>
            /// This will remove fixed spacing and will try to align items with even spacing inbetween.
            /// Above expand mode ExpandMode.FillContainer in combination with this one, FillContainerFlexibleSpacing.
            /// </summary>
            FillContainerFlexibleSpacing,

            /// <summary>
            /// This will try to list items in a way, that the items primary ItemsPerrow is always used, no matter which size the container has.
            /// The items will be stretched so there's no free space required.
            /// </summary>
            FlexibleSpacing,
        }

        /// <summary>
        /// A delegate for performing neccessary logic on list items to fill the recycling list.
        /// </summary>
        /// <param name="itemIndex">The zero-based item index.</param>
        /// <param name="item">The item GameObject instance.</param>
        public delegate void FillCallback(int itemIndex, GameObject item);
    }
}
