/*
 * Shows the credits screen: a fixed list of text lines over the shared animated cube backdrop.
 * Start, Back or B removes this screen and constructs a new start screen.
 */
using System.Collections.Generic;
using Renderer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Screens
{
    public class Credits : Screen
    {
        private BackdropCubes m_cubes;
        private Game1 m_game;
        /// <summary>
        /// Each line is drawn centred and 50 units below the previous one, starting at y = -200, so
        /// the fourth line sits at y = -50.
        /// </summary>
        private List<string> m_text;
        public Credits(Game1 game):
            base(false, false, false)
        {
            m_game = game;
            // Reuses the game-wide backdrop instance, so updating it here keeps its animation
            // going for other screens that share it.
            m_cubes = Game1.GetBackdropCubes();

            m_text = new List<string>();
            m_text.Add("Design and Development");
            m_text.Add("Jordan Ellis");
            m_text.Add("www.studio.example");
            m_text.Add("");
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_cubes.Draw(gameTime);
            for (int x = 0; x < m_text.Count; ++x)
            {
                SceneRenderer.DrawStringCentered(fonts.Xirod45, m_text[x], new Vector2(0, -200 + x * 50), Color.Black, 1000);
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            m_cubes.Update(gameTime);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex) ||
                ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex) ||
                ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B))
            {
                // The screen is popped first, and then a StartScreen is constructed and its
                // reference is discarded.
                ScreenStorage.PopScreen("");
                new StartScreen(SceneRenderer.GetGraphicsDevice(), m_game.Camera, m_game);
            }
        }
    }
}
