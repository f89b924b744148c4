/*
 * A menu entry drawing a sprite with several lines of text to its right, the text growing while
 * the entry is selected. Its Size stays fixed at 900 wide by the sprite height plus 40, whatever
 * the scale.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Renderer;

namespace Screens
{
    public class ImageDescriptionItem : MenuSelectionItem
    {
        SpriteInstance m_spr;
        List<string> m_text;
        float m_scale, m_maxScale;

        public ImageDescriptionItem(SpriteInstance spr, List<string> text, MenuAction action)
        {
            ActivationAction = action;
            m_spr = spr;
            m_text = text;
            m_scale = 0.6f;
            Size = new Vector2(900, m_spr.SurfaceScale.Y + 40);
            m_maxScale = 0.85f;
        }

        public List<string> Text
        {
            get
            {
                return m_text;
            }
        }

        /// <summary>
        /// The sprite is placed 340 units left of the given position. Lines start at the sprite's
        /// top, 50 units right of its edge. Line i is lowered by 5·i plus the scale times i·(sprite
        /// height / line count + 1), so a 100-high sprite with four lines at scale 0.6 gives a
        /// 20.6-unit step.
        /// </summary>
        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            m_spr.Position = pos + new Vector2(-340, 0);
            m_spr.Draw(gameTime);
            Color c = Color.Black;
            for (int i = 0; i < m_text.Count; i++)
            {
                Vector2 linePos = m_spr.Position + new Vector2(m_spr.SurfaceScale.X / 2.0f +50.0f, (i*5 -m_spr.SurfaceScale.Y / 2.0f)) + (m_scale * new Vector2(0.0f, (i * (m_spr.SurfaceScale.Y / m_text.Count + 1.0f))));
                SceneRenderer.DrawString(fonts.SmallText, m_text[i], linePos, c, new Vector2(m_scale, m_scale), 1000.0f);
            }
        }

        /// <summary>
        /// The scale rises by three times FractionOfSecond but is clamped at m_maxScale (0.85),
        /// below the 1.0 the guard tests. While active it is therefore raised and clamped back on
        /// every update; once deactivated it falls back to 0.6.
        /// </summary>
        public override void Update(TimeTracker gameTime)
        {
            if (IsActivated )
            {
                if (m_scale < 1.0f)
                {
                    m_scale += gameTime.FractionOfSecond * 3f;
                    if (m_scale > m_maxScale)
                    {
                        m_scale = m_maxScale;
                    }
                    Size = new Vector2(900, m_spr.SurfaceScale.Y + 40);
                }
                return;
            }
            else if(m_scale > 0.6f)
            {
                m_scale -= gameTime.FractionOfSecond * 3f;
                if (m_scale < 0.6f)
                {
                    m_scale = 0.6f;
                }
                Size = new Vector2(900, m_spr.SurfaceScale.Y + 40);
            }
        }
    }
}
