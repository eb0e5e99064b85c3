/*
 * Contexts the settings view can be shown in: saga map, gameplay or outro.
 */
using UnityEngine;

namespace TripleRoyale.GameBoard
{
    public enum SettingsMode
    {
        Sagamap,
        Gameplay,
        Outro,
    }
}
