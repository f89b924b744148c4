using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Renderer
{
    /// <summary>
    /// One image (or part of one) in the 2D layer. Draw only queues the sprite: it is rendered by
    /// SceneRenderer.RenderScene with the values its properties hold at that time, so a change
    /// made after Draw in the same frame still shows.
    /// </summary>
    public class SpriteInstance
    {
        /// <summary>
        /// Brightness of a sprite drawn with FlatColor off.
        /// </summary>
        const float SHADE = 0.5f;

        Texture2D m_texture;
        Rectangle m_source;
        float m_depth;

        public SpriteInstance(Texture2D texture, Rectangle source, Vector2 position, float depth)
        {
            m_texture = texture;
            m_source = source;
            m_depth = depth;
            Position = position;
            SurfaceScale = new Vector2(source.Width, source.Height);
            Color = Color.White;
            Alpha = 1.0f;
        }

        /// <summary>
        /// The centre of the sprite.
        /// </summary>
        public Vector2 Position { get; set; }

        /// <summary>
        /// The drawn size; the source rectangle's size until set.
        /// </summary>
        public Vector2 SurfaceScale { get; set; }

        /// <summary>
        /// The drawn width. Setting it sets the height too, keeping the source's aspect ratio.
        /// </summary>
        public float WidthScale
        {
            get { return SurfaceScale.X; }
            set { SurfaceScale = new Vector2(value, value * m_source.Height / m_source.Width); }
        }

        /// <summary>
        /// True draws the image's own colours (tinted by Color); false draws it shaded darker,
        /// as the block picker does for the blocks not chosen.
        /// </summary>
        public bool FlatColor { get; set; }

        public float Alpha { get; set; }

        public Color Color { get; set; }

        /// <summary>
        /// Clockwise on screen, in radians, about the centre.
        /// </summary>
        public float Rotation { get; set; }

        public Texture2D GetSpriteImage()
        {
            return m_texture;
        }

        public void Draw(TimeTracker gameTime)
        {
            SceneRenderer.QueueSprite(this, m_depth);
        }

        internal void Render(SpriteBatch batch)
        {
            Color c = Color * MathHelper.Clamp(Alpha, 0.0f, 1.0f);
            if (!FlatColor)
            {
                c = new Color((byte)(c.R * SHADE), (byte)(c.G * SHADE), (byte)(c.B * SHADE), c.A);
            }
            Vector2 size = new Vector2(m_source.Width, m_source.Height);
            batch.Draw(m_texture, Position, m_source, c, Rotation, size / 2.0f, SurfaceScale / size,
                SpriteEffects.None, 0.0f);
        }
    }
}
