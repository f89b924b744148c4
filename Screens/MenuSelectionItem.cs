/*
 * Base for selectable menu entries: it carries the selection flag, the layout size and the action
 * to run, while each subclass supplies its own drawing and per-frame update.
 */
using Microsoft.Xna.Framework;
using Renderer;

namespace Screens
{
    public abstract class MenuSelectionItem
    {
        public bool IsActivated { get; set; }
        public Vector2 Size { get; set; }
        public MenuAction ActivationAction { get; set; }

        public abstract void Draw(TimeTracker gameTime, Vector2 pos);
        public abstract void Update(TimeTracker gameTime);
    }
}
