/*
 * A menu entry showing one centred line of text that grows while selected and shrinks back
 * afterwards. Size is recomputed from the current scale whenever the scale or the text changes, so
 * layout matches what is drawn.
 */
using Microsoft.Xna.Framework;
using Renderer;

namespace Screens
{
    public class BasicTextMenuItem : MenuSelectionItem
    {
        string m_text;
        float m_scale;

        public BasicTextMenuItem(string text,MenuAction action)
        {
            ActivationAction = action;
            m_text = text;
            m_scale = 0.6f;
            Size = (m_scale) * SceneRenderer.GetStringWidth(fonts.SmallText, m_text);
        }

        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            SceneRenderer.DrawStringCentered(fonts.SmallText, m_text, pos, Color.Black,
                new Vector2(m_scale,m_scale), 1000.0f);
        }

        public string Text
        {
            get
            {
                return m_text;
            }
            set
            {
                m_text = value;
                Size = (m_scale) * SceneRenderer.GetStringWidth(fonts.SmallText, m_text);
            }
        }

        /// <summary>
        /// Each update moves the scale by three times gameTime.FractionOfSecond, clamped between
        /// 0.6 and 1.0. With FractionOfSecond at 0.05, a newly activated item goes 0.6, 0.75, 0.9,
        /// 1.0.
        /// </summary>
        public override void Update(TimeTracker gameTime)
        {
            if (IsActivated)
            {
                if (m_scale < 1.0f)
                {
                    m_scale += gameTime.FractionOfSecond * 3f;
                    if (m_scale > 1.0f)
                    {
                        m_scale = 1.0f;
                    }
                    Size = (m_scale) * SceneRenderer.GetStringWidth(fonts.SmallText, m_text);
                }
                return;
            }
            else if (m_scale > 0.6f)
            {
                m_scale -= gameTime.FractionOfSecond * 3f;
                if (m_scale < 0.6f)
                {
                    m_scale = 0.6f;
                }
                Size = (m_scale) * SceneRenderer.GetStringWidth(fonts.SmallText, m_text);
                return;
            }
        }
    }
}
