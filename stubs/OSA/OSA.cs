// Stand-in for Optimized ScrollView Adapter (OSA, Com.TheFallenGames.OSA.Core): a plain list view. Every item
// gets a views holder (no virtualization, no recycling); items are stacked top to bottom in Content.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Com.TheFallenGames.OSA.Core
{
    /// <summary>What a data helper sees of an adapter: it reports changes of the item list.</summary>
    public interface IOSA
    {
        internal void OnItemsInserted(int index, int count);

        internal void OnItemsRemoved(int index, int count);

        internal void OnItemsReset(int count);
    }

    /// <summary>
    /// The adapter. Initialises once (from Start, or the first call that needs it): Viewport defaults to this
    /// object's RectTransform, Content to the viewport's first child (made if there is none).
    /// </summary>
    public abstract class OSA<TParams, TItemViewsHolder> : MonoBehaviour, IOSA
        where TParams : BaseParams
        where TItemViewsHolder : BaseItemViewsHolder
    {
        [SerializeField]
        protected TParams _Params;

        /// <summary>The views holders, ordered by item index. With no virtualization every item is visible.</summary>
        protected List<TItemViewsHolder> _VisibleItems = new List<TItemViewsHolder>();

        private bool _initialized;

        public TParams Parameters => _Params;

        public int VisibleItemsCount => _VisibleItems.Count;

        protected virtual void Start() => EnsureInitialized();

        /// <summary>Makes the views holder for a new item; the adapter then calls UpdateViewsHolder on it.</summary>
        protected abstract TItemViewsHolder CreateViewsHolder(int itemIndex);

        /// <summary>Fills a views holder from the item at its ItemIndex.</summary>
        protected abstract void UpdateViewsHolder(TItemViewsHolder newOrRecycled);

        /// <summary>Called before a views holder is removed; newItemIndex is -1 as holders are never reused.</summary>
        protected virtual void OnBeforeRecycleOrDisableViewsHolder(TItemViewsHolder inRecycleBinOrVisible, int newItemIndex)
        {
        }

        /// <summary>Removes every views holder and makes one for each of itemsCount items.</summary>
        public void ResetItems(int itemsCount, bool contentPanEndEdgeStationary = false, bool keepVelocity = false)
        {
            EnsureInitialized();
            RemoveHolders(0, _VisibleItems.Count);
            InsertHolders(0, itemsCount);
            LayOut();
        }

        /// <summary>The views holder of the item, or null when there is no such item.</summary>
        public TItemViewsHolder GetItemViewsHolderIfVisible(int withItemIndex)
        {
            foreach (TItemViewsHolder holder in _VisibleItems)
            {
                if (holder.ItemIndex == withItemIndex) return holder;
            }
            return null;
        }

        /// <summary>
        /// Moves Content at once (no animation) so the item's point at normalizedPositionOfItemPivotToUse
        /// (0 top, 1 bottom) sits normalizedOffsetFromViewportStart of the viewport's height below its top
        /// edge, clamped to the scrollable range. Content's anchoredPosition.y is the scrolled distance.
        /// </summary>
        public void ScrollTo(int itemIndex, float normalizedOffsetFromViewportStart = 0f, float normalizedPositionOfItemPivotToUse = 0f)
        {
            EnsureInitialized();
            float itemStart = 0f;
            float itemSize = 0f;
            foreach (TItemViewsHolder holder in _VisibleItems)
            {
                float size = ItemSize(holder);
                if (holder.ItemIndex == itemIndex)
                {
                    itemSize = size;
                    break;
                }
                itemStart += size;
            }
            float viewportSize = _Params.Viewport.rect.height;
            float maxScroll = Mathf.Max(0f, _Params.Content.rect.height - viewportSize);
            float target = itemStart + itemSize * normalizedPositionOfItemPivotToUse - viewportSize * normalizedOffsetFromViewportStart;
            Vector2 position = _Params.Content.anchoredPosition;
            _Params.Content.anchoredPosition = new Vector2(position.x, Mathf.Clamp(target, 0f, maxScroll));
        }

        void IOSA.OnItemsInserted(int index, int count)
        {
            EnsureInitialized();
            InsertHolders(index, count);
            LayOut();
        }

        void IOSA.OnItemsRemoved(int index, int count)
        {
            EnsureInitialized();
            RemoveHolders(index, count);
            LayOut();
        }

        void IOSA.OnItemsReset(int count) => ResetItems(count);

        private void EnsureInitialized()
        {
            if (_initialized) return;
            _initialized = true;
            if (_Params == null) _Params = Activator.CreateInstance<TParams>();
            if (_Params.Viewport == null) _Params.Viewport = (RectTransform)transform;
            if (_Params.Content == null)
            {
                if (_Params.Viewport.childCount > 0)
                {
                    _Params.Content = (RectTransform)_Params.Viewport.GetChild(0);
                }
                else
                {
                    var content = new GameObject("Content");
                    content.transform.SetParent(_Params.Viewport, false);
                    _Params.Content = (RectTransform)content.transform;
                }
            }
        }

        /// <summary>Makes holders for items index..index+count-1; later items move up by count and are updated.</summary>
        private void InsertHolders(int index, int count)
        {
            if (count <= 0) return;
            var shifted = new List<TItemViewsHolder>();
            foreach (TItemViewsHolder holder in _VisibleItems)
            {
                if (holder.ItemIndex < index) continue;
                holder.ItemIndex += count;
                shifted.Add(holder);
            }
            for (int i = 0; i < count; i++)
            {
                int itemIndex = index + i;
                TItemViewsHolder holder = CreateViewsHolder(itemIndex);
                holder.ItemIndex = itemIndex;
                _VisibleItems.Insert(PositionFor(itemIndex), holder);
                UpdateViewsHolder(holder);
            }
            foreach (TItemViewsHolder holder in shifted) UpdateViewsHolder(holder);
        }

        /// <summary>Destroys the holders of items index..index+count-1; later items move down by count and are updated.</summary>
        private void RemoveHolders(int index, int count)
        {
            if (count <= 0) return;
            foreach (TItemViewsHolder holder in _VisibleItems.ToArray())
            {
                if (holder.ItemIndex < index || holder.ItemIndex >= index + count) continue;
                OnBeforeRecycleOrDisableViewsHolder(holder, -1);
                _VisibleItems.Remove(holder);
                if (holder.root != null)
                {
                    holder.root.gameObject.SetActive(false);
                    Object.Destroy(holder.root.gameObject);
                }
            }
            var shifted = new List<TItemViewsHolder>();
            foreach (TItemViewsHolder holder in _VisibleItems)
            {
                if (holder.ItemIndex < index + count) continue;
                holder.ItemIndex -= count;
                shifted.Add(holder);
            }
            foreach (TItemViewsHolder holder in shifted) UpdateViewsHolder(holder);
        }

        private int PositionFor(int itemIndex)
        {
            int position = 0;
            while (position < _VisibleItems.Count && _VisibleItems[position].ItemIndex < itemIndex) position++;
            return position;
        }

        /// <summary>Stacks the item roots from Content's top edge downwards and sizes Content to hold them.</summary>
        private void LayOut()
        {
            RectTransform content = _Params.Content;
            float total = 0f;
            foreach (TItemViewsHolder holder in _VisibleItems) total += ItemSize(holder);
            content.sizeDelta = new Vector2(content.sizeDelta.x, total);
            float top = content.rect.yMax;
            float offset = 0f;
            foreach (TItemViewsHolder holder in _VisibleItems)
            {
                if (holder.root == null) continue;
                float size = ItemSize(holder);
                float y = top - offset - size * (1f - holder.root.pivot.y);
                holder.root.anchoredPosition = new Vector2(holder.root.anchoredPosition.x, y);
                offset += size;
            }
        }

        private static float ItemSize(TItemViewsHolder holder) => holder.root == null ? 0f : holder.root.rect.height;
    }

    [Serializable]
    public class BaseParams
    {
        public RectTransform Content;

        public RectTransform Viewport;

        public bool ScrollEnabled { get; set; } = true;

        public bool DragEnabled { get; set; } = true;
    }

    [Serializable]
    public class BaseParamsWithPrefab : BaseParams
    {
        public RectTransform ItemPrefab;
    }

    /// <summary>Holds the views of one item: a copy of the item prefab.</summary>
    public abstract class AbstractViewsHolder
    {
        public RectTransform root;

        public int ItemIndex { get; set; }

        /// <summary>Instantiates rootPrefab under parent (local values kept) and makes it the root.</summary>
        public void Init(RectTransform rootPrefab, RectTransform parent, int itemIndex, bool activateRootGameObject = true, bool callCollectViews = true)
        {
            root = Object.Instantiate(rootPrefab, parent, false);
            if (activateRootGameObject) root.gameObject.SetActive(true);
            ItemIndex = itemIndex;
            if (callCollectViews) CollectViews();
        }

        /// <summary>Finds the views under root; the base has none to find.</summary>
        public virtual void CollectViews()
        {
        }
    }

    public class BaseItemViewsHolder : AbstractViewsHolder
    {
    }
}
