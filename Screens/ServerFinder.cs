/*
 * Shows a menu of network sessions found by NetworkHandler and moves to a lobby or editor screen
 * when one is joined. The constructor picks where Back leads, the edit selection menu or the
 * online menu, and then builds the list. Refresh rebuilds the whole menu from a fresh poll.
 * Joining uses the menu's active index as the session index, which holds because session entries
 * are added first. Screens change by popping this one from ScreenStorage and building the next.
 */
using System.Collections.Generic;
using Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Networking;
using Renderer;

namespace Screens
{
    public class ServerFinder : Screen
    {
        MenuContainer m_menu;
        MenuAction m_returnAction;
        Game1 m_game;
        bool m_bEditMode;
        BackdropCubes m_back;


        public ServerFinder(Game1 game, bool editMenu) : base(false, false, false)
        {
            m_back = Game1.GetBackdropCubes();
            m_bEditMode = editMenu;
            m_game = game;
            if (editMenu)
            {
                m_returnAction = new MenuAction(this.ReturnEditMenu);
            }
            else
            {
                m_returnAction = new MenuAction(this.ReturnMainMenu);
            }
            this.CreateList();
        }

        public void CreateList()
        {
            NetworkHandler.PollAvailableSessions(m_bEditMode);
            m_menu = new MenuContainer();
            for (int i = 0; i < NetworkHandler.NumAvailableSessions(); i++)
            {
                m_menu.AddItem(new BasicTextMenuItem(NetworkHandler.GetServerHostName(i), new MenuAction(this.JoinServer)));
            }
            // Offline or with no sessions, the list ends with a single message entry that goes
            // back; otherwise Refresh and Back follow the sessions.
            if (!NetworkHandler.CanPlayOnline() || NetworkHandler.NumAvailableSessions() == 0)
            {
                if (NetworkHandler.CanPlayOnline())
                {
                    m_menu.AddItem(new BasicTextMenuItem("No Servers Found", this.m_returnAction));
                }
                else
                {
                    m_menu.AddItem(new BasicTextMenuItem("Need Gold Account to Play Online", this.m_returnAction));
                }
            }
            else
            {
                m_menu.AddItem(new BasicTextMenuItem("Refresh List", new MenuAction(this.CreateList)));
                m_menu.AddItem(new BasicTextMenuItem("Back", m_returnAction));
            }
        }

        public void JoinServer()
        {
            NetworkHandler.JoinSession(this.m_menu.ActiveIndex);
            // A failed join leaves Session null, and the screen goes back.
            if (NetworkHandler.Session == null)
            {
                m_returnAction.Invoke();
            }
            else
            {
                ScreenStorage.PopScreen("");
                // A session still in its lobby opens the lobby screen; otherwise the game is
                // already running and the editor opens directly.
                if (NetworkHandler.Session.SessionState == NetworkSessionState.Lobby)
                {
                    new LobbyScreen(m_game, 8);
                }
                else
                {
                    new QuickEditor(m_game, m_bEditMode, true);
                }
            }

        }

        public void ReturnMainMenu()
        {
            ScreenStorage.PopScreen("");
            new OnlineMenu(m_game);
        }

        public void ReturnEditMenu()
        {
            ScreenStorage.PopScreen("");
            new EditSelectionMenu(m_game);
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_menu.Draw(gameTime);
            m_back.Draw(gameTime);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            m_menu.HandleInput(gameTime);
        }

        public override void Update(TimeTracker gameTime)
        {
            m_menu.Update(gameTime);
            m_back.Update(gameTime);
            // More than one item means sessions or Refresh and Back were listed; if online play is
            // lost after that, the screen goes back on its own, while a single message entry stays
            // until it is chosen.
            if (m_menu.NumItems > 1 && !NetworkHandler.CanPlayOnline())
            {
                m_returnAction.Invoke();
            }
        }
    }
}
