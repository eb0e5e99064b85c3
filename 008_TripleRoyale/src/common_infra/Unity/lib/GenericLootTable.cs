/*
 * Holds items with integer weights and picks among them at random in proportion to weight, using
 * the PSRandom it is given. Each added entry takes the next key from UniqueKeyCount, which only
 * grows. Removals therefore leave gaps in the key range, and the picker steps over them.
 */
namespace common_infra.Unity.lib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class GenericLootTable<T>
    {
        /// <summary>
        /// Recomputed from all weights on every read.
        /// </summary>
        public int TotalTableWeight => _lootTableEntries.Sum(lootTableEntry => lootTableEntry.Value.Item2);
        public int UniqueKeyCount { get; private set; }
        private readonly Dictionary<int, Tuple<T, int>> _lootTableEntries = new Dictionary<int, Tuple<T, int>>();
        private readonly PSRandom _random;

        public GenericLootTable(PSRandom random)
        {
            _random = random;
        }

        public void AddEntry(T entry, int weight)
        {
            // The same item can be added twice and then gets two keys. EditEntry and RemoveEntry
            // act only on the first match found.
            _lootTableEntries.Add(this.UniqueKeyCount++, new Tuple<T, int>(entry, weight));
        }

        public void EditEntry(T entry, int weight)
        {
            foreach (var kvp in _lootTableEntries.Where(kvp => kvp.Value.Item1.Equals(entry)))
            {
                _lootTableEntries[kvp.Key] = new Tuple<T, int>(entry, weight);
                return;
            }
        }

        public bool RemoveEntry(T entry)
        {
            foreach (var kvp in _lootTableEntries.Where(kvp => kvp.Value.Item1.Equals(entry)))
            {
                _lootTableEntries.Remove(kvp.Key);
                return true;
            }

            return false;
        }

        public bool EntryExist(T entry)
        {
            if (_lootTableEntries.Where(kvp => kvp.Value.Item1.Equals(entry)).ToList().Count > 0)
                return true;

            return false;
        }

        public T ChooseWeightedRandomItem()
        {
            return _lootTableEntries[ChooseWeightedRandomIndex()].Item1;
        }

        public T ChooseWeightedRandomItem(out int index)
        {
            index = ChooseWeightedRandomIndex();
            return _lootTableEntries[index].Item1;
        }

        /// <summary>
        /// Removes the first entry equal to the chosen item. If the item was added more than once,
        /// that may be a different key from the one drawn.
        /// </summary>
        public T ChooseWeightedRandomItemAndRemove()
        {
            T chosenItem = _lootTableEntries[ChooseWeightedRandomIndex()].Item1;
            this.RemoveEntry(chosenItem);
            return chosenItem;
        }

        /// <summary>
        /// Walks the keys from 0 upward. At each key still present, it draws GetNextInt(0, sum) and
        /// stops there if the draw is below that entry's weight; otherwise it subtracts the weight
        /// from sum and moves on. For example, with keys 0, 1, 2 and weights 2, 1, 1, key 0 is
        /// checked against sum 4 and then key 1 against sum 3. If neither stops the loop, i reaches
        /// count, which is 2, and key 2 is returned.
        /// </summary>
        private int ChooseWeightedRandomIndex()
        {
            int i = 0,
                count = _lootTableEntries.Count > 0 ? _lootTableEntries.Keys.Max() : 0,
                sum = _lootTableEntries.Sum(kvp => kvp.Value.Item2);

            while (i < count)
            {
                // There could have been missing/removed entries hence key could be missing
                if (!_lootTableEntries.ContainsKey(i))
                {
                    i++;
                    continue;
                }
                
                if (this._random.GetNextInt(0, sum) < _lootTableEntries[i].Item2)
                    break;

                sum -= _lootTableEntries[i++].Item2;
            }

            return i;
        }

        /// <summary>
        /// This function returns total number of entries present in generic loot table
        /// </summary>
        public int GetTotalLootTableEntries()
        {
            return _lootTableEntries.Count;
        }
    }
}
