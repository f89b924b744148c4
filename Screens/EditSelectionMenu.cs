/*
 * Runs the level-editor entry screen: a top menu leads to either a load list or a new-level list,
 * or to server search, and every level choice hands off to EditModeSelection. Only one menu is
 * live at a time. While m_subMenu is null the base menu gets all drawing, updating and input, and
 * once a sub-list is built it takes over all three. Back steps out of a sub-list first and leaves
 * the screen only from the base menu. Each exit pops this screen before creating the next one.
 */
namespace Screens
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;
    using Renderer;
    using Screens;
    using Primitives3D;
    using Microsoft.Xna.Framework.Graphics;
    public class EditSelectionMenu : Screen
    {
        MenuContainer m_menu;
        /// <summary>
        /// Null means the base menu is showing; a non-null value is the open load or new sub-list.
        /// </summary>
        MenuContainer m_subMenu;
        BackdropCubes m_back;

        Game1 m_game;

        public EditSelectionMenu(Game1 game)
            : base(false, false, false)
        {
            m_back = Game1.GetBackdropCubes();
            m_game = game;
            m_subMenu = null;
            FillBaseMenu();
        }
        
        /// <summary>
        /// Rebuilds m_menu from scratch with fixed entries, each wired to one of this class's
        /// handlers.
        /// </summary>
        public void FillBaseMenu()
        {
            m_menu = new MenuContainer();
            m_menu.AddItem(new BasicTextMenuItem("Load", new MenuAction(OpenLoadMenu)));
            m_menu.AddItem(new BasicTextMenuItem("New", new MenuAction(NewMenu)));
            m_menu.AddItem(new BasicTextMenuItem("Find Server", new MenuAction(FindServer)));
            m_menu.AddItem(new BasicTextMenuItem("Back", new MenuAction(Back)));
        }
        
        /// <summary>
        /// The two built-in entries and every saved file share their label as the level name, so
        /// the item text must stay the path fragment the loaders expect.
        /// </summary>
        public void OpenLoadMenu()
        {
            m_subMenu = new MenuContainer();
            m_subMenu.AddItem(new BasicTextMenuItem("LevelCastle", new MenuAction(ExploreConfirm)));
            m_subMenu.AddItem(new BasicTextMenuItem("Maze Level", new MenuAction(ExploreConfirm)));
            string[] files = SaveManager.GetAvailableLevels();
            for(int i = 0; i < files.Length; i++)
                m_subMenu.AddItem(new BasicTextMenuItem(files[i], new MenuAction(ExploreConfirmSaved)));

            m_subMenu.AddItem(new BasicTextMenuItem("Back", new MenuAction(Back)));
        }

        /// <summary>
        /// "Deep" entries call the Box handlers, which pass solidMode true; "Shallow" entries pass
        /// false.
        /// </summary>
        public void NewMenu()
        {
            m_subMenu = new MenuContainer();
            m_subMenu.AddItem(new BasicTextMenuItem("Size 128 Deep Island", new MenuAction(CreateNew128Box)));
            m_subMenu.AddItem(new BasicTextMenuItem("Size 128 Shallow Island", new MenuAction(CreateNew128Island)));
            m_subMenu.AddItem(new BasicTextMenuItem("Size 256 Deep Island", new MenuAction(CreateNew256Box)));
            m_subMenu.AddItem(new BasicTextMenuItem("Size 256 Shallow Island", new MenuAction(CreateNew256Island)));


            m_subMenu.AddItem(new BasicTextMenuItem("Back", new MenuAction(Back)));
        }

        public void ExploreConfirm()
        {
            // Reads the selected label, so "LevelCastle" loads "Levels/LevelCastle" at size 128
            // with solidMode false.
            LoadLevel("Levels/" + ((BasicTextMenuItem)m_subMenu.GetItem(m_subMenu.ActiveIndex)).Text, 128, false);
        }

        public void ExploreConfirmSaved()
        {
            LoadLocalLevel(((BasicTextMenuItem)m_subMenu.GetItem(m_subMenu.ActiveIndex)).Text);
        }

        public void FindServer()
        {
            // Trial builds get the purchase screen for the current controller instead of the
            // server finder.
            if (Game1.IsTrial())
            {
                Game1.ShowPurchaseScreen(ControlManager.ActiveMenuIndex);
            }
            else
            {
                ScreenStorage.PopScreen("");
                new ServerFinder(m_game, true);
            }
        }

        public void CreateNew128Box()
        {
            LoadLevel(null, 128, true);
        }

        public void CreateNew128Island()
        {
            LoadLevel(null, 128, false);
        }
        public void CreateNew256Box()
        {
            LoadLevel(null, 256, true);
        }

        public void CreateNew256Island()
        {
            LoadLevel(null, 256, false);
        }

        /// <summary>
        /// The backdrop is drawn first so the active menu appears over it.
        /// </summary>
        public override void Draw(TimeTracker gameTime)
        {
            m_back.Draw(gameTime);
            
            if (m_subMenu == null)
            {
                m_menu.Draw(gameTime);
                return;
            }

            // These scroll settings are reapplied to the sub-list on every frame before it is
            // drawn.
            m_subMenu.ScrollStartIndex = 10;
            m_subMenu.MaxDraw = 15;
            m_subMenu.Draw(gameTime);
        }

        /// <summary>
        /// Closing an open sub-list only returns to the base menu; the screen is left only when no
        /// sub-list is open.
        /// </summary>
        public void Back()
        {
            if (m_subMenu != null)
            {
                m_subMenu = null;
                return;
            }

            ScreenStorage.PopScreen("");
            new StartScreen(SceneRenderer.GetGraphicsDevice(), m_game.Camera, m_game);
        }

        /// <summary>
        /// A null filename is what the New handlers pass to create an empty level of the given
        /// size.
        /// </summary>
        public void LoadLevel(string filename, int size, bool solidMode)
        {
            ScreenStorage.PopScreen("");
            new EditModeSelection(m_game, filename, false, size, solidMode);
        }

        public void LoadLocalLevel(string filename)
        {
            ScreenStorage.PopScreen("");
            // Saved levels get the "userlevels/" prefix, the true flag and a fixed size of 128,
            // whatever size they were made with.
            new EditModeSelection(m_game, "userlevels/"+filename, true, 128, false);
        }

        public override void Update(TimeTracker gameTime)
        {
            m_back.Update(gameTime);
            
            if (m_subMenu == null)
            {
                m_menu.Update(gameTime);
                return;
            }
            m_subMenu.Update(gameTime);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (m_subMenu == null)
            {
                m_menu.HandleInput(gameTime);
                return;
            }
            m_subMenu.HandleInput(gameTime);
        }
    }
}
