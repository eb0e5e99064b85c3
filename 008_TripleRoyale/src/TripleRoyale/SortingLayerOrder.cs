namespace TripleRoyale
{
    public static class SortingLayerOrder
    {
        public static readonly int UnstretchedTweenedCanvas = 1;

        //Layer orders are set on Canvas for other layer orders like in Characters, they are set wrt to the canvas
        //Other than this layer order, please make sure while inspector setting that they are not on some other
        //sortings layers as it will go behind the canvas
        public static readonly int PowerUpHighlightCanvas = 32;
        /// <summary>
        /// The popup canvas sorts one below the power-up highlight canvas (31 &lt; 32), so the
        /// highlight draws over popups.
        /// </summary>
        public static readonly int UnstretchedPopupCanvas = 31;
    }
}
