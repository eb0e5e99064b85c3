/*
 * Tracks the editor tiles marked with a hidden symbol and a running count of them, and broadcasts
 * that count after each add or remove. It also relays a number submitted from its UI controller to
 * whoever subscribes to the submit event.
 */
using System;
using System.Collections.Generic;
using TripleRoyale.LevelEditor.Layer;
using UnityEngine;

namespace TripleRoyale.LevelEditor.OverrideMode.HiddenSymbolManagerEditor
{
    public class HiddenSymbolManager : IDisposable
    {
        private HiddenSymbolUIController _hiddenSymbolUIController;
        /// <summary>
        /// Changed by one on every add or remove call and never recomputed from the set, so it is
        /// this counter that gets broadcast.
        /// </summary>
        private int _hiddenSymbolCount;
        private HashSet<EditorTile> _hiddenSymbolList;
        public Action<int> OnHiddenSymbolAssigned;
        /// <summary>
        /// Carries the number typed into the UI when it is submitted.
        /// </summary>
        public Action<int> OnSubmitHiddenSymbolCount;
        public HiddenSymbolManager(HiddenSymbolUIController hiddenSymbolUIController)
        {
            _hiddenSymbolUIController = hiddenSymbolUIController;
            _hiddenSymbolList = new HashSet<EditorTile>();
            _hiddenSymbolCount = 0;
        }

        public void SetupOverrideMode()
        {
            _hiddenSymbolUIController.SetupOverrideMode();
        }

        public void HideOverrideMode()
        {
            _hiddenSymbolUIController.HideOverrideMode();
        }


        public void RemoveHiddenSymbolFromTile(EditorTile tile)
        {
            _hiddenSymbolCount--;
            _hiddenSymbolList.Remove(tile);
            OnHiddenSymbolAssigned?.Invoke(_hiddenSymbolCount);
        }

        public void AddHiddenSymbolFromTile(EditorTile tile)
        {
            _hiddenSymbolCount++;
            _hiddenSymbolList.Add(tile);
            OnHiddenSymbolAssigned?.Invoke(_hiddenSymbolCount);
        }

        /// <summary>
        /// Passes the value on without checking it.
        /// </summary>
        public void HiddenSymbolCountAssigned(int hiddenSymbolCount)
        {
            OnSubmitHiddenSymbolCount?.Invoke(hiddenSymbolCount);
        }

        public void Dispose()
        {
        }

        public void Intialize()
        {
            _hiddenSymbolUIController.Intialize();
        }

        /// <summary>
        /// Clears the tiles and the count without raising OnHiddenSymbolAssigned.
        /// </summary>
        public void Reset()
        {
            _hiddenSymbolList = new HashSet<EditorTile>();
            _hiddenSymbolCount = 0;
        }
    }
}
