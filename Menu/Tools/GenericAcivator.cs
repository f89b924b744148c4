/*
 * Provides menu items that connect gamepad buttons to parameterless callbacks. Two of the item
 * types can also draw a button icon followed by a text label. GenericAcivator fires a callback on
 * the frame a button is pressed, GenericHeldAcivator fires it on every input pass while the button
 * is held, and GenericReleaseAcivator fires whenever its button is not held. The multi-button
 * items keep three parallel lists: index x of the button list triggers index x of the callback
 * list, and index x of the sprite list is its icon. AddButton appends to all three lists together,
 * which keeps the lists aligned.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PixelAnimator3d;
using Renderer;

namespace Menu.Tools
{
    public class GenericAcivator : MenuItem
    {
        public delegate void PressActivator();
        private List<Buttons> button;
        private List<PressActivator> activator;
        /// <summary>
        /// Icons come from ButtonManager.GetButton and can be null; null entries are skipped when
        /// drawing.
        /// </summary>
        private List<SpriteInstance> m_spr;
        private string m_text;

        public GenericAcivator(Buttons b, PressActivator activate, string text, BUTTON_TYPES t)
        {
            m_text = text;
            m_spr = new List<SpriteInstance>();
            m_spr.Add(ButtonManager.GetButton(t));
            activator = new List<PressActivator>();
            activator.Add(activate);
            button = new List<Buttons>();
            button.Add(b);

            m_size = new Vector2(250, 30);
            // If the first button type has no icon, the item reports a zero size, so it takes up
            // no layout space.
            if (m_spr[0] == null)
                m_size = Vector2.Zero;
        }

        public void AddButton(Buttons b, PressActivator activate, BUTTON_TYPES t)
        {
            m_spr.Add(ButtonManager.GetButton(t));
            activator.Add(activate);
            button.Add(b);
        }

        /// <summary>
        /// Checks every registered button on each call. If two are pressed in the same frame, both
        /// callbacks run in list order.
        /// </summary>
        public override void HandleInput(TimeTracker gameTime)
        {
            for (int x = 0; x < button.Count; ++x)
            {
                if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, button[x]))
                {
                    activator[x]();
                }
            }
        }

        public override void Draw(Vector2 pos, TimeTracker gameTime)
        {
                // Lays out the icons left to right. Each drawn icon moves the pen right by its
                // WidthScale, so the label starts just after the last icon, and null icons use no
                // width.
                for (int x = 0; x < m_spr.Count; ++x)
                {
                    if (m_spr[x] != null)
                    {
                        m_spr[x].Position = pos + new Vector2(0, Size.Y / 2);
                        m_spr[x].Draw(gameTime);
                        pos += new Vector2(m_spr[x].WidthScale, 0);
                    }
                }
                // The label is hidden only when the single registered icon is missing, which
                // matches the zero-size case set in the constructor.
                if (m_spr.Count > 1 || m_spr[0] != null)
                {
                    SceneRenderer.DrawString(fonts.Daniel, m_text, pos, Color.Black, 1000);
                }
        }
    }

    public class GenericReleaseAcivator : MenuItem
    {
        public delegate void PressActivator();
        private Buttons button;
        private PressActivator activator;

        public GenericReleaseAcivator(Buttons b, PressActivator activate)
        {
            activator = activate;
            button = b;
        }
        public override void HandleInput(TimeTracker gameTime)
        {
            // Runs the callback on every input pass in which the button is not down, not just once
            // on release.
            if (!ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, button))
                activator();
        }
    }

    public class GenericHeldAcivator : MenuItem
    {
        public delegate void PressActivator();
        private List<Buttons> button;
        private List<PressActivator> activator;

        private List<SpriteInstance> m_spr;
        private string m_text;
        public GenericHeldAcivator(Buttons b, PressActivator activate, string text, BUTTON_TYPES t)
        {
            m_text = text;
            m_spr = new List<SpriteInstance>();
            activator = new List<PressActivator>();
            button = new List<Buttons>();
            m_spr.Add(ButtonManager.GetButton(t));
            activator.Add(activate);
            button.Add(b);

            m_size = new Vector2(250, 30);
            if (m_spr[0] == null)
                m_size = Vector2.Zero;
        }
        public void AddButton(Buttons b, PressActivator activate, BUTTON_TYPES t)
        {
            m_spr.Add(ButtonManager.GetButton(t));
            activator.Add(activate);
            button.Add(b);
        }
        public override void HandleInput(TimeTracker gameTime)
        {
            // Bounds the loop by the sprite list, which stays the same length as the button and
            // callback lists because every add goes to all three.
            for (int x = 0; x < m_spr.Count; ++x )
            {
                if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, button[x]))
                {
                    activator[x]();
                }
            }
        }

        public override void Draw(Vector2 pos, TimeTracker gameTime)
        {
            {
                for (int x = 0; x < m_spr.Count; ++x)
                {
                    if (m_spr != null && m_spr[x] != null)
                    {
                        m_spr[x].Position = pos + new Vector2(0, Size.Y / 2);
                        m_spr[x].Draw(gameTime);
                        pos += new Vector2(m_spr[x].WidthScale, 0);
                    }
                }
            
            // Unlike the press variant, this always draws the label, even when every icon is null.
            SceneRenderer.DrawString(fonts.Daniel, m_text, pos, Color.Black, 1000);
            }
        }
    }
}
