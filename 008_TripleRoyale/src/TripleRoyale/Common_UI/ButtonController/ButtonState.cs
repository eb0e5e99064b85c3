/*
 * Names the visual and interactive states a UI button can be in.
 */
using TripleRoyale.Common_UI;
using UnityEngine;

namespace TripleRoyale.Common_UI.ButtonController
{
    public enum ButtonState
    {
        None,
        Active,
        Disabled,
        Deactivated
    }
}
