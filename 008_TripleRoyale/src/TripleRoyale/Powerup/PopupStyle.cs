namespace TripleRoyale.Powerup
{
    /// <summary>
    /// Store popup chosen by the IAP popup experiment variant: 1 shows the single offer popup
    /// (Variant1OutOfPowerUpStorePopup), 2 the productized sale (Variant2OutOfPowerUpStorePopup).
    /// Variant 0 means no store popup, so no style has that value.
    /// </summary>
    public enum PopupStyle
    {
        Single = 1,
        Productized = 2
    }
}
