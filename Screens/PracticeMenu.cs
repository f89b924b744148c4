/*
 * Shows a practice menu with three modes and a level exploration list, which holds two built-in
 * levels, the saved user levels and Back. Choosing a load does not run it at once.
 * LoadingInterrupt stores the action; Draw then shows "Loading" and sets m_bNowCanLoad; the next
 * Update calls the action. The action pops this screen and builds a QuickEditor for the chosen
 * file. Back either returns from the exploration list to the base menu or replaces this screen
 * with a StartScreen.
 */
using System;
using Menu;
using Microsoft.Xna.Framework;
using Renderer;

namespace Screens
{
    /// <summary>
    /// The null m_menu means the level exploration list is showing.
    /// </summary>
    public class PracticeMenu : Screen
    {
        /// <summary>
        /// m_levelExploration is built together with m_menu, so it exists even before Explore is
        /// chosen.
        /// </summary>
        MenuContainer m_menu, m_levelExploration;
        Game1 m_game;
        BackdropCubes m_back;
        /// <summary>
        /// m_bLoading starts the two-frame load sequence, and m_bNowCanLoad lets Update run
        /// m_loadaction. Both are cleared only in OnRegainFocus.
        /// </summary>
        bool m_bNowCanLoad;
        QuickAction m_loadaction;
        bool m_bLoading;

        public PracticeMenu(Game1 game) : base(false, false, false)
        {
            m_back = Game1.GetBackdropCubes();
            m_game = game;
            this.FillBaseMenu();
        }

        public override void OnRegainFocus(string applicatorInfo)
        {
            // Resets loading state when focus returns so a stale load action does not run again.
            m_bLoading = false;
            m_bNowCanLoad = false;
        }


        /// <summary>
        /// Recreating m_menu makes it non-null again, which switches back to the base menu. The
        /// saved-level list is also re-read from SaveManager.
        /// </summary>
        public void FillBaseMenu()
        {
            m_menu = new MenuContainer();
            m_menu.AddItem(new BasicTextMenuItem("Level Exploration", new MenuAction(this.Explore)));
            m_menu.AddItem(new BasicTextMenuItem("Target Practice", new MenuAction(this.LoadTargetPractice)));
            m_menu.AddItem(new BasicTextMenuItem("Obstacle Course", new MenuAction(this.LoadObstacles)));
            m_menu.AddItem(new BasicTextMenuItem("Back", new MenuAction(this.Back)));

            m_levelExploration = new MenuContainer();
            // The first two labels double as file names under Levels/.
            m_levelExploration.AddItem(new BasicTextMenuItem("LevelCastle", new MenuAction(this.ExploreConfirm)));
            m_levelExploration.AddItem(new BasicTextMenuItem("Maze Level", new MenuAction(this.ExploreConfirm)));

            // Saved levels sit between the built-ins and Back. They use ExploreConfirmSaved, which
            // loads from userlevels/ instead of Levels/.
            string[] levels = SaveManager.GetAvailableLevels();
            for (int i = 0; i < levels.Length; i++)
            {
                m_levelExploration.AddItem(new BasicTextMenuItem(levels[i], new MenuAction(this.ExploreConfirmSaved)));
            }
            m_levelExploration.AddItem(new BasicTextMenuItem("Back", new MenuAction(this.Back)));
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_back.Draw(gameTime);
            // Loading is deferred: this draw sets m_bNowCanLoad, and the next Update runs the
            // load, so the loading text is drawn before the blocking load starts.
            if (m_bLoading)
            {
                this.m_bNowCanLoad = true;
                SceneRenderer.DrawStringCentered(fonts.pericles_med, "Loading, Please wait", new Vector2(), Color.Black);
            }
            else if (m_menu != null)
            {
                this.m_menu.Draw(gameTime);
            }
            else
            {
                // The exploration list draws up to 15 items at once, starting its scrolling at
                // index 10.
                this.m_levelExploration.ScrollStartIndex = 10;
                this.m_levelExploration.MaxDraw = 15;
                this.m_levelExploration.Draw(gameTime);
            }
        }

        /// <summary>
        /// Both menus share this action: from the exploration list it rebuilds the base menu, and
        /// from the base menu it leaves the screen.
        /// </summary>
        public void Back()
        {
            if (m_menu == null)
            {
                FillBaseMenu();
            }
            else
            {
                ScreenStorage.PopScreen("");
                new StartScreen(SceneRenderer.GetGraphicsDevice(), m_game.Camera, m_game);
            }
        }


