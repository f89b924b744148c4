/*
 * Draws an animated menu backdrop: two flat sprites and a 26 by 14 grid of cubes, each bobbing
 * along z on its own sine wave and drawn through one instancing handler. The constructor gives
 * every cube a random phase and speed. Update advances those and rebuilds the instance list, and
 * Draw renders the sprites, then the cubes from a fixed camera above the middle of the grid.
 * SetState saves the global GeometricPrimitive lighting and puts in the backdrop's own, and
 * RestoreState puts the saved values back.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Primitives3D;
using Renderer;

namespace Screens
{
    public class BackdropCubes
    {
        /// <summary>
        /// That makes 364 cubes; every per-cube array is indexed as x + y * WIDTH.
        /// </summary>
        const int WIDTH = 26, HEIGHT = 14;

        SpriteInstance m_bg, m_bg2;

        Matrix[] m_blockInsts;
        /// <summary>
        /// Per cube: the current sine phase, and the rate that is multiplied by FractionOfSecond to
        /// advance it in each Update.
        /// </summary>
        float[] m_timers, m_speeds;

        Renderer3D.ShapeInstanceHandler m_shapeInstancer;
        GraphicsDevice m_device;

        /// <summary>
        /// Lighting values saved by SetState for RestoreState to put back.
        /// </summary>
        Color m_PreservedAmbient;
        int m_PreservedDiffPower, m_PreservedSpecPow, m_PreservedSpecIntensity, m_PreservedRenderStyle;
        Color m_PreservedLightColor;

        public BackdropCubes(GraphicsDevice device)
        {
            m_bg = Renderer.TextureContainer.GetSprite("images/menuBg", new Vector2(0, 0), 10.0f);
            m_bg.SurfaceScale = new Vector2(1000, 600);
            m_bg.FlatColor = true;

            m_bg2 = Renderer.TextureContainer.GetSprite("images/backdrop", new Vector2(0, 0), 9.0f);
            m_bg2.FlatColor = true;
            // The width follows the screen height at a 1280:720 ratio: a 720-high screen gives
            // 1280, and a 768-high one gives about 1365.
            m_bg2.WidthScale = 1280.0f * Renderer.SceneRenderer.GetScreenDim().Y / 720.0f;

            m_device = device;

            CubePrimitive cube = new CubePrimitive(m_device, 1, 2);
            m_shapeInstancer = new Renderer3D.ShapeInstanceHandler(0, cube);
            m_blockInsts = new Matrix[WIDTH * HEIGHT];
            m_timers = new float[WIDTH * HEIGHT];

            // SetState runs in the constructor, so the global lighting is the backdrop's from
            // creation until RestoreState is called.
            SetState();

            m_speeds = new float[WIDTH * HEIGHT];
            for (int x = 0; x < WIDTH; x++)
            {
                for (int y = 0; y < HEIGHT; y++)
                {
                    // Speeds fall between 1 and 4 and phases anywhere within one full turn, so
                    // neighbouring cubes do not move together.
                    m_speeds[x + y * WIDTH] = RandomGen.GetRand(1.0f, 4.0f);
                    m_timers[x + y * WIDTH] = RandomGen.GetRand(0.0f, MathHelper.TwoPi);
                    // z starts at 0.5 times the sine of the phase, so every cube sits between -0.5
                    // and 0.5.
                    m_blockInsts[x + y * WIDTH] = Matrix.CreateTranslation(x, y, 0.5f * (float)Math.Sin(m_timers[x + y * WIDTH]));
                    m_shapeInstancer.AddRegisteredShape(m_blockInsts[x + y * WIDTH]);
                }
            }
        }

        /// <summary>
        /// Meaningful only after SetState. Each SetState overwrites the saved values, so a second
        /// SetState without a RestoreState in between would save the backdrop values themselves.
        /// </summary>
        public void RestoreState()
        {
            Primitives3D.GeometricPrimitive.AmbientColor = m_PreservedAmbient;
            Primitives3D.GeometricPrimitive.DiffusePower = m_PreservedDiffPower;
            Primitives3D.GeometricPrimitive.SpecularPow = m_PreservedSpecPow;
            Primitives3D.GeometricPrimitive.SpecularIntensity = m_PreservedSpecIntensity;
            Primitives3D.GeometricPrimitive.RenderStyle = m_PreservedRenderStyle;
            Primitives3D.GeometricPrimitive.LightColor = m_PreservedLightColor;
        }

        public void SetState()
        {
            m_PreservedAmbient = Primitives3D.GeometricPrimitive.AmbientColor;
            m_PreservedDiffPower = Primitives3D.GeometricPrimitive.DiffusePower;
            m_PreservedSpecPow = Primitives3D.GeometricPrimitive.SpecularPow;
            m_PreservedSpecIntensity = Primitives3D.GeometricPrimitive.SpecularIntensity;
            m_PreservedRenderStyle = Primitives3D.GeometricPrimitive.RenderStyle;
            m_PreservedLightColor = Primitives3D.GeometricPrimitive.LightColor;

            Primitives3D.GeometricPrimitive.AmbientColor = Color.DarkBlue;
            Primitives3D.GeometricPrimitive.DiffusePower = 10;
            Primitives3D.GeometricPrimitive.SpecularPow = 1;
            Primitives3D.GeometricPrimitive.SpecularIntensity = 5;
            Primitives3D.GeometricPrimitive.RenderStyle = 9;
            Primitives3D.GeometricPrimitive.LightColor = Color.LightGoldenrodYellow;
        }

        public void Update(TimeTracker gameTime)
        {
            // The instance list is rebuilt from scratch because Matrix is a struct: the handler
            // received copies, and those do not see the changes made below.
            m_shapeInstancer.ClearList();
            for (int i = 0; i < m_blockInsts.Length; i++)
            {
                m_timers[i] += m_speeds[i] * gameTime.FractionOfSecond;
                // M43 is the z translation in XNA's row-vector matrices, so only the height
                // changes and x and y stay at the grid cell.
                m_blockInsts[i].M43 = 0.5f * (float)Math.Sin(m_timers[i]);
                m_shapeInstancer.AddRegisteredShape(m_blockInsts[i]);
            }
        }

        public void Draw(TimeTracker gameTime)
        {
            m_bg.Draw(gameTime);
            m_bg2.Draw(gameTime);

            // WIDTH / 2 and HEIGHT / 2 are integer divisions giving 13 and 7, so the camera sits 6
            // units above (13, 7, 0) and looks straight at it with a 90-degree field of view.
            Vector3 cameraPos = new Vector3(WIDTH / 2, HEIGHT / 2, 6);
            Matrix view = Matrix.CreateLookAt(cameraPos, new Vector3(WIDTH / 2, HEIGHT / 2, 0), Vector3.Up);
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, m_device.Viewport.AspectRatio, 1f, 10000f);
            // Opaque blending and default depth testing are set after the sprite draws, so the
            // cubes depth-test against each other whatever states the sprites left behind.
            m_device.BlendState = BlendState.Opaque;
            m_device.DepthStencilState = DepthStencilState.Default;
            m_shapeInstancer.Draw(view, projection, cameraPos);
        }
    }
}
