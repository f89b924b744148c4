namespace MapTools
{
    /// <summary>
    /// Collision groups of bullets; AreaTrailingShot is the player's shot, OBJECT_GROUPS.PLAYER_BULLET.
    /// </summary>
    public enum PenetratorTypes
    {
        AreaTrailingShot = OBJECT_GROUPS.PLAYER_BULLET
    }
}
