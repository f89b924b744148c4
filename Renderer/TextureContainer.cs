using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Renderer
{
    /// <summary>
    /// Loads images by name ("images/title" reads Content/images/title.png) and keeps one texture
    /// per name. Colours are premultiplied by alpha on load, as the 2D layer blends that way.
    /// </summary>
    public static class TextureContainer
    {
        static GraphicsDevice m_device;
        static ContentManager m_content;
        static Dictionary<string, Texture2D> m_textures;

        public static void Initialize(GraphicsDevice device, ContentManager content)
        {
            m_device = device;
            m_content = content;
            m_textures = new Dictionary<string, Texture2D>();
        }

        public static Texture2D GetTexture(string name)
        {
            Texture2D tex;
            if (!m_textures.TryGetValue(name, out tex))
            {
                using (Stream stream = TitleContainer.OpenStream(Path.Combine(m_content.RootDirectory, name + ".png")))
                {
                    tex = Texture2D.FromStream(m_device, stream, DefaultColorProcessors.PremultiplyAlpha);
                }
                m_textures.Add(name, tex);
            }
            return tex;
        }

        /// <summary>
        /// The whole image at (0, 0) on the default depth.
        /// </summary>
        public static SpriteInstance GetSprite(string name)
        {
            return GetSprite(name, Vector2.Zero, SceneRenderer.DEFAULT_DEPTH);
        }

        public static SpriteInstance GetSprite(string name, Vector2 pos, float depth)
        {
            Texture2D tex = GetTexture(name);
            return new SpriteInstance(tex, tex.Bounds, pos, depth);
        }

        /// <summary>
        /// A sprite showing only the source rectangle of the image, e.g. one tile of an atlas.
        /// </summary>
        public static SpriteInstance GetSprite(string name, Rectangle source, Vector2 pos, float depth)
        {
            return new SpriteInstance(GetTexture(name), source, pos, depth);
        }
    }
}
