// Stand-in for OSA (Com.TheFallenGames.OSA.DataHelpers): a list of models that tells its adapter about changes.
using System.Collections.Generic;
using Com.TheFallenGames.OSA.Core;

namespace Com.TheFallenGames.OSA.DataHelpers
{
    /// <summary>Changes the list first, then has the adapter add, remove or rebuild the views holders.</summary>
    public class SimpleDataHelper<T>
    {
        private readonly IOSA _adapter;
        private readonly List<T> _items = new List<T>();

        public SimpleDataHelper(IOSA iAdapter, bool keepVelocityOnCountChange = true)
        {
            _adapter = iAdapter;
        }

        public int Count => _items.Count;

        public T this[int index] => _items[index];

        public void InsertItems(int index, IList<T> models, bool freezeEndEdge = false)
        {
            _items.InsertRange(index, models);
            _adapter.OnItemsInserted(index, models.Count);
        }

        public void InsertItemsAtEnd(IList<T> models, bool freezeEndEdge = false) => InsertItems(_items.Count, models, freezeEndEdge);

        public void RemoveItems(int index, int count, bool freezeEndEdge = false)
        {
            _items.RemoveRange(index, count);
            _adapter.OnItemsRemoved(index, count);
        }

        public void ResetItems(IList<T> models, bool freezeEndEdge = false)
        {
            _items.Clear();
            _items.AddRange(models);
            _adapter.OnItemsReset(_items.Count);
        }
    }
}
