namespace Renderer
{
    /// <summary>
    /// The text styles SceneRenderer draws with. Each value has its own face and pixel size,
    /// chosen in SceneRenderer.Initialize.
    /// </summary>
    public enum fonts
    {
        SmallText,
        Gamefont,
        SmallFixed,
        Xirod45,
        Menu,
        Daniel,
        pericles_med,
        Font,
        Big
    }
}
