using Microsoft.Xna.Framework.Input;
using Xunit;

public class MenuTests
{
    GameDriver m_game = GameDriver.Shared;

    [Fact]
    public void FirstPressClaimsTheMenu()
    {
        m_game.ToMainMenu();
        m_game.Frames(3);
    }
}
