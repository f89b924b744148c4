namespace LevelEditor
{
    /// <summary>
    /// Block types with a meaning of their own; the values are
    /// ChunkedShapeHoldingBigBox.RESPAWN_TILE and TARGET_TILE.
    /// </summary>
    public enum IndexedBlocktype : byte
    {
        Spawn = 2,
        Target = 19
    }
}
