/*
 * Abstract base for menu entries: subclasses set the size, must handle input, and may override the
 * empty draw.
 */
using Microsoft.Xna.Framework;

namespace Menu
{
	public abstract class MenuItem
	{
		protected Vector2 m_size;

		public Vector2 Size
		{
			get
			{
				return this.m_size;
			}
		}

		public bool Disabled { get; set; }

		public abstract void HandleInput(TimeTracker gameTime);

		public virtual void Draw(Vector2 pos, TimeTracker gameTime)
		{
		}
	}
}
