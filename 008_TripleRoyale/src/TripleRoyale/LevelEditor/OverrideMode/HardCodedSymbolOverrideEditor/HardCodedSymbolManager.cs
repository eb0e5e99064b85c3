/*
 * Counts how many tiles of each tile type have been hard-coded as overrides, and raises an event
 * after every change so its UI controller can refresh. The same counts drive the check that each
 * type's total is a non-negative multiple of three.
 */
using System;
using System.Collections.Generic;
using TripleRoyale.Tile;
using UnityEngine;

namespace TripleRoyale.LevelEditor.OverrideMode.HardCodedSymbolOverrideEditor
{
    public class HardCodedSymbolManager : IDisposable
    {
        private HardCodedSymbolUIController _hardCodedSymbolUIController;
        /// <summary>
        /// Maps each tile type to its current override count. Tiletype.none is never stored by
        /// AddHardCodedSymbolOverride.
        /// </summary>
        private Dictionary<Tiletype, int> _hardCodedSymbolOverridesCount;
        /// <summary>
        /// Fires after every call to AddHardCodedSymbolOverride, including calls for Tiletype.none
        /// that change no count.
        /// </summary>
        public Action OnHardCodedSymbolAssigned;

        public HardCodedSymbolManager(HardCodedSymbolUIController hardCodedSymbolUIController)
        {
            _hardCodedSymbolUIController = hardCodedSymbolUIController;
            _hardCodedSymbolOverridesCount = new Dictionary<Tiletype, int>();
        }

        public void Initialize()
        {
            _hardCodedSymbolUIController.Intialize();
        }

        public void SetupOverrideMode()
        {
            _hardCodedSymbolUIController.SetupOverrideMode();
        }

        public void HideOverrideMode()
        {
            _hardCodedSymbolUIController.HideOverrideMode();
        }

        /// <summary>
        /// For a type that is already counted, add raises the count by one and otherwise lowers it
        /// by one. For example, two adds and one remove leave 1.
        /// </summary>
        public void AddHardCodedSymbolOverride(Tiletype tiletype, bool add)
        {
            if (tiletype != Tiletype.none)
            {
                if (_hardCodedSymbolOverridesCount.ContainsKey(tiletype))
                {
                    if (add)
                    {
                        _hardCodedSymbolOverridesCount[tiletype]++;
                    }
                    else
                    {
                        _hardCodedSymbolOverridesCount[tiletype]--;
                    }

                }
                else
                {
                    _hardCodedSymbolOverridesCount.Add(tiletype, 1);
                }
            }
            OnHardCodedSymbolAssigned?.Invoke();
        }

        /// <summary>
        /// Types never assigned report 0 rather than throwing.
        /// </summary>
        public int GetHardCodedSymbolOverrideCount(Tiletype tiletype)
        {
            if (_hardCodedSymbolOverridesCount.ContainsKey(tiletype))
            {
                return _hardCodedSymbolOverridesCount[tiletype];
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Sums every stored count except the one for Tiletype.none, so a type whose count is
        /// negative lowers the total.
        /// </summary>
        public int GetTotalHardCodedSymbolOverrideCount()
        {
            int totalCount = 0;
            foreach (var item in _hardCodedSymbolOverridesCount)
            {
                if (item.Key != Tiletype.none)
                {
                    totalCount += item.Value;
                }
            }
            return totalCount;
        }

        /// <summary>
        /// Every type's count has to be a multiple of three and not negative. For example, 6 passes
        /// and 4 fails, and an empty dictionary passes.
        /// </summary>
        public bool IsHardCodedModeValidated()
        {
            foreach (var item in _hardCodedSymbolOverridesCount)
            {
                if (item.Key == Tiletype.none)
                {
                    Debug.LogError("HardCodedSymbolManager: IsHardCodedModeValidated: Tiletype.none is not a valid tiletype");
                    return false;
                }
                if (item.Value % 3 != 0 || item.Value < 0)
                {
                    return false;
                }
            }
            return true;
        }

        public void Dispose()
        {
        }

        public void Reset()
        {
            // Swaps in a new dictionary and raises no event, so the UI keeps its old text until
            // the next change.
            _hardCodedSymbolOverridesCount = new Dictionary<Tiletype, int>();
        }
    }
}
