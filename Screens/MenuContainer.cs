/*
 * Vertical list of menu items with one selected entry. The selected item is marked IsActivated,
 * and every selection change clears the old flag before setting the new one. HandleInput moves the
 * selection with wrap-around and plays a click, or runs the selected item's action. Update updates
 * each item and drops the purchase entry once the game is no longer a trial. Draw stacks the items
 * downward from the camera position plus Offset, scrolling when ScrollStartIndex is set.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Screens
{
    public class MenuContainer
    {
        List<MenuSelectionItem> m_menuItems;
        int m_iSelected;
        Vector2 m_offset;
        SoundEffect m_up;
        SoundEffect m_down;

        public MenuContainer()
        {
            m_up = SoundManager.GetSoundEffect("sounds/click2");
            m_down = SoundManager.GetSoundEffect("sounds/click3");
            m_offset = new Vector2(0, -200);
            m_menuItems = new List<MenuSelectionItem>();
            m_iSelected = 0;
        }

        public void AddItem(MenuSelectionItem item)
        {
            m_menuItems.Add(item);
            // The first item added becomes selected, matching m_iSelected starting at 0.
            if (m_menuItems.Count == 1)
            {
                m_menuItems[0].IsActivated = true;
            }
        }

        public int NumItems
        {
            get { return m_menuItems.Count; }
        }

        public Vector2 Offset
        {
            set
            {
                m_offset = value;
            }
            get
            {
                return m_offset;
            }
        }

        /// <summary>
        /// A value of -1 disables scrolling. Otherwise, once the selection passes this row, it is
        /// kept on this row.
        /// </summary>
        public int ScrollStartIndex = -1;
        /// <summary>
        /// Caps how many rows Draw shows.
        /// </summary>
        public int MaxDraw = 1000;

        public void Purchase()
        {
            Game1.ShowPurchaseScreen(ControlManager.ActiveMenuIndex);
        }

        public void AddPurchase(string s)
        {
            AddItem(new BasicTextMenuItem(s, Purchase));
        }

        public void Update(TimeTracker gameTime)
        {
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                m_menuItems[i].Update(gameTime);
                // Delegate equality matches items created by AddPurchase on this container, since
                // those compare equal on both target and method.
                if (m_menuItems[i].ActivationAction == Purchase && !Game1.IsTrial())
                {
                    // Removing an item shifts the indices, so the selection resets to the first
                    // item and the loop stops at once instead of running on over the changed list.
                    m_menuItems[m_iSelected].IsActivated = false;
                    m_iSelected = 0;
                    m_menuItems.RemoveAt(i);
                    m_menuItems[m_iSelected].IsActivated = true;
                    break;
                }
            }
        }

        public int ActiveIndex
        {
            get { return m_iSelected; }
            set 
            { 
                m_menuItems[m_iSelected].IsActivated = false;
                m_iSelected = value; 
                m_menuItems[m_iSelected].IsActivated = true;
            }
        }

        public MenuSelectionItem GetItem(int index)
        {
            return m_menuItems[index];
        }

        public void Draw(TimeTracker gameTime)
        {

            Vector2 pos = Renderer.SceneRenderer.GetCameraPosition() + m_offset;

            int startIndex = 0;
            if (ScrollStartIndex >= 0 && m_iSelected > ScrollStartIndex)
            {
                // With ScrollStartIndex 3 and item 5 selected, drawing starts at item 2, so item 5
                // sits on row 3.
                startIndex = m_iSelected - ScrollStartIndex;
            }

            for (int i = 0; i < Math.Min(MaxDraw,m_menuItems.Count - startIndex); i++)
            {
                m_menuItems[i + startIndex].Draw(gameTime, pos);
                // Each row moves down by the height of the item just drawn.
                pos += new Vector2(0, m_menuItems[i + startIndex].Size.Y);
            }

        }

        public void HandleInput(TimeTracker gameTime)
        {
            // The branches are exclusive, so only one press is handled per call, with down checked
            // first.
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].IsActivated = false;
                m_iSelected++;
                if (m_iSelected >= m_menuItems.Count) m_iSelected = 0;
                m_menuItems[m_iSelected].IsActivated = true;
                SoundManager.AddSoundToPlay(m_down, 1f);
            }
            else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].IsActivated = false;
                m_iSelected--;
                if (m_iSelected < 0) m_iSelected = m_menuItems.Count - 1;
                m_menuItems[m_iSelected].IsActivated = true;
                SoundManager.AddSoundToPlay(m_up, 1f);
            }
            else if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].ActivationAction();
            }
        }

        
    }
}
