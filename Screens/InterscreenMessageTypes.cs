namespace Screens
{
    /// <summary>
    /// The first byte of every lobby packet: a chunk of the level file, or a player saying it has
    /// loaded the level.
    /// </summary>
    public enum InterscreenMessageTypes : byte
    {
        SEND_LEVEL_PACKET,
        LOAD_READY
    }
}
