/// <summary>
/// Game1's hook for particles drawn over the finished 2D layer, after SceneRenderer.RenderScene.
/// No screen in the game emits any such particles: the muzzle particles are 3D cubes in
/// MapTools.ParticlePool, which QuickEditor initialises, updates and draws with its camera. So
/// there is nothing here to keep or draw.
/// </summary>
public static class ParticleManager
{
    public static void Initialize()
    {
    }

    public static void Draw(TimeTracker gameTime)
    {
    }
}
