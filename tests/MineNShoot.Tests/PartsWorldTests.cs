/*
 * Checks the game's voxel models and its chunked block world. ModelTests builds AnimComponent
 * models from a model file, from images, from a sprite sheet and from saved definitions, and
 * checks that bad dimensions or run lengths in the binary format are refused. WorldTests loads
 * levels step by step, compares saved bytes with the input, checks targets, respawn points and
 * drawing, walks rays through cells and pushes boxes out of blocks with LevelManager. Textures,
 * mesh loading and drawing run inside GameDriver.Shared's Do or Get, while cell-only reading and
 * writing is done directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LevelPhysics;
using MapTools;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Renderer3D;
using SceneComponents;
using Xunit;

public class ModelTests
{
    GameDriver m_game = GameDriver.Shared;

    /// <summary>
    /// Runs the writer callback against a fresh MemoryStream and hands back a reader over the same
    /// stream, so a test can hand-craft the exact bytes a loader will see.
    /// </summary>
    static BinaryReader Bytes(Action<BinaryWriter> write)
    {
        MemoryStream s = new MemoryStream();
        write(new BinaryWriter(s));
        // Rewinds the stream; otherwise the reader would start after the last byte written and
        // find nothing.
        s.Position = 0;
        return new BinaryReader(s);
    }

    /// <summary>
    /// The game loads Models/quickcube and turns images/machinegun into a one-cell-thick model at
    /// start: the image's top-left pixel lands at the highest y and z.
    /// </summary>
    [Fact]
    public void ModelsComeFromTheirFileAndFromImages()
    {
        m_game.Do(() =>
        {
            AnimComponent cube = CharacterModelsContainer.GetAnimComponent(CharacterModelsContainer.GetModelIndex("Models/quickcube"));
            // Stored block colours carry alpha 0, so every colour expected below is built with a
            // zero alpha.
            Assert.Equal(new Color(255, 220, 80, 0), cube.Frames[0].GetBlockColor(0, 0, 0));
            Assert.True(cube.Repeats);

            AnimComponent gun = CharacterModelsContainer.GetAnimComponent(CharacterModelsContainer.GetModelIndex("images/machinegun"));
            Assert.NotNull(gun.OptimizedFrames[0]);
            // The image becomes one cell deep in x, its 12-pixel height in y and its 32-pixel
            // width in z.
            Assert.Equal(new[] { 1, 12, 32 }, new[] { gun.XDim, gun.YDim, gun.ZDim });
            Color[] px = new Color[32 * 12];
            Renderer.TextureContainer.GetTexture("images/machinegun").GetData(px);
            for (int i = 0; i < px.Length; i++)
            {
                // Pixel i is row i / 32 and column i % 32, and both are flipped: i = 0 is cell (0,
                // 11, 31) and i = 33 (row 1, column 1) is cell (0, 10, 30); a clear pixel must
                // give no cell.
                Color? cell = gun.Frames[0].GetBlockColor(0, 11 - i / 32, 31 - i % 32);
                Assert.Equal(px[i].A > 0 ? new Color(px[i].R, px[i].G, px[i].B, (byte)0) : (Color?)null, cell);
            }

            // A sheet of two 2×2 frames side by side; one pixel left clear.
            Texture2D sheet = new Texture2D(m_game.Game.GraphicsDevice, 4, 2);
            // Pixels are row-major, reds 0, 30, …, 210; index 6 is row 1, column 2, which is the
            // second frame's bottom-left pixel.
            Color[] cols = Enumerable.Range(0, 8).Select(i => new Color(i * 30, 0, 0, 255)).ToArray();
            cols[6] = Color.Transparent;
            sheet.SetData(cols);
            AnimComponent anim = new AnimComponent(sheet, 2, 2, 2, 1, false);
            Assert.Equal(2, anim.Frames.Count);
            // The flip used for images holds per frame: pixel 0 (row 0, column 0) lands at y 1, z
            // 1, and pixel 1 at y 1, z 0.
            Assert.Equal(new Color(0, 0, 0, 0), anim.Frames[0].GetBlockColor(0, 1, 1));
            Assert.Equal(new Color(30, 0, 0, 0), anim.Frames[0].GetBlockColor(0, 1, 0));
            // Frame 1 takes columns 2–3, so pixel 7 (row 1, column 3) is its (0, 0, 0) and the
            // cleared pixel 6 would have been (0, 0, 1).
            Assert.Equal(new Color(210, 0, 0, 0), anim.Frames[1].GetBlockColor(0, 0, 0));
            Assert.Null(anim.Frames[1].GetBlockColor(0, 0, 1));
        });
    }

    /// <summary>
    /// SaveDefinition crops every frame to their common filled bounds; reading it back gives the
    /// same cells, types and colours there, and writing that again gives the same bytes.
    /// </summary>
    [Fact]
    public void SaveDefinitionReadsBackTheSameCells()
    {
        List<ShapeHoldingBigBox> frames = new List<ShapeHoldingBigBox> { new ShapeHoldingBigBox(6, 6, 6), new ShapeHoldingBigBox(6, 6, 6) };
        frames[0].SetBlock(1, 2, 3, 0, Color.Red);
        // Taking the start as x + 6y + 36z, 122 is cell (2, 2, 3), and three cells run to x = 4;
        // with (1, 2, 3) and frame 1's (4, 4, 4) the shared bounds are x 1–4, y 2–4, z 3–4, which
        // gives 4 × 3 × 2.
        frames[0].FillArea(2 + 2 * 6 + 3 * 36, 3, 7, Color.Blue);
        frames[1].SetBlock(4, 4, 4, 9, Color.Red);
        MemoryStream saved = new MemoryStream();
        AnimComponent.SaveDefinition(new BinaryWriter(saved), frames, false, 0.5f);

        // The first flag matches the one given to SaveDefinition; here the frames are read back as
        // cells.
        AnimComponent anim = new AnimComponent(Bytes(w => w.Write(saved.ToArray())), false, false);
        Assert.Equal(new[] { 4, 3, 2 }, new[] { anim.XDim, anim.YDim, anim.ZDim });
        Assert.False(anim.Repeats);
        Assert.Equal(0.5f, anim.FrameWaitTime);
        for (int f = 0; f < 2; f++)
        {
            for (int i = 0; i < 24; i++)
            {
                // The 24 cells of the 4 × 3 × 2 crop are walked x first; adding (1, 2, 3), the
                // crop's lowest corner, finds the same cell in the uncropped frame.
                int x = i % 4, y = i / 4 % 3, z = i / 12;
                Assert.Equal(frames[f].GetBlockColor(x + 1, y + 2, z + 3), anim.Frames[f].GetBlockColor(x, y, z));
            }
        }
        MemoryStream again = new MemoryStream();
        // Saving the read-back frames must give the saved bytes again, so a second save crops
        // nothing further and writes the same header values.
        AnimComponent.SaveDefinition(new BinaryWriter(again), anim.Frames, false, 0.5f);
        Assert.Equal(saved.ToArray(), again.ToArray());

        // Kept only as meshes: an empty frame has none.
        frames[1].Clear();
        saved = new MemoryStream();
        // With the flag set the definition is saved for meshes, and the reader below must be given
        // the same flag.
        AnimComponent.SaveDefinition(new BinaryWriter(saved), frames, true, 0.5f);
        m_game.Do(() =>
        {
            AnimComponent meshes = new AnimComponent(Bytes(w => w.Write(saved.ToArray())), true, false);
            Assert.NotNull(meshes.OptimizedFrames[0]);
            Assert.Null(meshes.OptimizedFrames[1]);
            // Loaded this way only OptimizedFrames is filled, so Frames[0] stays null; the cleared
            // frame gets a null mesh instead of an empty one.
            Assert.Null(meshes.Frames[0]);
        });
    }

    /// <summary>
    /// Writes the fields an AnimComponent reader expects before its cells: two Int32s, a bool, a
    /// float, then the x, y and z sides; each case appends only what follows.
    /// </summary>
    static void Header(BinaryWriter w, int x, int y, int z)
    {
        w.Write(0);
        w.Write(1);
        w.Write(true);
        w.Write(0.2f);
        w.Write(x);
        w.Write(y);
        w.Write(z);
    }

    [Fact]
    public void BadDimensionsAndRunLengthsAreRefused()
    {
        Assert.Equal("Invalid animation dimensions", Assert.Throws<IOException>(() => new AnimComponent(Bytes(w => Header(w, 2, -1, 2)), false, false)).Message);
        // 2000 × 2000 × 600 is 2,400,000,000 cells, more than int.MaxValue (2,147,483,647).
        Assert.Throws<IOException>(() => new AnimComponent(Bytes(w => Header(w, 2000, 2000, 600)), false, false));
        // A 2 × 2 × 2 model has 8 cells, so a run of 9 overruns it, and 0 or a negative run can
        // never fill it.
        foreach (int run in new[] { 0, -3, 9 })
        {
            Assert.Equal("Invalid animation run length", Assert.Throws<IOException>(() => new AnimComponent(Bytes(w => { Header(w, 2, 2, 2); w.Write(run); w.Write((byte)0); }), false, false)).Message);
        }

        // The chunked reader starts with three Int32 sides, and a negative one is refused.
        Assert.Throws<InvalidDataException>(() => new ChunkedShapeHoldingBigBox(Bytes(w => { w.Write(16); w.Write(-16); w.Write(16); }), true));
        Assert.Throws<InvalidDataException>(() => new ChunkedShapeHoldingBigBox(Bytes(w => { w.Write(2000); w.Write(2000); w.Write(600); }), true));
        // A 16-cubed world holds 4096 cells, so 4097 is one past the end; each run follows a type
        // byte.
        foreach (int run in new[] { -1, 4097 })
        {
            Assert.Throws<InvalidDataException>(() => new ChunkedShapeHoldingBigBox(Bytes(w =>
            {
                w.Write(16); w.Write(16); w.Write(16);
                w.Write((byte)1); w.Write(run);
            }), true));
        }
    }
}

public class WorldTests
{
    GameDriver m_game = GameDriver.Shared;

    /// <summary>
    /// Loading is done in steps: UpdateLoad is called inside Get until IsLoaded, and only then is
    /// the world handed back.
    /// </summary>
    ChunkedShapeHoldingBigBox EmptyWorld(int x, int y, int z)
    {
        return m_game.Get(() =>
        {
            ChunkedShapeHoldingBigBox w = new ChunkedShapeHoldingBigBox(x, y, z);
            while (!w.IsLoaded)
            {
                w.UpdateLoad();
            }
            return w;
        });
    }

    static byte[] Save(ChunkedShapeHoldingBigBox w)
    {
        MemoryStream s = new MemoryStream();
        w.Save(new BinaryWriter(s));
        return s.ToArray();
    }

    [Fact]
    public void StockLevelsLoadStepByStepSaveTheSameBytesAndDraw()
    {
        foreach (string level in Directory.GetFiles("Levels"))
        {
            byte[] file = File.ReadAllBytes(level);
            // Built with false, the world is not loaded yet; the loop below counts the UpdateLoad
            // calls it takes.
            ChunkedShapeHoldingBigBox w = new ChunkedShapeHoldingBigBox(new BinaryReader(new MemoryStream(file)), false);
            int steps = m_game.Get(() =>
            {
                int n = 0;
                for (; !w.IsLoaded; n++)
                {
                    w.UpdateLoad();
                }
                return n;
            });
            Assert.True(steps > 200, level);
            // A stock level must save back to exactly the bytes it was read from.
            Assert.Equal(file, Save(w));
            Vector3 spawn = w.GetRespawnPoint();
            // The spawn point sits 1.5 above its tile's cell; a tile at y 0 gives a spawn at y
            // 1.5, as the edit test shows.
            Assert.Equal(ChunkedShapeHoldingBigBox.RESPAWN_TILE, w.BlockType((int)spawn.X, (int)(spawn.Y - 1.5f), (int)spawn.Z));

            int targets = 0;
            // After the 12 bytes of the three Int32 sides the file is 5-byte records, a type byte
            // and an Int32 count; each target record adds its count, so a target byte followed by
            // 3 adds 3.
            for (int i = 12; i < file.Length; i += 5)
            {
                targets += file[i] == ChunkedShapeHoldingBigBox.TARGET_TILE ? BitConverter.ToInt32(file, i + 1) : 0;
            }
            Assert.Equal(targets, w.NumTargets);

            // Seen from above its spawn point, the level's blocks fill the lower half.
            Vector3 eye = spawn + new Vector3(0, 4, 0);
            Matrix view = Matrix.CreateLookAt(eye, spawn + new Vector3(4, -2, 4), Vector3.Up);
            Color[] px = m_game.Get(() => PartsKit.Shot(() => w.Draw(new TimeTracker(), Matrix.Identity, view, PartsKit.Projection, eye)));
            // More than a quarter of all pixels, which is over half of the lower half, must be
            // something other than black.
            Assert.True(px.Skip(px.Length / 2).Count(c => c != Color.Black) > px.Length / 4, level);
        }

        // Under a chunk high and not whole chunks wide: the floor of the last, partial chunk
        // draws below the eye.
        ChunkedShapeHoldingBigBox small = EmptyWorld(40, 8, 40);
        for (int i = 0; i < 64; i++)
        {
            // An 8 × 8 patch of floor at y 0 over x and z 32–39, the last eight cells of each
            // 40-cell side.
            small.AddBlock(32 + i % 8, 0, 32 + i / 8, new blockdata(1));
        }
        Vector3 above = new Vector3(36, 5, 36);
        // The target is 0.1 off in z so the look direction is not parallel to Vector3.Up, which
        // CreateLookAt cannot build a view from.
        Matrix down = Matrix.CreateLookAt(above, new Vector3(36, 0, 35.9f), Vector3.Up);
        Color[] floor = m_game.Get(() => PartsKit.Shot(() => small.Draw(new TimeTracker(), Matrix.Identity, down, PartsKit.Projection, above)));
        Assert.NotEqual(Color.Black, PartsKit.At(floor, 32, 32));
    }

    [Fact]
    public void EditedWorldSavesAndLoadsBackTheSameBytes()
    {
        // Sides of three lengths, none a whole number of chunks.
        ChunkedShapeHoldingBigBox w = EmptyWorld(40, 20, 24);
        w.AddBlock(1, 2, 3, new blockdata(5));
        w.AddBlock(39, 19, 23, new blockdata(19));
        w.AddBlock(16, 0, 15, new blockdata(ChunkedShapeHoldingBigBox.RESPAWN_TILE));
        w.AddBlock(20, 2, 20, new blockdata(ChunkedShapeHoldingBigBox.RESPAWN_TILE));
        // x = 40 is one past the last cell of a 40-wide world; the call must not throw, and later
        // no block is found there.
        w.AddBlock(40, 0, 0, new blockdata(5));
        Assert.True(w.ClearBlock(1, 2, 3, false));
        w.AddBlock(1, 2, 4, new blockdata(6));
        // Of two spawn tiles, the one cleared takes its spawn point with it.
        Assert.True(w.ClearBlock(20, 2, 20, true));
        // With the other spawn tile cleared, the spawn point follows the remaining tile at (16, 0,
        // 15), 1.5 above it.
        Assert.Equal(new Vector3(16, 1.5f, 15), w.GetRespawnPoint());
        byte[] saved = Save(w);

        // Built with true, the world is read and saved at once, with no UpdateLoad calls in
        // between.
        ChunkedShapeHoldingBigBox loaded = m_game.Get(() => new ChunkedShapeHoldingBigBox(new BinaryReader(new MemoryStream(saved)), true));
        Assert.Equal(saved, Save(loaded));
        // Cleared cells read as type 0, and the 2 is the respawn tile's type.
        Assert.Equal(new byte[] { 0, 6, 19, 2, 0 }, new[] { loaded.BlockType(1, 2, 3), loaded.BlockType(1, 2, 4), loaded.BlockType(39, 19, 23), loaded.BlockType(16, 0, 15), loaded.BlockType(20, 2, 20) });
        Assert.Equal(1, loaded.NumTargets);
        Assert.False(loaded.IsBlock(40, 0, 0));

        // A spawn tile goes only when everything may be cleared, and its spawn point with it.
        Assert.Equal(new Vector3(16, 1.5f, 15), loaded.GetRespawnPoint());
        Assert.False(loaded.ClearBlock(16, 0, 15, false));
        Assert.True(loaded.ClearBlock(16, 0, 15, true));
        Assert.Equal(new Vector3(40), loaded.GetRespawnPoint());
    }

    /// <summary>
    /// What the ray walks give back when no block is met within range or before the walk leaves the
    /// world.
    /// </summary>
    static readonly Vector3 Miss = new Vector3(-1);

    [Fact]
    public void RayWalksFindTheFaceTheyEnterAndStopAtTheWorldsEdge()
    {
        ChunkedShapeHoldingBigBox w = EmptyWorld(32, 32, 32);
        Vector3 block = new Vector3(10, 10, 10);
        w.AddBlock(10, 10, 10, new blockdata(1));
        foreach (Vector3 axis in new[] { Vector3.UnitX, Vector3.UnitY, Vector3.UnitZ, -Vector3.UnitX, -Vector3.UnitY, -Vector3.UnitZ })
        {
            // From 5.2 out along the axis, a little off the block's centre line.
            Vector3 start = block + axis * 5.2f + (Vector3.One - axis * axis) * 0.3f;
            Vector3 face = block + axis * 0.5f + (Vector3.One - axis * axis) * 0.3f;
            Assert.Equal(block, w.FindNearestBlock(start, -axis, 10));
            Assert.True(Vector3.Distance(face, w.FindCollidePoint(start, -axis, 10)) < 1e-4f);
            Assert.Equal(block + axis, w.FindNearestBlankAdjacent(start, -axis, 10));
            // The face is 5.2 − 0.5 = 4.7 away, beyond a range of 3.
            Assert.Equal(Miss, w.FindNearestBlock(start, -axis, 3));
            // Pointing away, the ray leaves the world without a hit even with range 100.
            Assert.Equal(Miss, w.FindNearestBlankAdjacent(start, axis, 100));
        }
        // A slanted ray enters through the face it crosses last.
        Vector3 slant = Vector3.Normalize(new Vector3(-3, -1, -0.5f));
        // The ray starts near (13.75, 11.25, 10.62) and aims at the block's centre; it crosses z =
        // 10.5 at about 0.8, y = 10.5 at about 2.4 and x = 10.5 at about 3.47, so it enters
        // through the +x face and the blank cell is (11, 10, 10).
        Assert.Equal(new Vector3(11, 10, 10), w.FindNearestBlankAdjacent(block - slant * 4, slant, 10));
        // Near the world's corner the entry point lands a float step past its plane.
        w.AddBlock(1, 8, 8, new blockdata(1));
        Vector3 corner = new Vector3(0.1f, 8, 8);
        // From x 0.1 the ray reaches x = 0.5 after y and z have grown by exactly 0.2 and 0.3,
        // landing at (0.5, 8.2, 8.3), so it enters (1, 8, 8) from −x and the blank cell is (0, 8,
        // 8).
        Assert.Equal(new Vector3(0, 8, 8), w.FindNearestBlankAdjacent(corner, Vector3.Normalize(new Vector3(0.4f, 0.2f, 0.3f)), 10));
        // Exactly along a diagonal, where two planes are crossed at once.
        Assert.Equal(block, w.FindNearestBlock(new Vector3(10, 7, 7), Vector3.Normalize(new Vector3(0, 1, 1)), 10));

        // Blocks on the world's first and last cells are found; past them the walk stops.
        w.AddBlock(0, 5, 5, new blockdata(1));
        w.AddBlock(31, 5, 5, new blockdata(1));
        Assert.Equal(new Vector3(0, 5, 5), w.FindNearestBlock(new Vector3(4, 5, 5), -Vector3.UnitX, 10));
        Assert.Equal(new Vector3(30.5f, 5, 5), w.FindCollidePoint(new Vector3(27, 5, 5), Vector3.UnitX, 10));
        // Row z = 6 holds no block, so the walk reaches x = 0's outer edge and misses.
        Assert.Equal(Miss, w.FindCollidePoint(new Vector3(4, 5, 6), -Vector3.UnitX, 100));
        // Nothing is above, and the walk stops at the top of the 32-cell world.
        Assert.Equal(Miss, w.FindNearestBlock(new Vector3(3, 30, 3), Vector3.UnitY, 100));
    }

    [Fact]
    public void LevelManagerPushesABoxOutOfBlocks()
    {
        ChunkedShapeHoldingBigBox w = EmptyWorld(16, 16, 16);
        for (int i = 0; i < 36; i++)
        {
            // A 6 × 6 floor at y 0 over x and z 0–5; the two blocks below stand on its x = 5 edge
            // to make a wall at z 2, y 1–2.
            w.AddBlock(i % 6, 0, i / 6, new blockdata(1));
        }
        w.AddBlock(5, 1, 2, new blockdata(1));
        w.AddBlock(5, 2, 2, new blockdata(1));
        LevelManager manager = new LevelManager(w);
        Vector3 half = new Vector3(0.3f, 0.5f, 0.3f), pos, vel;

        // Falling into the floor: set on top of it, the fall stopped.
        manager.FindValidObjectSpot(new BoundingBox(new Vector3(2, 0.8f, 2) - half, new Vector3(2, 0.8f, 2) + half), new Vector3(0.1f, -0.3f, 0), out pos, out vel, 0);
        Assert.True(Vector3.Distance(new Vector3(2, 1.001f, 2), pos) < 1e-4f);
        Assert.Equal(new Vector3(0.1f, 0, 0), vel);

        // Walking into the wall: back out on the side it came from.
        manager.FindValidObjectSpot(new BoundingBox(new Vector3(4.6f, 1.6f, 2) - half, new Vector3(4.6f, 1.6f, 2) + half), new Vector3(0.5f, 0, 0), out pos, out vel, 0);
        Assert.True(Vector3.Distance(new Vector3(4.199f, 1.6f, 2), pos) < 1e-4f);
        Assert.Equal(Vector3.Zero, vel);

        // Sliding over the floor, a little sunk in: the floor blocks' covered sides push nothing.
        manager.FindValidObjectSpot(new BoundingBox(new Vector3(2, 0.75f, 2) - half, new Vector3(2, 0.75f, 2) + half), Vector3.UnitX, out pos, out vel, 0);
        Assert.Equal(new Vector3(2, 0.75f, 2), pos);
        Assert.Equal(Vector3.UnitX, vel);

        // In the open nothing changes.
        manager.FindValidObjectSpot(new BoundingBox(new Vector3(2, 3, 2) - half, new Vector3(2, 3, 2) + half), Vector3.One, out pos, out vel, 0);
        Assert.Equal(new Vector3(2, 3, 2), pos);
        Assert.Equal(Vector3.One, vel);
    }
}
