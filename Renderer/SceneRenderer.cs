using System.Collections.Generic;
using System.IO;
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Renderer
{
    /// <summary>
    /// The 2D layer. Sprites and strings are queued during the frame and drawn by RenderScene over
    /// whatever 3D the screens drew, in order of depth: higher depth in front, equal depths in the
    /// order they were queued. (0, 0) is the screen centre, y points down, and the camera offsets
    /// everything queued.
    /// </summary>
    public static class SceneRenderer
    {
        /// <summary>
        /// Depth of sprites and strings queued without one: the layer most menu text uses.
        /// </summary>
        public const float DEFAULT_DEPTH = 1000.0f;

        const string FONT_DIR = "/usr/share/fonts/truetype/dejavu/";

        /// <summary>
        /// Face and pixel size of each fonts value, in enum order.
        /// </summary>
        static readonly string[] m_fontFiles =
        {
            "DejaVuSans.ttf",           // SmallText: menus, 50 px rows in the score table
            "DejaVuSans.ttf",           // Gamefont: lobby, 40 px rows
            "DejaVuSansMono.ttf",       // SmallFixed: nested menu items, 30 px rows
            "DejaVuSans-Bold.ttf",      // Xirod45: credits, 50 px rows
            "DejaVuSans-Bold.ttf",      // Menu: loading and progress lines
            "DejaVuSans.ttf",           // Daniel: button hint labels, 30 px rows
            "DejaVuSans-Bold.ttf",      // pericles_med: loading line
            "DejaVuSans.ttf",           // Font: status lines, 30 px rows
            "DejaVuSans-Bold.ttf"       // Big: loading line
        };
        static readonly float[] m_fontSizes = { 40, 28, 20, 36, 40, 22, 32, 22, 64 };

        class QueuedItem
        {
            public SpriteInstance Sprite;
            public DynamicSpriteFont Font;
            public string Text;
            public Vector2 Position;
            public Vector2 Scale;
            public Color Color;
            public float Depth;
            public int Order;
        }

        static GraphicsDevice m_device;
        static SpriteBatch m_batch;
        static DynamicSpriteFont[] m_fonts;
        static List<QueuedItem> m_queue;
        static Vector2 m_screenDim;
        static Vector2 m_cameraPos;
        static float m_cameraRot;
        static float m_cameraZoom;
        static int m_effectMode;

        /// <summary>
        /// The colour the frame is cleared to; Game1 clears to sky blue.
        /// </summary>
        public static Color ClearColor = Color.SkyBlue;

        public static void Initialize(GraphicsDevice device, ContentManager content)
        {
            m_device = device;
            m_batch = new SpriteBatch(device);
            m_queue = new List<QueuedItem>();
            m_cameraZoom = 1.0f;
            ReadScreenDim();

            Dictionary<string, FontSystem> systems = new Dictionary<string, FontSystem>();
            m_fonts = new DynamicSpriteFont[m_fontFiles.Length];
            for (int i = 0; i < m_fontFiles.Length; i++)
            {
                FontSystem system;
                if (!systems.TryGetValue(m_fontFiles[i], out system))
                {
                    system = new FontSystem();
                    system.AddFont(File.ReadAllBytes(FONT_DIR + m_fontFiles[i]));
                    systems.Add(m_fontFiles[i], system);
                }
                m_fonts[i] = system.GetFont(m_fontSizes[i]);
            }
        }

        /// <summary>
        /// Picks up a change of the back buffer's size.
        /// </summary>
        public static void Update(TimeTracker gameTime)
        {
            ReadScreenDim();
        }

        static void ReadScreenDim()
        {
            m_screenDim = new Vector2(m_device.PresentationParameters.BackBufferWidth,
                m_device.PresentationParameters.BackBufferHeight);
        }

        public static GraphicsDevice GetGraphicsDevice()
        {
            return m_device;
        }

        public static Vector2 GetScreenDim()
        {
            return m_screenDim;
        }

        public static Vector2 GetCameraPosition()
        {
            return m_cameraPos;
        }

        /// <summary>
        /// Sets the 2D camera for this frame's RenderScene: the point shown at the screen centre,
        /// its rotation (radians) and zoom (1 is one unit per pixel).
        /// </summary>
        public static void MoveCamera(Vector2 pos, float rot, float zoom)
        {
            m_cameraPos = pos;
            m_cameraRot = rot;
            m_cameraZoom = zoom;
        }

        public static int GetEffectMode()
        {
            return m_effectMode;
        }

        /// <summary>
        /// Only mode 0, plain sprites, exists; the mode is kept for the callers that pass it back.
        /// </summary>
        public static void SetEffect(int mode)
        {
            m_effectMode = mode;
        }

        public static Vector2 GetStringWidth(fonts font, string s)
        {
            return m_fonts[(int)font].MeasureString(s);
        }

        /// <summary>
        /// Queues s with its top-left corner at pos.
        /// </summary>
        public static void DrawString(fonts font, string s, Vector2 pos, Color color, float depth)
        {
            DrawString(font, s, pos, color, Vector2.One, depth);
        }

        public static void DrawString(fonts font, string s, Vector2 pos, Color color, Vector2 scale, float depth)
        {
            QueuedItem item = new QueuedItem();
            item.Font = m_fonts[(int)font];
            item.Text = s;
            item.Position = pos;
            item.Scale = scale;
            item.Color = color;
            Queue(item, depth);
        }

        /// <summary>
        /// Queues s with the centre of its box at pos.
        /// </summary>
        public static void DrawStringCentered(fonts font, string s, Vector2 pos, Color color)
        {
            DrawStringCentered(font, s, pos, color, Vector2.One, DEFAULT_DEPTH);
        }

        public static void DrawStringCentered(fonts font, string s, Vector2 pos, Color color, float depth)
        {
            DrawStringCentered(font, s, pos, color, Vector2.One, depth);
        }

        public static void DrawStringCentered(fonts font, string s, Vector2 pos, Color color, Vector2 scale, float depth)
        {
            DrawString(font, s, pos - GetStringWidth(font, s) * scale / 2.0f, color, scale, depth);
        }

        internal static void QueueSprite(SpriteInstance sprite, float depth)
        {
            QueuedItem item = new QueuedItem();
            item.Sprite = sprite;
            Queue(item, depth);
        }

        static void Queue(QueuedItem item, float depth)
        {
            item.Depth = depth;
            item.Order = m_queue.Count;
            m_queue.Add(item);
        }

        /// <summary>
        /// Back to front; List.Sort is not stable, so equal depths keep the order they were queued in.
        /// </summary>
        static int CompareDepth(QueuedItem a, QueuedItem b)
        {
            if (a.Depth != b.Depth)
            {
                return a.Depth.CompareTo(b.Depth);
            }
            return a.Order.CompareTo(b.Order);
        }

        /// <summary>
        /// Draws what was queued this frame over the current image, back to front, then puts the
        /// device back in the states the 3D drawing expects.
        /// </summary>
        public static void RenderScene()
        {
            if (m_queue.Count == 0)
            {
                return;
            }

            m_queue.Sort(CompareDepth);

            Matrix transform = Matrix.CreateTranslation(-m_cameraPos.X, -m_cameraPos.Y, 0.0f) *
                Matrix.CreateRotationZ(-m_cameraRot) *
                Matrix.CreateScale(m_cameraZoom, m_cameraZoom, 1.0f) *
                Matrix.CreateTranslation(m_screenDim.X / 2.0f, m_screenDim.Y / 2.0f, 0.0f);

            m_batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp,
                DepthStencilState.None, RasterizerState.CullNone, null, transform);
            for (int i = 0; i < m_queue.Count; i++)
            {
                QueuedItem item = m_queue[i];
                if (item.Sprite != null)
                {
                    item.Sprite.Render(m_batch);
                }
                else
                {
                    m_batch.DrawString(item.Font, item.Text, item.Position, item.Color, 0.0f, Vector2.Zero, item.Scale);
                }
            }
            m_batch.End();

            m_device.BlendState = BlendState.Opaque;
            m_device.DepthStencilState = DepthStencilState.Default;
            m_device.RasterizerState = RasterizerState.CullCounterClockwise;
            m_device.SamplerStates[0] = SamplerState.LinearWrap;
        }

        /// <summary>
        /// The strings the last frame showed, back to front.
        /// </summary>
        public static List<string> LastFrameText = new List<string>();

        /// <summary>
        /// Ends the frame: the queue starts empty for the next one.
        /// </summary>
        public static void EndRendering()
        {
            LastFrameText = new List<string>();
            foreach (QueuedItem item in m_queue)
            {
                if (item.Text != null)
                {
                    LastFrameText.Add(item.Text);
                }
            }
            m_queue.Clear();
        }
    }
}
