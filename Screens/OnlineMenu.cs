/*
 * Screen for choosing online play, whose base menu offers creating a server, finding one, or going
 * back. Update, Draw and HandleInput all go to m_subMenu when it is set and to the base menu
 * otherwise. The shared backdrop cubes are updated and drawn every frame either way. Leaving this
 * menu pops this screen before the next screen is constructed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Networking;
using SceneComponents;
using Renderer3D;
using Primitives3D;

namespace Screens
{
    public class OnlineMenu : Screen
    {
        MenuContainer m_menu;
        MenuContainer m_subMenu;
        Game1 m_game;
        BackdropCubes m_back;

        public OnlineMenu(Game1 game)
            : base(false, false, false)
        {
            m_back = Game1.GetBackdropCubes();
            m_game = game;
            m_subMenu = null;
            FillBaseMenu();
        }

        public void FillBaseMenu()
        {
            m_menu = new MenuContainer();
            m_menu.AddItem(new BasicTextMenuItem("Create Server", CreateServer));
            m_menu.AddItem(new BasicTextMenuItem("Find Server", FindServer));
            m_menu.AddItem(new BasicTextMenuItem("Back", Back));
        }

        public void CreateServer()
        {
            // Networking is initialised and a session created before this screen is popped and the
            // lobby is built.
            NetworkHandler.Init();
            NetworkHandler.CreateSession(false);
            ScreenStorage.PopScreen("");
            new LobbyScreen(m_game,8);
        }

        public void FindServer()
        {
            ScreenStorage.PopScreen("");
            new ServerFinder(m_game,false);
        }

        public override void Draw(TimeTracker gameTime)
        {
            if (m_subMenu == null)
            {
                m_menu.Draw(gameTime);
            }
            else
            {
                m_subMenu.Draw(gameTime);
            }
            
            m_back.Draw(gameTime);
        }

        public void Back()
        {
            // With a submenu open, Back only closes it and stays on this screen. Otherwise it
            // returns to the start screen.
            if (m_subMenu != null)
            {
                m_subMenu = null;
            }
            else
            {
                ScreenStorage.PopScreen("");
                new StartScreen(Renderer.SceneRenderer.GetGraphicsDevice(), m_game.Camera, m_game);
            }
            
        }
        public override void Update(TimeTracker gameTime)
        {
            m_back.Update(gameTime);

            if (m_subMenu == null)
            {
                m_menu.Update(gameTime);
            }
            else
            {
                m_subMenu.Update(gameTime);
            }
        }


        public override void HandleInput(TimeTracker gameTime)
        {
            if (m_subMenu == null)
            {
                m_menu.HandleInput(gameTime);
            }
            else
            {
                m_subMenu.HandleInput(gameTime);
            }
        }
    }
}
