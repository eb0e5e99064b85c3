/*
 * How a button group responds to clicks. Unity stores enum fields as integers, so reordering these
 * members changes the meaning of saved values.
 */
using System;
using Appccelerate.StateMachine;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Button = UnityEngine.UI.Button;

namespace Utils.UIButtonGroup
{
    [Serializable]
    public enum UIButtonGroupClickType
    {
        ONE_TAP,
        TIMED,
        EVENT_BASED,
    }
}