        /// <summary>
        /// Setting m_menu to null is the only switch to the exploration list. Draw, Update and
        /// HandleInput all branch on it.
        /// </summary>
        public void Explore()
        {
            m_menu = null;
        }


        public void LoadTargetPractice()
        {
            this.LoadingInterrupt(new QuickAction(this.RealLoadTargetPractice));
        }
        public void RealLoadTargetPractice()
        {
            // LoadLevel pops this screen before building the editor.
            QuickEditor editor = this.LoadLevel("Levels/TargetPractice");
            editor.UpdateStatus();
            editor.IsTargetPractice = true;
            // A yaw of π radians turns the camera half a turn. The obstacle course below adds 0.8
            // radians more.
            editor.Camera.Yaw = (float)Math.PI;
            editor.Camera.Pitch = 0f;
        }

        public void LoadObstacles()
        {
            this.LoadingInterrupt(new QuickAction(this.RealLoadObstacles));
        }
        public void RealLoadObstacles()
        {
            QuickEditor editor = this.LoadLevel("Levels/ObstacleCourse");
            editor.IsObstacleCourse = true;
            editor.UpdateStatus();
            // The obstacle course also sets the target-practice flag.
            editor.IsTargetPractice = true;
            editor.Camera.Yaw = (float)Math.PI + 0.8f;
            editor.Camera.Pitch = 0f;
        }

        public void ExploreConfirm()
        {
            this.LoadingInterrupt(new QuickAction(this.RealExploreconfirm));
        }

        public void RealExploreconfirm()
        {
            // The active item's label is used as a file name under Levels/.
            this.LoadLevel("Levels/" + (this.m_levelExploration.GetItem(this.m_levelExploration.ActiveIndex) as BasicTextMenuItem).Text);
        }

        public void ExploreConfirmSaved()
        {
            this.LoadingInterrupt(new QuickAction(this.RealExploreConfirmSaved));
        }

        public void RealExploreConfirmSaved()
        {
            this.LoadLocalLevel((this.m_levelExploration.GetItem(this.m_levelExploration.ActiveIndex) as BasicTextMenuItem).Text);
        }


        /// <summary>
        /// Only records the action. Nothing loads until Draw and then Update have each run once.
        /// </summary>
        public void LoadingInterrupt(QuickAction loadAction)
        {
            this.m_loadaction = loadAction;
            this.m_bLoading = true;
        }



        /// <summary>
        /// Built-in levels use false as the second editor argument and no folder prefix.
        /// LoadLocalLevel passes true and prefixes userlevels/.
        /// </summary>
        public QuickEditor LoadLevel(string filename)
        {
            ScreenStorage.PopScreen("");
            return new QuickEditor(m_game, false, filename, true, true, false, false, 0, false, 128, false);
        }

        public void LoadLocalLevel(string filename)
        {
            ScreenStorage.PopScreen("");
            new QuickEditor(m_game, true, "userlevels/" + filename, true, true, false, false, 0, false, 128, false);
        }


        public override void Update(TimeTracker gameTime)
        {
            this.m_back.Update(gameTime);



            // The active menu still updates while the loading text is drawn.
            if (m_menu != null)
            {
                this.m_menu.Update(gameTime);
            }
            else
            {
                this.m_levelExploration.Update(gameTime);
            }

            // Runs one update after the loading text has drawn; the load pops this screen.
            if (this.m_bNowCanLoad)
            {
                // The flag is not cleared here, so the action depends on the screen pop to stop it
                // from running again.
                this.m_loadaction();
            }
        }

        /// <summary>
        /// m_bLoading is not checked here, so input still reaches the active menu while the loading
        /// text is shown.
        /// </summary>
        public override void HandleInput(TimeTracker gameTime)
        {
            if (m_menu != null)
            {
                this.m_menu.HandleInput(gameTime);
            }
            else
            {
                this.m_levelExploration.HandleInput(gameTime);
            }
        }

        /// <summary>
        /// Signature shared by the stored load actions, which take no arguments and return nothing.
        /// </summary>
        public delegate void QuickAction();
    }
}
