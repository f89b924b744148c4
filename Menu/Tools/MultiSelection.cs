/*
 * Menu block that lists several options, one 30-pixel line each. A cursor moves inside the list,
 * and the selected index is stored separately. Pressing activate copies the cursor into the
 * selection and passes that index to the callback. Up or down hands focus to the neighbouring item
 * only once the cursor is already on the first or last line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Renderer;

namespace Menu.Tools
{
    public class MultiSelection : SelMenuItem
    {
        public delegate void ChangeAction(int index);

        ChangeAction m_activate;
        List<string> m_text;
        int m_iSelected;
        SpriteInstance m_spr;
        SpriteInstance m_spr2;
        int m_iCursorPos;

        public MultiSelection(List<string> text, ChangeAction activate)
            : base()
        {
            m_activate = activate;
            
            m_text = text;
            m_iCursorPos = 0;


            // The item's height grows with the option count: 4 options give 120.
            Height = m_text.Count * 30;
            // Option 0 starts out selected, but the callback is not called until the user presses
            // activate.
            m_iSelected = 0;

            m_spr = TextureContainer.GetSprite(@"images/whitesquare", Vector2.Zero, -10f);
            m_spr.Alpha = 0.5f;
            m_spr.Color = Color.Red;
            m_spr2 = TextureContainer.GetSprite(@"images/whitesquare", Vector2.Zero, -10f);
            m_spr2.Color = Color.Black;
            m_spr2.Alpha = 0.3f;

            
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                m_iSelected = m_iCursorPos;
                if (m_iSelected == m_text.Count)
                    m_iSelected = 0;

                m_activate(m_iSelected);
                
            }
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                m_iCursorPos++;
                if (m_iCursorPos >= m_text.Count)
                {
                    m_iCursorPos = m_text.Count - 1;
                    MoveDown = true;
                }
            }
            else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                m_iCursorPos--;
                if (m_iCursorPos < 0)
                {
                    m_iCursorPos = 0;
                    MoveUp = true;
                }
            }
        }

        public override void Draw(TimeTracker gameTime, Microsoft.Xna.Framework.Vector2 pos)
        {
            // The cursor bar (black) is drawn before the selection bar (red), so when both are on
            // the same line the red bar covers the black one. pos moves down 30 for each line.
            for (int i = 0; i < m_text.Count; i++)
            {
                if (IsInside && i == m_iCursorPos)
                {
                    m_spr2.SurfaceScale = new Vector2(200,  30);

                    m_spr2.Position = pos + m_spr.SurfaceScale / 2;
                    m_spr2.Draw(gameTime);
                }
                if (i == m_iSelected)
                {
                    m_spr.SurfaceScale = new Vector2(200, 30);

                    m_spr.Position = pos + m_spr.SurfaceScale/2;
                    m_spr.Draw(gameTime);
                }

                SceneRenderer.DrawString(fonts.SmallFixed, m_text[i], pos, Color.Black, 1000f);
                pos += new Vector2(0, 30);
            }
        }

    }
}
