/*
 * Builds the hard-coded and hidden symbol managers, registers them as singletons so their UI
 * controllers can resolve them, and switches between them as the override dropdown changes.
 * Switching always hides both modes before setting up the chosen one. The constructor has to run
 * before Initialise, and Dispose removes the singleton bindings.
 */
using System;
using ObsaRio.DependencyManagement;
using TripleRoyale.LevelEditor.OverrideMode.HardCodedSymbolOverrideEditor;
using TripleRoyale.LevelEditor.OverrideMode.HiddenSymbolManagerEditor;
using TripleRoyale.Tile.Overrides;
using UnityEngine;

namespace TripleRoyale.LevelEditor.OverrideMode
{
    public class OverrideModeManager : IDisposable
    {
        private HardCodedSymbolManager _hardCodeSymbolManager;
        private HiddenSymbolManager _hiddenSymbolManager;
        private OverrideModeUIController _overrideModeUIController;
        private OverrideType _currentOverrideType;
        public OverrideModeManager(OverrideModeUIController overrideModeUIController)
        {
            _overrideModeUIController = overrideModeUIController;
            // Binding happens here, before Initialise, because the UI controllers look these
            // managers up during their own initialisation.
            _hardCodeSymbolManager = DependencyProvider.BindInstanceAsSingle(new HardCodedSymbolManager(_overrideModeUIController.GetHardCodedSymbolUIController()));
            _hiddenSymbolManager = DependencyProvider.BindInstanceAsSingle(new HiddenSymbolManager(_overrideModeUIController.GetHiddenSymbolUIController()));
        }

        public void Initialise()
        {
            // The controller's Initialize raises the mode-change event for the first dropdown
            // entry, but the subscription below is not made yet, so that first call reaches no
            // handler here.
            _overrideModeUIController.Initialize();
            _hardCodeSymbolManager.Initialize();
            _hiddenSymbolManager.Intialize();
            _overrideModeUIController.OnOverrideModeChanged += OnOverrideModeChanged;
        }

        /// <summary>
        /// Both modes are hidden before the chosen one is set up, so only one set of panels stays
        /// visible.
        /// </summary>
        private void OnOverrideModeChanged(OverrideType overrideType)
        {
            HideAllOverrideModes();
            SetCurrentOverrideType(overrideType);

            switch (overrideType)
            {
                case OverrideType.HardCodedSymbol:
                    _hardCodeSymbolManager.SetupOverrideMode();
                    break;
                case OverrideType.HiddenSymbol:
                    _hiddenSymbolManager.SetupOverrideMode();
                    break;
                // Any other enum value logs an error, but it is still stored as the current type.
                default:
                    Debug.LogError("Override type not implemented");
                    break;
            }
        }

        private void HideAllOverrideModes()
        {
            _hardCodeSymbolManager.HideOverrideMode();
            _hiddenSymbolManager.HideOverrideMode();
        }

        private void EnableHardCodedSymbolOverrideMode()
        {
            _hardCodeSymbolManager.SetupOverrideMode();
        }

        /// <summary>
        /// Only the hard-coded symbol counts are checked.
        /// </summary>
        public bool IsOverrideModeValidated()
        {
            return _hardCodeSymbolManager.IsHardCodedModeValidated();
        }

        public void SetupOverrideMode()
        {
            _overrideModeUIController.SetupOverrideMode();
        }

        public void SetCurrentOverrideType(OverrideType overrideType)
        {
            _currentOverrideType = overrideType;
        }

        public OverrideType GetCurrentOverrideType()
        {
            return _currentOverrideType;
        }

        /// <summary>
        /// Removes the singleton bindings made in the constructor.
        /// </summary>
        public void Dispose()
        {
            DependencyProvider.UnbindInstanceAsSingle<HardCodedSymbolManager>();
            DependencyProvider.UnbindInstanceAsSingle<HiddenSymbolManager>();
        }

        public void Reset()
        {
             _hardCodeSymbolManager.Reset();
            _hiddenSymbolManager.Reset();
        }
    }
}
