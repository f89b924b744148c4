/*
 * Lays out a vertical list of MenuItem entries on a flat background panel near the top-left of the
 * screen, with an optional title box above it. Disabled items get no input, take no space and are
 * not drawn. SetRenderScale sizes both panels from the enabled items and the title. It must run
 * again after items are added, enabled or disabled, or the panel keeps its old size.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Renderer;
using Microsoft.Xna.Framework.Graphics;

namespace Menu
{
    public class MenuContainer
    {
        List<MenuItem> m_menuItems;
        SpriteInstance m_spr;
        SpriteInstance m_spr2;
        string m_title;

        public MenuContainer(string title)
        {
            m_title = title;
            m_spr = TextureContainer.GetSprite("images/menuBg",
                        new Vector2(-300, -200), 100.0f);
            m_spr.FlatColor = true;
            m_menuItems = new List<MenuItem>();
            m_spr2 = TextureContainer.GetSprite("images/menuBg",
                        new Vector2(-300, -200), 100.0f);
            m_spr2.FlatColor = true;
        }

        public void AddItem(MenuItem item)
        {
            m_menuItems.Add(item);
        }
        public void Disable(int index)
        {
            m_menuItems[index].Disabled = true;
        }

        public void Enable(int index)
        {
            m_menuItems[index].Disabled = false;
        }

        /// <summary>
        /// Width is the widest enabled item plus 70 and height is the sum of enabled item heights:
        /// items of 200x40 and 150x60 give a 270x100 panel. The title box is the measured title
        /// width plus 30, by 50.
        /// </summary>
        public void SetRenderScale()
        {
            Vector2 largestSize = new Vector2();
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                if (m_menuItems[i].Disabled)
                {
                    continue;
                }
                if (largestSize.X < m_menuItems[i].Size.X)
                {
                    largestSize.X = m_menuItems[i].Size.X;
                }
                largestSize.Y += m_menuItems[i].Size.Y;
            }
            m_spr.SurfaceScale = largestSize + new Vector2(70, 0);
            if (m_title != null)
            {
                m_spr2.SurfaceScale = new Vector2(Renderer.SceneRenderer.GetStringWidth(Renderer.fonts.SmallText,
                    m_title).X + 30.0f, 50);
            }
        }

        public void HandleInput(TimeTracker gameTime)
        {
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                if (!m_menuItems[i].Disabled)
                {
                    m_menuItems[i].HandleInput(gameTime);
                }
            }
        }

        public void Draw(TimeTracker gameTime)
        {
            m_spr.Draw(gameTime);
            // Anchors the panel near the top-left: its position is 40% of the screen size left of
            // and above the centre, moved back by half its own size.
            m_spr.Position = new Vector2(-SceneRenderer.GetScreenDim().X*0.4f + m_spr.WidthScale / 2.0f,
                -Renderer.SceneRenderer.GetScreenDim().Y*0.4f + m_spr.SurfaceScale.Y / 2.0f);
            if (m_title != null)
            {
                m_spr2.Draw(gameTime);
                m_spr2.Position = new Vector2(-SceneRenderer.GetScreenDim().X * 0.4f + m_spr2.WidthScale / 2.0f,
                    -Renderer.SceneRenderer.GetScreenDim().Y * 0.4f + m_spr2.SurfaceScale.Y / 2.0f);
                Renderer.SceneRenderer.DrawStringCentered(Renderer.fonts.SmallText,
                    m_title, m_spr2.Position, Color.Black, 1000.0f);
                // With a title, the item panel moves down by the title box height so the two boxes
                // do not overlap.
                m_spr.Position += new Vector2(0, m_spr2.SurfaceScale.Y);
            }
            // Items start at the panel's top-left corner, indented 30 units, and each enabled item
            // moves the next one down by its own height.
            Vector2 drawPos = m_spr.Position - m_spr.SurfaceScale / 2.0f + new Vector2(30, 0);
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                if (!m_menuItems[i].Disabled)
                {
                    m_menuItems[i].Draw(drawPos, gameTime);
                    drawPos += new Vector2(0, m_menuItems[i].Size.Y);
                }
            }
        }
    }
}
