/*
 * Draws geometric primitives, voxel shapes and chunk meshes into a small off-screen picture and
 * inspects both the pixels and the triangles the primitives build. PartsKit holds the shared
 * camera and the Shot helper, which renders into a 64×64 target and reads it back. It also has
 * reflection readers that rebuild a primitive's triangles from its private vertex and index
 * arrays. The three test classes use these helpers, with all GPU work inside the driver's Do
 * callback. PrimitivesTests covers drawing, mesh closure and winding, the static lighting settings
 * and tile coordinates; VoxelShapeTests covers shape edits, rotation, chunk meshing and face
 * hiding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Primitives3D;
using Renderer;
using Renderer3D;
using Xunit;

/// <summary>
/// What the parts tests share: pictures drawn into a render target on the game's device, and
/// the triangles a primitive handed to the GPU.
/// </summary>
static class PartsKit
{
    public static readonly Vector3 Eye = new Vector3(0, 0, 3);
    public static readonly Matrix View = Matrix.CreateLookAt(Eye, Vector3.Zero, Vector3.Up);
    /// <summary>
    /// A 45° field of view and square aspect: at the origin, 3 units away, half the picture spans
    /// 3·tan 22.5° ≈ 1.24 units. So x = ±0.8 lands near pixel 32 ± 0.8/1.24 × 32 ≈ 32 ± 21, i.e. 11
    /// and 52.
    /// </summary>
    public static readonly Matrix Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1, 0.1f, 100);
    public const int SIZE = 64;

    /// <summary>
    /// Draws into a black SIZE×SIZE picture (on the game thread) and hands back its pixels.
    /// </summary>
    public static Color[] Shot(Action draw)
    {
        GraphicsDevice d = SceneRenderer.GetGraphicsDevice();
        // A depth buffer is requested so the default depth state below can sort faces; the target
        // is disposed once its pixels are copied out.
        using (RenderTarget2D rt = new RenderTarget2D(d, SIZE, SIZE, false, SurfaceFormat.Color, DepthFormat.Depth24))
        {
            d.SetRenderTarget(rt);
            d.Clear(Color.Black);
            // Counter-clockwise triangles are culled, so only faces wound clockwise (XNA's front)
            // reach the picture; MeshesAreClosedAndFaceOutward checks the same winding.
            d.RasterizerState = RasterizerState.CullCounterClockwise;
            d.DepthStencilState = DepthStencilState.Default;
            draw();
            // The target is unbound before GetData, since XNA will not read a target that is still
            // set.
            d.SetRenderTarget(null);
            Color[] px = new Color[SIZE * SIZE];
            rt.GetData(px);
            return px;
        }
    }

    public static Color At(Color[] px, int x, int y)
    {
        // Row-major: the centre (32, 32) is index 32 + 32 × 64 = 2080.
        return px[x + y * SIZE];
    }

    public static int Lit(Color[] px)
    {
        // Counts non-black pixels; alpha plays no part.
        return px.Count(c => c.R + c.G + c.B > 0);
    }

    /// <summary>
    /// Three blocks in a row with one on top of the middle (a block's alpha is its type), meshed:
    /// block (x, y, z) centred on (x, y, z).
    /// </summary>
    public static ProcessedCubeShape FourBlocks(GraphicsDevice d)
    {
        // FillArea takes a start cell index and a count, x running fastest, so cells 0 to 2 are
        // the bottom row at y = 0; 5 is the block type.
        ShapeHoldingBigBox shape = new ShapeHoldingBigBox(3, 2, 1);
        shape.FillArea(0, 3, 5, Color.Orange);
        shape.SetBlock(1, 1, 0, 5, Color.Orange);
        return new ProcessedCubeShape(d, shape, Vector3.One);
    }

    static T Field<T>(GeometricPrimitive p, string name)
    {
        // The field is looked up on GeometricPrimitive itself, so each name must be declared on
        // that class.
        return (T)typeof(GeometricPrimitive).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p);
    }

    /// <summary>
    /// The triangles the primitive built, as corner triples (from whichever vertex list it filled).
    /// </summary>
    public static List<VertexPositionNormalTexture[]> Triangles(GeometricPrimitive p)
    {
        // A primitive fills either vertices or vertices2; a positive verticesCount selects the
        // first.
        bool first = Field<int>(p, "verticesCount") > 0;
        VertexPositionNormalTexture[] v = Field<VertexPositionNormalTexture[]>(p, first ? "vertices" : "vertices2");
        int[] idx = Field<int[]>(p, "indices");
        List<VertexPositionNormalTexture[]> tris = new List<VertexPositionNormalTexture[]>();
        // Only the first indicesCount indices are read, three per triangle, each index pointing
        // into the chosen vertex array.
        for (int i = 0; i < Field<int>(p, "indicesCount"); i += 3)
        {
            tris.Add(new[] { v[idx[i]], v[idx[i + 1]], v[idx[i + 2]] });
        }
        return tris;
    }

    public static GeometricPrimitive[] AllPrimitives(GraphicsDevice d)
    {
        return new GeometricPrimitive[] { new CubePrimitive(d, 1), new ConePrimitive(d), new CylinderPrimitive(d),
            new SpherePrimitive(d), new PillPrimitive(d), new InvertedCube(d, 10, 1) };
    }
}

public class PrimitivesTests
{
    GameDriver m_game = GameDriver.Shared;

    [Fact]
    public void EachPrimitiveDrawsAloneAndInstanced()
    {
        m_game.Do(() =>
        {
            GeometricPrimitive[] all = PartsKit.AllPrimitives(m_game.Game.GraphicsDevice);
            foreach (GeometricPrimitive p in all)
            {
                string name = p.GetType().Name;
                // The lone draw must light the centre; two copies at x = ±0.8 must light pixels 11
                // and 52 and leave the centre dark; a cleared handler must draw nothing.
                Color[] alone = PartsKit.Shot(() => p.Draw(Matrix.Identity, PartsKit.View, PartsKit.Projection, 9, PartsKit.Eye, false));
                ShapeInstanceHandler handler = new ShapeInstanceHandler(0, p);
                handler.AddRegisteredShape(Matrix.CreateTranslation(-0.8f, 0, 0));
                handler.AddRegisteredShape(Matrix.CreateTranslation(0.8f, 0, 0));
                Color[] two = PartsKit.Shot(() => handler.Draw(PartsKit.View, PartsKit.Projection, PartsKit.Eye));
                handler.ClearList();
                Color[] none = PartsKit.Shot(() => handler.Draw(PartsKit.View, PartsKit.Projection, PartsKit.Eye));

                Assert.True(PartsKit.At(alone, 32, 32) != Color.Black, name);
                Assert.Equal(0, PartsKit.Lit(none));
                if (p is InvertedCube)
                {
                    // Seen from inside, it fills the picture.
                    Assert.Equal(PartsKit.SIZE * PartsKit.SIZE, PartsKit.Lit(alone));
                    Assert.Equal(PartsKit.SIZE * PartsKit.SIZE, PartsKit.Lit(two));
                }
                else
                {
                    // Two copies, left and right of an empty middle.
                    Assert.True(PartsKit.At(two, 11, 32) != Color.Black, name);
                    Assert.True(PartsKit.At(two, 52, 32) != Color.Black, name);
                    Assert.True(PartsKit.At(two, 32, 32) == Color.Black, name);
                }
            }

            // Disposing one primitive leaves the effects they share to the others.
            all[0].Dispose();
            // The cone still draws after the cube is disposed.
            Assert.True(PartsKit.At(PartsKit.Shot(() => all[1].Draw(Matrix.Identity, PartsKit.View, PartsKit.Projection, 9, PartsKit.Eye, false)), 32, 32) != Color.Black);

            // A mesh rebuilt bigger after an instanced draw is drawn whole: one block at x = -1,
            // then a second at x = 0.
            BoxChunk chunk = new BoxChunk();
            chunk.SetBlock(0, 0, 0, new blockdata(1));
            ProcessedCubeShape mesh = new ProcessedCubeShape(m_game.Game.GraphicsDevice, chunk);
            ShapeInstanceHandler row = new ShapeInstanceHandler(0, mesh);
            row.AddRegisteredShape(Matrix.CreateTranslation(-1, 0, 0));
            Assert.Equal(Color.Black, PartsKit.At(PartsKit.Shot(() => row.Draw(PartsKit.View, PartsKit.Projection, PartsKit.Eye)), 32, 32));
            chunk.SetBlock(1, 0, 0, new blockdata(1));
            // The same ProcessedCubeShape is rebuilt in place, so the handler still holding it
            // draws the new block at world x = 0 over the centre.
            mesh.Init(m_game.Game.GraphicsDevice, chunk);
            Assert.NotEqual(Color.Black, PartsKit.At(PartsKit.Shot(() => row.Draw(PartsKit.View, PartsKit.Projection, PartsKit.Eye)), 32, 32));
        });
    }

    /// <summary>
    /// Every edge is shared by two triangles running it in opposite directions (no holes, one
    /// winding), and the winding is XNA's front face (clockwise) seen from outside: the inverted
    /// cube from inside.
    /// </summary>
    [Fact]
    public void MeshesAreClosedAndFaceOutward()
    {
        m_game.Do(() =>
        {
            List<GeometricPrimitive> all = PartsKit.AllPrimitives(m_game.Game.GraphicsDevice).ToList();
            // FourBlocks joins them to check a voxel mesh the same way.
            all.Add(PartsKit.FourBlocks(m_game.Game.GraphicsDevice));
            foreach (GeometricPrimitive p in all)
            {
                Dictionary<string, int> edges = new Dictionary<string, int>();
                float volume = 0;
                foreach (VertexPositionNormalTexture[] t in PartsKit.Triangles(p))
                {
                    Vector3 a = t[0].Position, b = t[1].Position, c = t[2].Position;
                    // Zero-area triangles add no volume and would pair an edge with itself, so
                    // they are skipped.
                    if (a == b || b == c || a == c)
                    {
                        continue;
                    }
                    // Summing a·(b × c)/6 gives the enclosed signed volume, positive when faces
                    // run counter-clockwise seen from outside. XNA's clockwise outward faces
                    // therefore give a negative sum, and the inverted cube, wound to be seen from
                    // inside, a positive one.
                    volume += Vector3.Dot(a, Vector3.Cross(b, c)) / 6;
                    for (int e = 0; e < 3; e++)
                    {
                        // Edges are keyed by position, not vertex index, because faces duplicate
                        // corners with their own normals; the key keeps direction, start then end.
                        string key = Key(t[e].Position) + Key(t[(e + 1) % 3].Position);
                        edges[key] = edges.GetValueOrDefault(key) + 1;
                    }
                }
                foreach (string key in edges.Keys)
                {
                    // Each directed edge must occur once and its reverse once, which the
                    // fixed-width key lets Substring build by swapping halves.
                    Assert.True(edges[key] == 1 && edges.ContainsKey(key.Substring(key.Length / 2) + key.Substring(0, key.Length / 2)),
                        p.GetType().Name + " edge " + key);
                }
                Assert.True(p is InvertedCube ? volume > 0 : volume < 0, p.GetType().Name);
            }
        });
    }

    static string Key(Vector3 v)
    {
        // Three decimals make slightly different floats at one corner match; each field is padded
        // to 7 characters, so each vertex key is 23 long.
        return string.Format("({0,7:F3}{1,7:F3}{2,7:F3})", v.X, v.Y, v.Z);
    }

    [Fact]
    public void LightingAndRenderStyleSettersReachBothEffects()
    {
        m_game.Do(() =>
        {
            // The settings are static and shared by every primitive, so they are saved here and
            // restored in finally.
            Color ambient = GeometricPrimitive.AmbientColor, light = GeometricPrimitive.LightColor;
            int diffuse = GeometricPrimitive.DiffusePower, style = GeometricPrimitive.RenderStyle;
            int pow = GeometricPrimitive.SpecularPow, intensity = GeometricPrimitive.SpecularIntensity;
            try
            {
                CubePrimitive cube = new CubePrimitive(m_game.Game.GraphicsDevice, 10);
                ShapeInstanceHandler handler = new ShapeInstanceHandler(0, cube);
                handler.AddRegisteredShape(Matrix.Identity);
                Func<Color[]> alone = () => PartsKit.Shot(() => cube.Draw(Matrix.Identity, PartsKit.View, PartsKit.Projection, 9, PartsKit.Eye, false));
                Func<Color[]> instanced = () => PartsKit.Shot(() => handler.Draw(PartsKit.View, PartsKit.Projection, PartsKit.Eye));

                // Right after InitEffect, every setting at its start (the setters skip equal
                // values), the effect's own starting values light the cube.
                GeometricPrimitive.AmbientColor = Color.Gray;
                GeometricPrimitive.LightColor = Color.Gray;
                GeometricPrimitive.DiffusePower = 6;
                GeometricPrimitive.RenderStyle = 0;
                GeometricPrimitive.SpecularPow = 15;
                GeometricPrimitive.SpecularIntensity = 10;
                // The game's effect is loaded first so it can be reinstalled below.
                Effect effect = m_game.Game.Content.Load<Effect>("InstancedModel");
                // A separate ContentManager loads a fresh copy of the effect, not the game's
                // cached one, for the start-value check.
                using (ContentManager content = new ContentManager(m_game.Game.Services, m_game.Game.Content.RootDirectory))
                {
                    GeometricPrimitive.InitEffect(content.Load<Effect>("InstancedModel"));
                    Color start = PartsKit.At(instanced(), 32, 32);
                    // The game's effect goes back before the assert, so a failure never leaves the
                    // fresh copy installed after the using disposes it.
                    GeometricPrimitive.InitEffect(effect);
                    Assert.Equal(Color.White, start);
                }

                // With specular and diffuse at zero only ambient red remains: a white square times
                // red gives (255, 0, 0).
                GeometricPrimitive.SpecularIntensity = 0;
                GeometricPrimitive.SpecularPow = 4;
                GeometricPrimitive.LightColor = Color.White;
                GeometricPrimitive.DiffusePower = 0;
                GeometricPrimitive.AmbientColor = Color.Red;
                // The instanced shading: white square × (ambient + diffuse), the light at the eye.
                Assert.Equal(new Color(255, 0, 0), PartsKit.At(instanced(), 32, 32));
                Color dimAlone = PartsKit.At(alone(), 32, 32);
                // A diffuse power of 10 with white light from the eye brings the instanced centre
                // to white, and the lone draw's green rises by more than 50.
                GeometricPrimitive.DiffusePower = 10;
                Assert.Equal(Color.White, PartsKit.At(instanced(), 32, 32));
                Color brightAlone = PartsKit.At(alone(), 32, 32);
                Assert.True(brightAlone.G > dimAlone.G + 50);
                // The highlight: white where the face looks at the light (at the eye), less aside.
                GeometricPrimitive.DiffusePower = 0;
                // Specular alone: full white where the face points at the eye, dimmer at (40, 40),
                // off the line of sight.
                GeometricPrimitive.SpecularIntensity = 10;
                Color[] shiny = instanced();
                Assert.Equal(Color.White, PartsKit.At(shiny, 32, 32));
                Assert.True(PartsKit.At(shiny, 32, 32).G > PartsKit.At(shiny, 40, 40).G);
                GeometricPrimitive.SpecularIntensity = 0;
                GeometricPrimitive.DiffusePower = 10;

                // Style 9 draws the tiles atlas: cube type 10 shows tile 10, not the white square.
                GeometricPrimitive.RenderStyle = 9;
                Color tile = PartsKit.At(instanced(), 32, 32);
                Assert.NotEqual(Color.White, tile);
                // The instanced centre must match the middle of tile 10 read straight from the
                // image.
                Assert.Equal(PartsKit.At(PartsKit.Shot(() => SampleTile(10)), 32, 32), tile);
                // The lone draw also changes when the style changes.
                Assert.NotEqual(brightAlone, PartsKit.At(alone(), 32, 32));
            }
            finally
            {
                GeometricPrimitive.AmbientColor = ambient;
                GeometricPrimitive.LightColor = light;
                GeometricPrimitive.DiffusePower = diffuse;
                GeometricPrimitive.RenderStyle = style;
                GeometricPrimitive.SpecularPow = pow;
                GeometricPrimitive.SpecularIntensity = intensity;
            }
        });
    }

    /// <summary>
    /// Fills the picture with the middle of tile b of the atlas, straight from the image.
    /// </summary>
    static void SampleTile(int b)
    {
        Texture2D tiles = TextureContainer.GetTexture("images/tiles");
        SpriteBatch batch = new SpriteBatch(SceneRenderer.GetGraphicsDevice());
        batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null);
        // For b = 10: x = (9 % 8) × 128 + 60 = 188 and y = (9 / 8) × 128 + 60 = 188, an 8×8 patch
        // from the middle of a 128-pixel tile, stretched over the picture with point sampling.
        batch.Draw(tiles, new Rectangle(0, 0, PartsKit.SIZE, PartsKit.SIZE), new Rectangle((b - 1) % 8 * 128 + 60, (b - 1) / 8 * 128 + 60, 8, 8), Color.White);
        batch.End();
    }

    /// <summary>
    /// Tile b (1-based) of the 8×8 atlas, inset 1/1024 on every edge, on the cube and on a level
    /// chunk's blocks; a shape's mesh always takes tile 63.
    /// </summary>
    [Fact]
    public void TextureCoordinatesPickTheBlockTypesTile()
    {
        m_game.Do(() =>
        {
            GraphicsDevice d = m_game.Game.GraphicsDevice;
            // 1, 10 and 64 are the atlas's first tile, one in its second row, and its last.
            foreach (byte b in new byte[] { 1, 10, 64 })
            {
                AssertTile(b, new CubePrimitive(d, 1, b));
                BoxChunk chunk = new BoxChunk();
                chunk.SetBlock(3, 4, 5, new blockdata(b));
                AssertTile(b, new ProcessedCubeShape(d, chunk));
            }
            // FourBlocks holds type 5 blocks yet must still show tile 63.
            AssertTile(63, PartsKit.FourBlocks(d));
        });
    }

    static void AssertTile(int b, GeometricPrimitive p)
    {
        // For b = 10: u0 = v0 = 1/8 + 1/1024 ≈ 0.12598, and u1 = v1 = 1/4 − 1/1024 ≈ 0.24902.
        float u0 = (b - 1) % 8 / 8f + 1 / 1024f, v0 = (b - 1) / 8 / 8f + 1 / 1024f, u1 = u0 + 1 / 8f - 2 / 1024f, v1 = v0 + 1 / 8f - 2 / 1024f;
        HashSet<Vector2> corners = new HashSet<Vector2>(PartsKit.Triangles(p).SelectMany(t => t).Select(v => v.TextureCoordinate));
        // Exactly four distinct coordinates means every face uses the same tile.
        Assert.Equal(4, corners.Count);
        foreach (Vector2 c in new[] { new Vector2(u0, v0), new Vector2(u0, v1), new Vector2(u1, v1), new Vector2(u1, v0) })
        {
            Assert.Contains(corners, k => Vector2.Distance(k, c) < 1e-6f);
        }
    }
}

public class VoxelShapeTests
{
    GameDriver m_game = GameDriver.Shared;

    static Color Block(byte type, Color c)
    {
        // The alpha channel carries the block type, matching how shapes store and return colours.
        c.A = type;
        return c;
    }

    [Fact]
    public void ShapeEditsThenMeshesAndDraws()
    {
        ShapeHoldingBigBox box = new ShapeHoldingBigBox(8, 8, 8);
        // x = 8 lies outside an 8-wide box, so the set is refused.
        Assert.False(box.SetBlock(8, 0, 0, 1, Color.Red));
        // Cells run x fastest: three cells from (2, 3, 2) along x.
        box.FillArea(2 + 3 * 8 + 2 * 64, 3, 4, Color.Red);
        Assert.True(box.SetBlock(6, 6, 6, 7, Color.Red));
        // A second SetBlock on the filled cell reports false.
        Assert.False(box.SetBlock(6, 6, 6, 4, Color.Red));
        Assert.Equal(new BoundingBox(new Vector3(2, 3, 2), new Vector3(6, 6, 6)), box.GetFilledRect());
        Assert.True(box.ClearBlock(6, 6, 6));
        Assert.False(box.ClearBlock(6, 6, 6));
        Assert.Null(box.GetBlockType(6, 6, 6));

        // After the clear at (6, 6, 6) the filled rect shrinks to the 3×1×1 row, which is
        // extracted.
        ShapeHoldingBigBox row = box.ExtractShape(box.GetFilledRect());
        Assert.Equal(new[] { 3, 1, 1 }, new[] { row.XDim, row.YDim, row.ZDim });
        Assert.Equal((byte)4, row.GetBlockType(2, 0, 0));
        Assert.Equal(Block(4, Color.Red), row.GetBlockColor(0, 0, 0));

        // Copied into the middle of a 7-cube; what it held before is gone.
        ShapeHoldingBigBox big = new ShapeHoldingBigBox(7, 7, 7);
        big.SetBlock(0, 0, 0, 1, Color.Blue);
        big.SetBlock(4, 3, 3, 9, Color.Blue);
        // Centring a 3×1×1 row in a 7-cube starts at ((7 − 3)/2, (7 − 1)/2, (7 − 1)/2) = (2, 3,
        // 3), so it fills x 2 to 4; the earlier blue blocks are gone.
        big.CopyIntoCentered(row);
        Assert.Equal(new BoundingBox(new Vector3(2, 3, 3), new Vector3(4, 3, 3)), big.GetFilledRect());
        Assert.Equal((byte)4, big.GetBlockType(4, 3, 3));

        // Only the given colour of the given type (alpha) changes.
        big.SetBlock(3, 4, 3, 5, Color.Red);
        big.ReplaceColor(Block(4, Color.Red), Color.Green);
        // Compared without alpha: only the colour channels are checked.
        Assert.Equal(Color.Green.ToVector3(), big.GetBlockColor(2, 3, 3).Value.ToVector3());
        Assert.Equal(Block(5, Color.Red), big.GetBlockColor(3, 4, 3));
        big.Clear();
        Assert.True(big.Empty);

        m_game.Do(() =>
        {
            ProcessedCubeShape mesh = PartsKit.FourBlocks(m_game.Game.GraphicsDevice);
            // 4 blocks, 18 open faces.
            Assert.Equal(36, PartsKit.Triangles(mesh).Count);
            // Moves the middle column to x = 0, spanning y −0.5 to 1.5, 3 units in front of the
            // origin. The middle's bottom and top are lit, while the top corners beside the single
            // upper block stay dark.
            Matrix world = Matrix.CreateTranslation(-1, -0.5f, -3);
            Color[] px = PartsKit.Shot(() => mesh.Draw(world, PartsKit.View, PartsKit.Projection, 0, PartsKit.Eye, false));
            Assert.True(PartsKit.At(px, 32, 40) != Color.Black && PartsKit.At(px, 32, 22) != Color.Black);
            Assert.True(PartsKit.At(px, 20, 22) == Color.Black && PartsKit.At(px, 44, 22) == Color.Black);
        });
    }

    static ShapeHoldingBigBox Scattered(int x, int y, int z)
    {
        ShapeHoldingBigBox box = new ShapeHoldingBigBox(x, y, z);
        // A fixed seed makes every call with the same sizes build the same shape, which the
        // ClearArea test uses as its untouched copy.
        Random r = new Random(7);
        for (int i = 0; i < x * y * z / 2; i++)
        {
            // Placements can repeat a cell, and SetBlock then refuses, so fewer than half the
            // cells may end up filled.
            box.SetBlock(r.Next(x), r.Next(y), r.Next(z), (byte)r.Next(1, 60), new Color(r.Next(256), r.Next(256), r.Next(256)));
        }
        return box;
    }

    [Fact]
    public void RotateAndFlipMoveEveryCell()
    {
        ShapeHoldingBigBox box = Scattered(2, 3, 4);
        ShapeHoldingBigBox up = box.RotateShape(true), side = box.RotateShape(false);
        ShapeHoldingBigBox flipUp = box.FlipShape(true), flipSide = box.FlipShape(false);
        // Rotating up gives dimensions (3, 2, 4) and sideways (4, 3, 2).
        Assert.Equal(new[] { 3, 2, 4, 4, 3, 2 }, new[] { up.XDim, up.YDim, up.ZDim, side.XDim, side.YDim, side.ZDim });
        for (int x = 0; x < 2; x++)
        {
            for (int y = 0; y < 3; y++)
            {
                for (int z = 0; z < 4; z++)
                {
                    Color? c = box.GetBlockColor(x, y, z);
                    // Up rotation sends (x, y, z) to (2 − y, x, z), e.g. (1, 0, 3) to (2, 1, 3);
                    // sideways sends it to (3 − z, y, x).
                    Assert.Equal(c, up.GetBlockColor(2 - y, x, z));
                    Assert.Equal(c, side.GetBlockColor(3 - z, y, x));
                    Assert.Equal(c, flipUp.GetBlockColor(x, 2 - y, z));
                    Assert.Equal(c, flipSide.GetBlockColor(1 - x, y, z));
                    Assert.Equal(box.GetBlockType(x, y, z), up.GetBlockType(2 - y, x, z));
                }
            }
        }
    }

    /// <summary>
    /// ClearArea empties the cells and sweeps their entries out of the registered list: every
    /// block left is still listed once (ReplaceColor reaches it, ClearBlock empties the list).
    /// </summary>
    [Fact]
    public void ClearAreaKeepsTheRegisteredListRight()
    {
        ShapeHoldingBigBox box = Scattered(6, 6, 6);
        List<Vector3> kept = new List<Vector3>();
        // The inside test below reads these as x 1 to 3, y 0 to 5 and z 2 to 4, bounds included.
        box.ClearArea(1, 3, 0, 5, 2, 4);
        for (int x = 0; x < 6; x++)
        {
            for (int y = 0; y < 6; y++)
            {
                for (int z = 0; z < 6; z++)
                {
                    bool inside = x >= 1 && x <= 3 && z >= 2 && z <= 4;
                    if (inside)
                    {
                        Assert.Null(box.GetBlockType(x, y, z));
                    }
                    else if (box.GetBlockType(x, y, z) != null)
                    {
                        kept.Add(new Vector3(x, y, z));
                        Color c = box.GetBlockColor(x, y, z).Value;
                        // Flips blue's lowest bit and keeps the type in alpha, so each kept
                        // block's change can be detected against a fresh copy.
                        box.ReplaceColor(c, Block(c.A, new Color(c.R, c.G, (byte)(c.B ^ 1))));
                    }
                }
            }
        }
        Assert.True(kept.Count > 20);
        // Each block left was reached by its ReplaceColor.
        Assert.Equal(kept.Count, kept.Count(v => Scattered(6, 6, 6).GetBlockColor((int)v.X, (int)v.Y, (int)v.Z).Value.B != box.GetBlockColor((int)v.X, (int)v.Y, (int)v.Z).Value.B));
        foreach (Vector3 v in kept)
        {
            Assert.False(box.Empty);
            // The box only turns empty after the last listed block is cleared.
            Assert.True(box.ClearBlock((int)v.X, (int)v.Y, (int)v.Z));
        }
        Assert.True(box.Empty);
    }

    [Fact]
    public void ChunkMeshHidesFacesAgainstItsNeighbours()
    {
        m_game.Do(() =>
        {
            GraphicsDevice d = m_game.Game.GraphicsDevice;
            BoxChunk left = new BoxChunk(), right = new BoxChunk(), empty = new BoxChunk();
            // Links the two chunks as neighbours in both directions so each can see the other's
            // edge blocks.
            left.SetSurrounded(null, null, null, right, null, null);
            right.SetSurrounded(null, null, left, null, null, null);
            // The left chunk's blocks sit at x = 14 and 15, the right chunk's at x = 0.
            left.SetBlock(15, 0, 0, new blockdata(3));
            left.SetBlock(14, 0, 0, new blockdata(3));
            right.SetBlock(0, 0, 0, new blockdata(3));
            // Setting blocks marks both chunks modified.
            Assert.True(left.Modified && right.Modified);

            ProcessedCubeShape mesh = new ProcessedCubeShape(d, left);
            // Two blocks side by side, the +x face against the right chunk's block: 9 faces.
            Assert.Equal(18, PartsKit.Triangles(mesh).Count);
            // Faces with an x normal may only lie at or left of x = 14.5, so the face at 15.5,
            // where the right chunk's block sits, must be missing.
            Assert.True(PartsKit.Triangles(mesh).All(t => t.All(v => v.Position.X <= 14.5f || v.Normal.X == 0)));

            // Nothing to show: no renderable, and the chunk is skipped until a block is cleared.
            empty.CompileRenderable(d, mesh);
            Assert.False(empty.Renders);
            Assert.True(empty.IsFull);
            // Compiling a chunk with blocks gives it a renderable and clears its modified flag.
            left.CompileRenderable(d, mesh);
            Assert.True(left.Renders);
            Assert.False(left.Modified);
        });
    }
}
