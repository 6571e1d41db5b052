/*
 * Base of a shop section: one presenter per item, in the given order. Presenters are reused
 * between fills; surplus ones are hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TCG.UI.Shop
{
    /// <summary>
    /// Fills a section from an item array: presenters are created from the prefab only when the
    /// pool runs short, reused in array order, and any beyond the array are deactivated rather than
    /// destroyed.
    /// </summary>
    public abstract class ShopItemPresenterList<TItem, TPresenter> : MonoBehaviour
        where TItem : ShopItem
        where TPresenter : ShopItemPresenter<TItem>
    {
        [SerializeField] private TPresenter itemPrefab;
        [SerializeField] private Transform itemParent;

        private readonly List<TPresenter> _presenters = new List<TPresenter>();

        public IList<TPresenter> Presenters
        {
            get { return _presenters; }
        }

        public void SetData(TItem[] items, Action<ShopItem> onClick)
        {
            for (int i = 0; i < items.Length; i++)
            {
                if (i >= _presenters.Count)
                {
                    // With 3 pooled presenters and 5 items, items 3 and 4 each create a new
                    // presenter here.
                    var instance = Instantiate(itemPrefab.gameObject);
                    // Passing false keeps the prefab's local layout under the parent instead of
                    // its world position.
                    instance.transform.SetParent(itemParent, false);
                    _presenters.Add(instance.GetComponent<TPresenter>());
                }

                var presenter = _presenters[i];
                presenter.gameObject.SetActive(true);
                // A reused presenter keeps its old hierarchy slot, so this moves presenter i to
                // sibling i to match item order.
                presenter.transform.SetSiblingIndex(i);
                presenter.SetData(items[i], onClick);
            }

            // With 5 pooled presenters and 2 items, presenters 2 to 4 are hidden; an empty array
            // hides them all.
            for (int i = items.Length; i < _presenters.Count; i++)
            {
                _presenters[i].gameObject.SetActive(false);
            }
        }
    }
}
