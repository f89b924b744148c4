/*
 * Builds nested selectable menus. Each SelMenuItem reports its height and focus flags, and
 * SelItemContainer holds a list of items, stacks them vertically when drawing and routes input to
 * the one with focus. Focus moves between children through the MoveUp and MoveDown flags. A
 * container that runs off either end raises the same flag on itself so that its own parent moves
 * on, which lets containers nest. IsInside marks an item that currently holds focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Menu.Tools
{
    /// <summary>
    /// Height is what a container adds up to place the next item. An item sets MoveUp or MoveDown
    /// to ask its container to move focus, and the container clears the flag once it has moved.
    /// </summary>
    public abstract class SelMenuItem
    {
        public abstract void HandleInput(TimeTracker gameTime);
        public abstract void Draw(TimeTracker gameTime, Vector2 pos);

        public float Height { get; set; }

        public bool MoveUp { get; set; }

        public bool MoveDown { get; set; }

        public bool IsInside { get; set; }
    }

    public class SelItemContainer : SelMenuItem
    {
        List<SelMenuItem> m_HeldItems;
        /// <summary>
        /// Index of the focused child, kept within the list bounds.
        /// </summary>
        int m_iInnerIndex;

        public SelItemContainer()
        {
            m_HeldItems = new List<SelMenuItem>();
            m_iInnerIndex = 0;
            // 20 is only the starting height; Draw replaces it with the sum of the children's
            // heights.
            Height = 20;
        }

        public void AddItem(SelMenuItem m)
        {
            m_HeldItems.Add(m);
        }

        /// <summary>
        /// Returns the live list, so changes made through it skip RemoveItem's height and focus
        /// updates.
        /// </summary>
        public List<SelMenuItem> MenuItems
        {
            get
            {
                return m_HeldItems;
            }
        }

        public void RemoveItem(int index)
        {
            // The height is reduced before removal because the item is gone afterwards. An
            // out-of-range index throws. Focus stays within the items left.
            Height -= m_HeldItems[index].Height;
            m_HeldItems.RemoveAt(index);
            // For example, with three items and focus on index 2, removing one leaves focus at 1;
            // removing the only item leaves it at 0.
            m_iInnerIndex = Math.Max(0, Math.Min(m_iInnerIndex, m_HeldItems.Count - 1));
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // Once the container is entered, the focused child gets the input. The list must not
            // be empty here, since index m_iInnerIndex is read.
            if (IsInside)
            {
                m_HeldItems[m_iInnerIndex].IsInside = true;
                m_HeldItems[m_iInnerIndex].HandleInput(gameTime);

                // Focus moves only when the child has let go of it or asked to move, or B leaves.
                if (!m_HeldItems[m_iInnerIndex].IsInside || m_HeldItems[m_iInnerIndex].MoveDown || m_HeldItems[m_iInnerIndex].MoveUp || ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B))
                {
                    // Moving down past the last child keeps focus on it and raises this
                    // container's MoveDown. With three items and focus on 2, the index goes to 3,
                    // is clamped back to 2, and the parent moves on.
                    if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex) || m_HeldItems[m_iInnerIndex].MoveDown)
                    {
                        m_HeldItems[m_iInnerIndex].MoveDown = false;
                        m_HeldItems[m_iInnerIndex].IsInside = false;
                        m_iInnerIndex++;
                        if (m_iInnerIndex >= m_HeldItems.Count)
                        {
                            m_iInnerIndex = m_HeldItems.Count - 1;
                            MoveDown = true;
                        }
                    }
                    else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex) || m_HeldItems[m_iInnerIndex].MoveUp)
                    {
                        m_HeldItems[m_iInnerIndex].MoveUp = false;
                        m_HeldItems[m_iInnerIndex].IsInside = false;
                        m_iInnerIndex--;
                        // Moving above the first child clamps the index to 0 and raises this
                        // container's MoveUp for the parent.
                        if (m_iInnerIndex < 0)
                        {
                            m_iInnerIndex = 0;
                            MoveUp = true;
                        }
                    }

                    // B clears the child's focus, returns the index to the first child and hands
                    // focus back to the parent. It is tested after the moves, so a B press in the
                    // same frame as a move still leaves.
                    if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B))
                    {
                        m_HeldItems[m_iInnerIndex].IsInside = false;
                        m_iInnerIndex = 0;
                        IsInside = false;
                        return;
                    }
                }
            }
            else
            {
                if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
                {
                    IsInside = true;

                    // With a single child, the activating press is passed straight to that child
                    // in the same frame.
                    if (m_HeldItems.Count == 1)
                    {
                        m_HeldItems[m_iInnerIndex].HandleInput(gameTime);
                    }
                }
            }
        }

        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            float h = 0;
            for (int i = 0; i < m_HeldItems.Count; i++)
            {
                h += m_HeldItems[i].Height;
                m_HeldItems[i].Draw(gameTime, pos);
                // Each child is drawn at the running position, which then moves down by its
                // height. Heights 20 and 30 starting from (0, 0) put the second child at (0, 20)
                // and give a Height of 50.
                pos = pos + new Vector2(0, m_HeldItems[i].Height);
            }

            Height = h;
        }
    }
}
