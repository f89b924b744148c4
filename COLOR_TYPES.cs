/// <summary>
/// Block types with a fixed tile: the number is the 1-based tile of the 8×8 tiles atlas that
/// CubePrimitive and the level chunks draw (1..64).
/// </summary>
public enum COLOR_TYPES : byte
{
    /// <summary>
    /// Nothing may be placed one or two cells above it (PlayerTools).
    /// </summary>
    COLLIDABLE_BLACK = 64,
    /// <summary>
    /// The tile of the aim marker cube.
    /// </summary>
    CUSTOM = 63
}

/// <summary>
/// Named tiles of the tiles atlas, by their 1-based number.
/// </summary>
public enum Colors : byte
{
    Lavender = 62
}
