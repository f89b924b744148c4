/*
 * Drives the shared game through the title, the main menu and the screens it opens, and checks the
 * screen stack, gamepad press tracking and 2D drawing they rest on. Actions run on the game
 * through `Do`, values are read back through `Get`, and the text a screen draws is checked in the
 * last rendered frame. Because the driver is shared, each test first returns to the title or main
 * menu. Tests that sign in to Live sign out again in `finally`, so later tests start signed out.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Renderer;
using Screens;
using Xunit;

/// <summary>
/// The title, the main menu and what it opens, and the screen stack, pad and 2D rules they
/// rest on.
/// </summary>
public class MenuTests
{
    /// <summary>
    /// One driver shared by every test, so screens, sign-in and recorded requests carry over from
    /// test to test unless a test resets them.
    /// </summary>
    GameDriver m_game = GameDriver.Shared;

    /// <summary>
    /// The entries in the order they are drawn; `Choose` turns an entry's index into a count of
    /// down presses, and the title test compares the whole list.
    /// </summary>
    static readonly string[] MAIN_MENU = { "Practice", "Edit Levels", "Play Online", "Purchase", "Credits", "Share With Friends", "Exit" };

    List<string> Text()
    {
        // Text from the last rendered frame, so a screen opened by a press shows here only after a
        // further frame runs.
        return m_game.Get(() => SceneRenderer.LastFrameText);
    }

    void SignIn(bool live)
    {
        m_game.Do(() => Gamer.SignedInGamers[0].IsSignedInToLive = live);
    }

    /// <summary>
    /// From the main menu: moves down to the entry and selects it.
    /// </summary>
    void Choose(string entry)
    {
        m_game.ToMainMenu();
        // For "Credits", index 4 gives four down presses and then A; an unlisted entry gives -1,
        // so no presses are made and Practice is opened.
        for (int i = 0; i < System.Array.IndexOf(MAIN_MENU, entry); i++)
        {
            m_game.Press(Buttons.DPadDown);
        }
        m_game.Press(Buttons.A);
        m_game.Frames(1);
    }

    [Fact]
    public void TitleClaimedByFirstPressShowsMainMenuThatWrapsAndExits()
    {
        m_game.ToTitle();
        m_game.Frames(2);
        // Before any press no menu is active (-1) and no text is drawn.
        Assert.Equal(-1, m_game.Get(() => ControlManager.ActiveMenuIndex));
        Assert.Empty(Text());

        m_game.Press(Buttons.A);
        m_game.Frames(1);
        Assert.Equal(0, m_game.Get(() => ControlManager.ActiveMenuIndex));
        Assert.Equal(MAIN_MENU, Text());

        // The count is taken first to show that the move plays exactly one sound.
        int played = m_game.Get(() => SoundManager.PlayedCount);
        // Up from the first entry wraps to Exit, which ends the program.
        m_game.Press(Buttons.DPadUp);
        Assert.Equal(played + 1, m_game.Get(() => SoundManager.PlayedCount));
        // Moving onto Exit does not exit; only A on it does.
        Assert.False(m_game.Get(() => m_game.IsExiting()));
        m_game.Press(Buttons.A);
        Assert.True(m_game.Get(() => m_game.IsExiting()));
    }

    [Fact]
    public void DownFromTheLastEntryWrapsToTheFirstAndBackReturns()
    {
        m_game.ToMainMenu();
        // Up wraps to Exit, down wraps back to Practice, and A opens it.
        m_game.Press(Buttons.DPadUp, Buttons.DPadDown, Buttons.A);
        m_game.Frames(1);
        Assert.IsType<PracticeMenu>(m_game.Top);
        Assert.Equal(new[] { "Level Exploration", "Target Practice", "Obstacle Course", "Back" }, Text());

        // Up from the first submenu entry wraps to Back, and A returns to the main menu.
        m_game.Press(Buttons.DPadUp, Buttons.A);
        Assert.IsType<StartScreen>(m_game.Top);
    }

    [Fact]
    public void CreditsShowTheirLinesAndReturnToAFreshTitle()
    {
        Choose("Credits");
        Assert.IsType<Credits>(m_game.Top);
        Assert.Contains("Design and Development", Text());

        m_game.Press(Buttons.B);
        Screen top = m_game.Top;
        Assert.IsType<StartScreen>(top);
        m_game.Frames(1);
        // After leaving Credits, the next frame shows the main menu's entries straight away.
        Assert.Equal(MAIN_MENU, Text());
    }

    [Fact]
    public void PurchaseNeedsAnAccountThatMayPurchaseAndTheGameStaysInTrial()
    {
        SignIn(false);
        // Cleared so that the null check below shows this signed-out attempt made no marketplace
        // request.
        m_game.Do(() => Guide.LastMarketplaceRequest = null);
        Choose("Purchase");
        Assert.IsType<GenericErrScreen>(m_game.Top);
        Assert.Contains(Text(), s => s.Contains("not using an account"));
        Assert.Null(m_game.Get(() => Guide.LastMarketplaceRequest));
        m_game.Press(Buttons.A);
        Assert.IsType<StartScreen>(m_game.Top);

        SignIn(true);
        try
        {
            Choose("Purchase");
            Assert.Equal(PlayerIndex.One, m_game.Get(() => Guide.LastMarketplaceRequest));
            Assert.IsType<StartScreen>(m_game.Top);
            // The marketplace request alone does not end the trial.
            Assert.True(Game1.IsTrial());
        }
        finally
        {
            SignIn(false);
        }
    }

    [Fact]
    public void ShareComposesAMessageOnlyForAnAccountThatMayMessage()
    {
        SignIn(false);
        m_game.Do(() => Guide.LastComposeMessage = null);
        Choose("Share With Friends");
        Assert.IsType<GenericErrScreen>(m_game.Top);
        Assert.Contains(Text(), s => s.Contains("can message"));
        m_game.Press(Buttons.B);

        SignIn(true);
        try
        {
            Choose("Share With Friends");
            Assert.IsType<StartScreen>(m_game.Top);
            Assert.StartsWith("Come play", m_game.Get(() => Guide.LastComposeMessage));
        }
        finally
        {
            SignIn(false);
        }
    }

    [Fact]
    public void TrialSendsOnlinePlayAndServerFindingToPurchase()
    {
        SignIn(true);
        try
        {
            m_game.Do(() => Guide.LastMarketplaceRequest = null);
            Choose("Play Online");
            Assert.IsType<StartScreen>(m_game.Top);
            Assert.Equal(PlayerIndex.One, m_game.Get(() => Guide.LastMarketplaceRequest));

            // Edit Levels → Find Server.
            m_game.Do(() => Guide.LastMarketplaceRequest = null);
            Choose("Edit Levels");
            // Two down presses then A reaches Find Server in the Edit Levels menu; in trial this
            // opens the marketplace, and the edit menu stays on top.
            m_game.Press(Buttons.DPadDown, Buttons.DPadDown, Buttons.A);
            Assert.IsType<EditSelectionMenu>(m_game.Top);
            Assert.Equal(PlayerIndex.One, m_game.Get(() => Guide.LastMarketplaceRequest));
        }
        finally
        {
            SignIn(false);
        }
    }

    /// <summary>
    /// Logs each call the stack makes to it. These tests rely on construction alone putting the
    /// screen on top of the stack.
    /// </summary>
    class RecordingScreen : Screen
    {
        public List<string> Calls = new List<string>();
        public RecordingScreen() : base(false, false, false) { }
        public override void Draw(TimeTracker t) { Calls.Add("draw"); }
        public override void Update(TimeTracker t) { Calls.Add("update"); }
        public override void HandleInput(TimeTracker t) { Calls.Add("input"); }
        public override void OnRegainFocus(string info) { Calls.Add("focus " + info); }
    }

    [Fact]
    public void ScreenStackRunsTheTopScreenDrawsAllAndTellsTheNewTopWhy()
    {
        m_game.ToTitle();
        RecordingScreen below = null, above = null;
        m_game.Do(() =>
        {
            // Emptied so that the two recording screens are the only ones on the stack, with
            // `above` on top because it was built last.
            ScreenStorage.ClearScreens();
            below = new RecordingScreen();
            above = new RecordingScreen();
        });
        m_game.Frames(1);
        Assert.Equal(new[] { "draw" }, below.Calls);
        // Only the top screen gets input and update, in that order, before drawing; screens below
        // it are only drawn.
        Assert.Equal(new[] { "input", "update", "draw" }, above.Calls);

        below.Calls.Clear();
        // The string passed to the pop reaches the uncovered screen through `OnRegainFocus`.
        m_game.Do(() => ScreenStorage.PopScreen("ErrorOccured"));
        Assert.Equal(new[] { "focus ErrorOccured" }, below.Calls);
        Assert.Same(below, m_game.Top);

        below.Calls.Clear();
        // A pop with no string leaves the uncovered screen without a focus call.
        m_game.Do(() => { new RecordingScreen(); ScreenStorage.PopScreen(); });
        Assert.Empty(below.Calls);
    }

    [Fact]
    public void APressCountsOnceWhileHoldingLasts()
    {
        m_game.ToTitle();
        // No screen is left on the stack to act on the held A.
        m_game.Do(() => ScreenStorage.ClearScreens());
        GamePadStandIn.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A));
        List<bool> pressed = new List<bool>(), held = new List<bool>();
        for (int i = 0; i < 3; i++)
        {
            m_game.Frames(1);
            pressed.Add(m_game.Get(() => ControlManager.PressedButton(0, Buttons.A)));
            held.Add(m_game.Get(() => ControlManager.HoldingButton(0, Buttons.A)));
        }
        GamePadStandIn.SetState(PlayerIndex.One, new GamePadState());
        m_game.Frames(1);
        // A counts as pressed only on the first frame it is down, but as held on every frame until
        // it is released.
        Assert.Equal(new[] { true, false, false }, pressed);
        Assert.Equal(new[] { true, true, true }, held);
        Assert.False(m_game.Get(() => ControlManager.HoldingButton(0, Buttons.A)));
        // The stack was emptied above, so the title is restored for later tests.
        m_game.ToTitle();
    }

    [Fact]
    public void HigherDepthIsDrawnInFrontAndTextSizeFollowsItsLines()
    {
        Color[] pixel = new Color[1];
        m_game.Do(() =>
        {
            // Depth 500 for white and 400 for black: white is drawn first and must still end up in
            // front, so the centre pixel reads white.
            SpriteInstance white = TextureContainer.GetSprite("images/whitesquare", Vector2.Zero, 500);
            SpriteInstance black = TextureContainer.GetSprite("images/whitesquare", Vector2.Zero, 400);
            white.FlatColor = black.FlatColor = true;
            white.SurfaceScale = black.SurfaceScale = new Vector2(40, 40);
            black.Color = Color.Black;
            // Drawn first but deeper in front.
            white.Draw(null);
            black.Draw(null);
            GraphicsDevice device = m_game.Game.GraphicsDevice;
            // Red clear colour, so any pixel left uncovered reads red, not white.
            device.Clear(Color.Red);
            SceneRenderer.RenderScene();
            SceneRenderer.EndRendering();
            device.GetBackBufferData(new Rectangle(device.Viewport.Width / 2, device.Viewport.Height / 2, 1, 1), pixel, 0, 1);
        });
        Assert.Equal(Color.White, pixel[0]);

        Vector2 one = m_game.Get(() => SceneRenderer.GetStringWidth(fonts.SmallText, "Practice"));
        Vector2 two = m_game.Get(() => SceneRenderer.GetStringWidth(fonts.SmallText, "Practice\nPractice"));
        Vector2 big = m_game.Get(() => SceneRenderer.GetStringWidth(fonts.Big, "Practice"));
        // A second line leaves the width the same and raises the height by more than half again;
        // the big font is wider for the same text.
        Assert.Equal(one.X, two.X);
        Assert.True(two.Y > one.Y * 1.5f);
        Assert.True(big.X > one.X);
    }
}
