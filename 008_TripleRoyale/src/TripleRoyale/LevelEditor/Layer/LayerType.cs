namespace TripleRoyale.LevelEditor.Layer
{
    /// <summary>
    /// Grid size of an editor layer: odd layers are the X type (8x10 cells, offset by half a tile),
    /// even layers the Y type (7x9 cells). Not the board's LayerInfo.LayerType {BASE, ALT}.
    /// </summary>
    public enum LayerType
    {
        X_DIMENSION_TYPE,
        Y_DIMENSION_TYPE
    }
}
