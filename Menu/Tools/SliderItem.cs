/*
 * Menu row that changes a float while left or right is held and reports every change through the
 * callback. Each step scales with frame time and with how far the stick is pushed. The value is
 * clamped to the given range, and it is drawn 200 pixels to the right of the label.
 */
using Microsoft.Xna.Framework;
using Renderer;

namespace Menu.Tools
{
    public class SliderItem : SelMenuItem
    {

        public delegate void ChangeAction(float val);

        ChangeAction m_activate;
        string m_text;
        float m_fMinVal;
        float m_fMaxVal;
        float m_fChangeSpeed;
        float m_fCurPos;

        SpriteInstance m_spr;

        public SliderItem(string text, ChangeAction activate,
                          float minVal, float maxVal, 
                          float changeSpeed, float startPos)
            : base()
        {
            m_activate = activate;

            m_text = text;
            m_fMinVal = minVal;
            m_fMaxVal = maxVal;
            m_fChangeSpeed = changeSpeed;
            // startPos is stored as given. Only the side being moved toward is clamped, and only
            // when the value moves.
            m_fCurPos = startPos;
            
            Height = 30;
            m_spr = TextureContainer.GetSprite(@"images/whitesquare", Vector2.Zero, -10f);
            m_spr.Color = Color.Black;
            m_spr.Alpha = 0.3f;
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // Input of 0.3 or less is ignored. Left wins when both directions are held. Example:
            // changeSpeed 10, a 1/60 s frame and full left (1.0) lower the value by about 0.167; a
            // half push (0.5) lowers it by about 0.083.
            if (ControlManager.HoldingLeft(ControlManager.ActiveMenuIndex) > 0.3f)
            {
                m_fCurPos -= m_fChangeSpeed * gameTime.FractionOfSecond * 
                    ControlManager.HoldingLeft(ControlManager.ActiveMenuIndex);

                if (m_fCurPos < m_fMinVal)
                    m_fCurPos = m_fMinVal;

                // The callback runs on every frame the input is held, not once on release.
                m_activate(m_fCurPos);
            }
            else if (ControlManager.HoldingRight(ControlManager.ActiveMenuIndex) > 0.3f)
            {

                m_fCurPos += m_fChangeSpeed * gameTime.FractionOfSecond * 
                    ControlManager.HoldingRight(ControlManager.ActiveMenuIndex);

                if (m_fCurPos > m_fMaxVal)
                    m_fCurPos = m_fMaxVal;

                m_activate(m_fCurPos);
            }
            
            // Up and down are checked on their own, so moving focus works even while the value is
            // changing.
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
            if (IsInside)
            {
                m_spr.SurfaceScale = new Vector2(200, Height);

                m_spr.Position = pos + new Vector2(200, Height) / 2;
                m_spr.Draw(gameTime);
            }

            SceneRenderer.DrawString(fonts.SmallFixed, m_text, pos, Color.Black, 1000f);

            SceneRenderer.DrawString(fonts.SmallFixed, m_fCurPos.ToString(), pos + new Vector2(200, 0), Color.Black, 1000f);
        }
    }
}
