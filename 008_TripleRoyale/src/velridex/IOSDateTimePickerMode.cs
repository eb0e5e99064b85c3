/*
 * iOS picker mode; Time is 1 and Date 2, and 0 is unnamed.
 */
using UnityEngine;
using TMPro;

namespace velridex
{
    public enum IOSDateTimePickerMode
    {
        Time = 1,
        Date = 2,
    }
}
