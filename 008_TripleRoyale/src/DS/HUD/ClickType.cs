/*
 * Names the pointer phases a HUD element can react to: press, release or click.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DS.HUD
{
    public enum ClickType
    {
        MouseDown,
        MouseUp,
        MouseClick
    }
}
