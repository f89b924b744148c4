using System.Collections.Generic;

namespace Screens
{
    /// <summary>
    /// The stack of screens Game1 runs each frame.
    /// </summary>
    public static class ScreenStorage
    {
        static List<Screen> m_screens = new List<Screen>();
        static Game1 m_game;

        public static void Initialize(Game1 game)
        {
            m_game = game;
            m_screens.Clear();
        }

        public static void PushScreen(Screen screen)
        {
            m_screens.Add(screen);
        }

        public static Screen TopScreen()
        {
            return m_screens.Count > 0 ? m_screens[m_screens.Count - 1] : null;
        }

        public static void PopScreen()
        {
            if (m_screens.Count > 0)
            {
                m_screens.RemoveAt(m_screens.Count - 1);
            }
        }

        /// <summary>
        /// Pops the top screen and tells the one now on top why, through OnRegainFocus.
        /// </summary>
        public static void PopScreen(string info)
        {
            PopScreen();
            if (m_screens.Count > 0)
            {
                TopScreen().OnRegainFocus(info);
            }
        }

        public static void ClearScreens()
        {
            m_screens.Clear();
        }

        public static void HandleInput(TimeTracker gameTime)
        {
            Screen top = TopScreen();
            if (top != null)
            {
                top.HandleInput(gameTime);
            }
        }

        public static void Update(TimeTracker gameTime)
        {
            Screen top = TopScreen();
            if (top != null)
            {
                top.Update(gameTime);
            }
        }

        public static void Draw(TimeTracker gameTime)
        {
            // A copy, so a screen that pushes or pops while drawing does not break the loop.
            foreach (Screen screen in m_screens.ToArray())
            {
                screen.Draw(gameTime);
            }
        }
    }
}
