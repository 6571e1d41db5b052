/*
 * Base of one item in a shop list: it keeps the item and the list's click callback, shows the
 * item through Show, and hands the item to the callback when clicked.
 */
using System;
using TCG.Utilities;
using UnityEngine;

namespace TCG.UI.Shop
{
    public abstract class ShopItemPresenter<TItem> : MonoBehaviour where TItem : ShopItem
    {
        private Action<ShopItem> _onClick;

        public TItem Item { get; private set; }

        public void SetData(TItem item, Action<ShopItem> onClick)
        {
            Item = item;
            _onClick = onClick;
            Show(item);
        }

        public virtual void OnClicked()
        {
            Purchase();
        }

        protected void Purchase()
        {
            _onClick.Fire(Item);
        }

        protected abstract void Show(TItem item);
    }
}
