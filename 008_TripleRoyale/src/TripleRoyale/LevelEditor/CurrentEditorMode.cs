namespace TripleRoyale.LevelEditor
{
    /// <summary>
    /// The level editor's modes in the order they are worked through: layout, then symbols, then
    /// overrides, then finalise. Layout is 0, the default and the starting mode.
    /// </summary>
    public enum CurrentEditorMode
    {
        LAYOUT_MODE,
        SYMBOL_MODE,
        OVERRIDE_MODE,
        FINALIZE_MODE
    }
}
