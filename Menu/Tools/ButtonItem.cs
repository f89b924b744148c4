/*
 * Menu row that shows a label and runs the supplied action when activate is pressed while the row
 * has input. Up or down presses set MoveUp or MoveDown so the container can move focus.
 */
using Microsoft.Xna.Framework;
using Renderer;

namespace Menu.Tools
{
    public class ButtonItem : SelMenuItem
    {

        public delegate void ButtonAction();

        ButtonAction m_activate;
        string m_text;
        SpriteInstance m_spr;

        public ButtonItem(string text, ButtonAction activate)
            : base()
        {
            m_activate = activate;

            m_text = text;
            Height = 30;
            m_spr = TextureContainer.GetSprite(@"images/whitesquare", Vector2.Zero, -10f);
            m_spr.Color = Color.Black;
            m_spr.Alpha = 0.3f;
            
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // Activation and movement are checked separately, so a single frame can both run the
            // action and request a move.
            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                m_activate();
            }

            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                MoveDown = true;
            }
            else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                MoveUp = true;
            }
        }

        public override void Draw(TimeTracker gameTime, Microsoft.Xna.Framework.Vector2 pos)
        {
            // The translucent bar is drawn only while the row has focus. The sprite is centred on
            // its position, so the position is the row's top-left plus half its 200 by Height
            // size.
            if (IsInside)
            {
                m_spr.SurfaceScale = new Vector2(200, Height);
                
                m_spr.Position = pos + new Vector2(200, Height) / 2;
                m_spr.Draw(gameTime);
            }

            SceneRenderer.DrawString(fonts.SmallFixed, m_text, pos, Color.Black, 1000f);
        }
    }
}
