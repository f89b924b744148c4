/*
 * Runs the title screen. Until a controller claims the menu, it draws a pulsing title; after that
 * it builds the main menu for that controller and forwards drawing, input and updates to it. The
 * animated cube backdrop comes from Game1.GetBackdropCubes and is drawn and updated every frame in
 * either state. Menu actions pop this screen before creating the next one, except where an error
 * or purchase screen is shown instead.
 */
using System;
using Renderer;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CustomAvatarAnimation;

namespace Screens
{
    public class StartScreen : Screen
    {
        GraphicsDevice m_device;
        BackdropCubes m_back;
        float timer;
        Camera m_cam;
        Game1 Game;
        SpriteInstance m_title;
        /// <summary>
        /// Null until a controller has claimed the menu; whether it exists decides which branch
        /// Draw, HandleInput and Update take.
        /// </summary>
        MenuContainer m_menu;

        /// <summary>
        /// Phase of the title's pulse, advanced only while the title shows.
        /// </summary>
        float m_scaleTimer;

        public StartScreen(GraphicsDevice device, Camera cam, Game1 game):base(false, false, false)
        {
            m_scaleTimer = 0.0f;
            m_title = TextureContainer.GetSprite("images/title", Vector2.Zero, 2000.0f);
            m_title.FlatColor = true;
            Game = game;
            m_cam = cam;

            SpriteInstance controls = TextureContainer.GetSprite("images/controls", Vector2.Zero, 10000.0f);
            SpriteInstance controlsEdit = TextureContainer.GetSprite("images/controlsEdit", Vector2.Zero, 10000.0f);

            // Fetched from the shared instance rather than created, so this screen reuses any
            // cubes already built.
            m_back = Game1.GetBackdropCubes();
            
            m_device = device;
            timer = 0.0f;

            m_menu = null;
        }

        public override void Draw(TimeTracker gameTime)
        {
            if (m_menu != null)
            {
                m_menu.Draw(gameTime);
            }
            else
            {
                // The title shows only while no controller has been claimed; a negative index
                // means none.
                if (ControlManager.ActiveMenuIndex < 0)
                {
                    m_scaleTimer += gameTime.FractionOfSecond * 2.0f;
                    // The width swings between 0.5 and 1.1 times the image width (0.8 plus or
                    // minus 0.3). The phase advances at twice FractionOfSecond, so a full pulse
                    // takes pi units of it.
                    m_title.WidthScale = m_title.GetSpriteImage().Width * (0.8f + (float)Math.Sin(m_scaleTimer) * 0.3f);
                    m_title.Draw(gameTime);
                }
            }

            timer += gameTime.FractionOfSecond;

            // The backdrop is drawn every frame, after the menu or the title.
            m_back.Draw(gameTime);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (m_menu != null)
            {
                m_menu.HandleInput(gameTime);
            }
            else
            {
                // A detected input claims that controller for the menu. The menu is built only on
                // a later frame, when DetectInput returns a negative value, so it appears once
                // that input is no longer detected.
                if (ControlManager.DetectInput() >= 0)
                {
                    ControlManager.ActiveMenuIndex = ControlManager.DetectInput();
                }
                else
                {
                    if (ControlManager.ActiveMenuIndex >= 0)
                    {
                        m_menu = new MenuContainer();
                        m_menu.AddItem(new BasicTextMenuItem("Practice", new Screens.MenuAction(OpenPractice)));
                        m_menu.AddItem(new BasicTextMenuItem("Edit Levels", new Screens.MenuAction(OpenEditLevels)));
                        m_menu.AddItem(new BasicTextMenuItem("Play Online", new MenuAction(OpenOnline)));

                        // Purchase goes in through AddPurchase rather than as a plain text item.
                        m_menu.AddPurchase("Purchase");

                        m_menu.AddItem(new BasicTextMenuItem("Credits", new MenuAction(OpenCredits)));
                        m_menu.AddItem(new BasicTextMenuItem("Share With Friends", new MenuAction(Share)));
                        // Exit is bound directly to Game.Exit.
                        m_menu.AddItem(new BasicTextMenuItem("Exit", new Screens.MenuAction(Game.Exit)));
                    }
                }
            }
        }

        public void Share()
        {
            // Passing false sends no friends list, so the compose dialog gets null recipients.
            Game.SendMessageToFriend("Come play Fortress Wars on XBox Live Indie Games! Block warfare has begun!", false);
        }

        public void OpenCredits()
        {
            // The start screen is popped before the next screen is created; practice, level
            // editing and online play use the same order.
            Screens.ScreenStorage.PopScreen();
            new Screens.Credits(Game);
        }

        public void OpenOnline()
        {
            // Trial players get the purchase flow instead. Full players without online rights get
            // an error screen, and this screen is not popped.
            if (Game1.IsTrial())
            {
                Game1.ShowPurchaseScreen(ControlManager.ActiveMenuIndex);
            }
            else if (Game.CanPlayOnline())
            {
                Screens.ScreenStorage.PopScreen();
                new Screens.OnlineMenu(Game);
            }
            else
            {
                new GenericErrScreen(ControlManager.ActiveMenuIndex, "You need a gold account to play online");
            }
        }

        public void OpenPractice()
        {
            Screens.ScreenStorage.PopScreen();
            new PracticeMenu(Game);
        }

        public void OpenEditLevels()
        {
            Screens.ScreenStorage.PopScreen();

            new Screens.EditSelectionMenu(Game);
        }

        public override void Update(TimeTracker gameTime)
        {
            if (m_menu != null)
            {
                // The menu updates only once it is built, but the backdrop animates every frame.
                m_menu.Update(gameTime);
            }

            m_back.Update(gameTime);
        }
    }
}
