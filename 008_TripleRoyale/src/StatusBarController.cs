/*
 * Shows or hides the native status bar through StatusBarManager according to a vertical size
 * delta. Turning the bar on first sets a slide animation and a light-content style.
 */
using UnityEngine;
using UnityEngine.EventSystems;

class StatusBarController : UIBehaviour
{
    private bool _isStatusBarEnabled;

    private RectTransform _rectTransform;

    public bool IsStatusBarEnabled
    {
        get
        {
            return _isStatusBarEnabled;
        }
        // Show is called on every assignment, including one that repeats the current value.
        set
        {
            _isStatusBarEnabled = value;
            if (value)
            {
                StatusBarManager.BarAnim(StatusBarManager.UIStatusBarAnimation.UIStatusBarAnimationSlide);
                StatusBarManager.BarStyle(StatusBarManager.UIStatusBarStyle.UIStatusBarStyleLightContent);
            }
            StatusBarManager.Show(value);
        }
    }

    protected override void Awake()
    {
        _rectTransform = transform as RectTransform;
        OnRectTransformDimensionsChange();
    }

    protected override void OnRectTransformDimensionsChange()
    {
    }

    /// <summary>
    /// Zero hides the bar and any other value, including a negative one, shows it. The setter is
    /// used only when the state differs.
    /// </summary>
    protected virtual void CheckAndToggleStatusBar(int ySizeDelta)
    {
        if (ySizeDelta == 0)
        {
            if (IsStatusBarEnabled) IsStatusBarEnabled = false;
        }
        else
        {
            if (!IsStatusBarEnabled) IsStatusBarEnabled = true;
        }
    }
}
