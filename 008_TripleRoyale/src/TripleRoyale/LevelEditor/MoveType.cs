namespace TripleRoyale.LevelEditor
{
    /// <summary>
    /// Kind of an undoable level editor step. Declared in this namespace so that editor code binds
    /// to it before the global DOTween-style MoveType.
    /// </summary>
    public enum MoveType
    {
        TileAddition,
        LayerAddition,
        LayerDeletion
    }
}
