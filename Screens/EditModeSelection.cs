/*
 * Menu for choosing how to open a level in the editor: locally, in a public online session, in a
 * private one, or going back. Choosing a mode stores the start action and turns on loading. The
 * next Draw shows the loading text and sets m_bNowCanLoad, and the Update after that runs the
 * action, so the message is on screen before the slow start work begins. Online choices first send
 * trial players to the purchase screen, then check online eligibility when the action runs.
 * OnRegainFocus clears both flags so the menu shows again when this screen comes back.
 */
using Microsoft.Xna.Framework;
using Renderer;
using Menu;
using Microsoft.Xna.Framework.Graphics;

namespace Screens
{
    // This is a sub network decesion screen

    public class EditModeSelection : Screen
    {
        public delegate void QuickAction();

        MenuContainer m_menu;

        Game1 m_game;
        string m_fileName;

        BackdropCubes m_back;

        bool m_bIsUserLevel;
        bool m_bIsBox;
        int m_size;

        /// <summary>
        /// Only Draw sets this, so the stored action never runs before the loading text has been
        /// drawn once.
        /// </summary>
        bool m_bNowCanLoad;
        QuickAction m_loadaction;
        bool m_bLoading;
        
        public EditModeSelection(Game1 game, string filename, bool isUserLevel, int size, bool solidMode)
            : base(false,false,false)
        {
            m_size = size;
            m_bIsBox = solidMode;
            m_back = Game1.GetBackdropCubes();
            m_fileName = filename;
            m_game = game;
            m_bIsUserLevel = isUserLevel;

		
            m_menu = new MenuContainer();

            m_menu.AddItem(new BasicTextMenuItem("Local", StartLocalGame));
            m_menu.AddItem(new BasicTextMenuItem("Online Public",StartOnlinePublic ));
            m_menu.AddItem(new BasicTextMenuItem("Private", StartOnlinePrivate));
            m_menu.AddItem(new BasicTextMenuItem("Back", Back));
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_back.Draw(gameTime);
            if (m_bLoading)
            {
                m_bNowCanLoad = true;

                SceneRenderer.DrawStringCentered(fonts.Big, "Loading, Please wait", Vector2.Zero, Color.Black, 10000f);

            }
            else
            {
                m_menu.Draw(gameTime);
            }
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            m_menu.HandleInput(gameTime);
        }

        public override void Update(TimeTracker gameTime)
        {
            m_menu.Update(gameTime);
            m_back.Update(gameTime);
            
            // The flag is not cleared here; only OnRegainFocus resets it.
            if (m_bNowCanLoad == true)
            {
                m_loadaction();
            }
        }

        public override void OnRegainFocus(string applicatorInfo)
        {
            m_bLoading = false;
            m_bNowCanLoad = false;
        }

        public void LoadingInterrupt(QuickAction loadAction)
        {
            m_loadaction = loadAction;
            m_bLoading = true; 
        }

        public void StartLocalGame()
        {
            LoadingInterrupt(RealStartLocalGame);
        }

        public void RealStartLocalGame()
        {
            ScreenStorage.PopScreen("");

            // A local start differs from a public one in the fifth argument (true) and the ninth
            // (false).
            new QuickEditor(m_game, m_bIsUserLevel, m_fileName, true, true, true, false, 0, false, m_size, m_bIsBox);

        }

        public void StartOnlinePublic()
        {
            if (Game1.IsTrial())
            {
                Game1.ShowPurchaseScreen(ControlManager.ActiveMenuIndex);
                return;
            }
            

            LoadingInterrupt(RealStartOnlinePublic);
        }

        public void RealStartOnlinePublic()
        {
            if (m_game.CanPlayOnline())
            {

                ScreenStorage.PopScreen("");
                new QuickEditor(m_game, m_bIsUserLevel, m_fileName, true, false, true, false, 0, true, m_size, m_bIsBox);
                return;
            }

            // When the eligibility check fails, this screen stays in its loading state under the
            // error screen until OnRegainFocus resets it.
            new GenericErrScreen( ControlManager.ActiveMenuIndex,
                "You need a gold account to play online");
        }

        public void StartOnlinePrivate()
        {
            if (Game1.IsTrial())
            {
                Game1.ShowPurchaseScreen(ControlManager.ActiveMenuIndex);
                return;
            }

            LoadingInterrupt(RealStartOnlinePrivate);
        }

        public void RealStartOnlinePrivate()
        {
            if (m_game.CanPlayOnline())
            {

                ScreenStorage.PopScreen("");
                // The only argument that differs from the public start is the seventh, which is
                // true here.
                new QuickEditor(m_game, m_bIsUserLevel, m_fileName, true, false, true, true, 0, true, m_size, m_bIsBox);
                return;
            }
               

            new GenericErrScreen( ControlManager.ActiveMenuIndex,
                "You need a gold account to play online");
        }

        public void Back()
        {
            // Going back pops this screen and opens EditSelectionMenu.
            ScreenStorage.PopScreen("");
            new EditSelectionMenu(m_game);
        }
    }
}
