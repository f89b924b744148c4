using Microsoft.Xna.Framework;

/// <summary>
/// The frame's elapsed time in the two forms the game uses: seconds as a fraction and whole
/// milliseconds. Game1 keeps one for Update and one for Draw.
/// </summary>
public class TimeTracker
{
    public GameTime GameTime;
    public float FractionOfSecond;
    public int ElapsedMilli;

    public void Update(GameTime gameTime)
    {
        GameTime = gameTime;
        FractionOfSecond = (float)gameTime.ElapsedGameTime.TotalSeconds;
        ElapsedMilli = (int)gameTime.ElapsedGameTime.TotalMilliseconds;
    }
}
