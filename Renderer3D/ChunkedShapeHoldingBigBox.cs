/*
 * Holds a block map split into 16-cube BoxChunks in a flat grid. It loads the map in stages from
 * run-length data, saves it in the same format, and draws the chunks near the camera. Loading
 * through UpdateLoad runs in phases: create the chunks, link their neighbours, read the block
 * runs, then fill a pool of renderables. IsLoaded turns true only after the last phase. Draw
 * rebuilds a distance-sorted chunk list through OctDrawChoose every third frame. It then rebuilds
 * stale chunks under a per-frame budget, using pooled renderables reclaimed by draw-count age.
 * Block edits and the ray walks built on NearestAxisVector use global block coordinates.
 */
namespace Renderer3D
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Renderer;
    using Primitives3D;


    public class ChunkedShapeHoldingBigBox
    {
        /// <summary>
        /// A RESPAWN_TILE block adds a spawn point 1.5 above it and is protected in ClearBlock
        /// unless canClearAll; each TARGET_TILE read while loading adds one to NumTargets.
        /// </summary>
        public const byte RESPAWN_TILE = 2;
        public const byte TARGET_TILE = 19;

        /// <summary>
        /// Container sizes forced on every pooled renderable, both those seeded in UpdateLoad and
        /// those made in GetAvailRenderable.
        /// </summary>
        private const int IndexesCount = 9250;
        private const int VertCount = 6250;

        /// <summary>
        /// Indexed x + y*xNum + z*xNum*yNum in chunk coordinates; entries stay null until
        /// UpdateLoad creates them.
        /// </summary>
        private BoxChunk[] m_boxes;

        /// <summary>
        /// The Dim fields count blocks per axis and the Num fields count chunks, dim/16 + 1, so 32
        /// blocks give 3 chunks and 20 give 2.
        /// </summary>
        int m_xDim;
        int m_yDim;
        int m_zDim;
        int m_xNum;
        int m_yNum;
        int m_zNum;

        /// <summary>
        /// m_loadX/Y/Z hold chunk coordinates while neighbours are linked, then are reset to zero
        /// to hold block coordinates while runs are read. m_totalLoadCount counts blocks still to
        /// read.
        /// </summary>
        BinaryReader m_loader;
        int m_totalLoadCount;
        int m_loadX;
        int m_loadY;
        int m_loadZ;
        int m_loadIndex;
        /// <summary>
        /// Stays 0 until the renderable pool holds 200 entries, then equals m_boxes.Length, which
        /// IsLoaded requires.
        /// </summary>
        int m_CompileRenderIndex;

        List<Vector3> m_respawnPoints; 

        /// <summary>
        /// Entry i of m_matricesToDraw, m_boxesToDraw, m_drawDistances and m_boxesToCompile0
        /// describes the same chunk, in ascending squared distance to the camera.
        /// </summary>
        List<Matrix> m_matricesToDraw = new List<Matrix>(100);
        List<BoxChunk> m_boxesToDraw = new List<BoxChunk>(100);
        List<BoxChunk> m_boxesToCompile0 = new List<BoxChunk>(100);
        List<BoxChunk> m_boxesToCompile1 = new List<BoxChunk>(100);
        List<BoxChunk> m_boxesToCompile2 = new List<BoxChunk>(100);
        /// <summary>
        /// Renderables shared among chunks; one whose DrawCount lags m_curDrawCount by more than 15
        /// can be reassigned.
        /// </summary>
        private List<ProcessedCubeShape> m_renderables;
        List<float> m_drawDistances = new List<float>(100);

        /// <summary>
        /// Raised once per Draw. Starting at 100 means a new chunk, with MyDrawCount 0, already
        /// counts as stale and gets compiled.
        /// </summary>
        int m_curDrawCount = 100;

        public ChunkedShapeHoldingBigBox(BinaryReader bRead, bool instantLoad)
        {
            int xDim = bRead.ReadInt32();
            int yDim = bRead.ReadInt32();
            int zDim = bRead.ReadInt32();

            // Both the block count and the chunk count must fit in an int, because they size
            // m_totalLoadCount and m_boxes; negative sizes are rejected before any product is
            // formed.
            if (xDim < 0 || yDim < 0 || zDim < 0 ||
                !ProductFitsInt(xDim, yDim, zDim) ||
                !ProductFitsInt(xDim / BoxChunk.CHUNK_SIZE + 1, yDim / BoxChunk.CHUNK_HEIGHT + 1, zDim / BoxChunk.CHUNK_SIZE + 1))
            {
                throw new InvalidDataException("Invalid map dimensions.");
            }

            Init(xDim, yDim, zDim);
            m_CompileRenderIndex = 0;

            m_loader = bRead;
            m_loadX = 0;
            m_loadY = 0;
            m_loadZ = 0;
            m_loadIndex = 0;
            m_totalLoadCount = XDim * YDim * ZDim;

            // With instantLoad the whole load runs here; otherwise the caller keeps calling
            // UpdateLoad until IsLoaded is true.
            if (instantLoad)
            {
                while (!IsLoaded)
                {
                    UpdateLoad();
                }
            }

        }

        public ChunkedShapeHoldingBigBox(int xDim, int yDim, int zDim)
        {
            // No reader and nothing to read, but the chunks still exist only after UpdateLoad has
            // run its phases; UpdateLoad checks m_loader for null before closing it.
            m_totalLoadCount = 0;
            Init(xDim, yDim, zDim);
        }

        private static bool ProductFitsInt(long a, long b, long c)
        {
            // Long operands keep a*b from overflowing. The && skips ab*c once ab exceeds
            // int.MaxValue, and otherwise ab*c stays below 2^62.
            long ab = a * b;
            return ab <= int.MaxValue && ab * c <= int.MaxValue;
        }

        public Vector3 GetRespawnPoint()
        {
            // With no respawn tile loaded or added, the fixed point (40, 40, 40) is returned.
            if (m_respawnPoints.Count == 0)
            {
                return new Vector3(40);
            }
            return m_respawnPoints[RandomGen.GetRandInt(0, m_respawnPoints.Count)];
        }


        public void Init(int xDim,int yDim,int zDim)
        {
            // Draw updates the frustum matrix and sphere centre every third frame, before
            // OctDrawChoose reads them.
            m_renderables = new List<ProcessedCubeShape>();
            m_bindingFrustrum = new BoundingFrustum(Matrix.Identity);
            m_boundingSphere = new BoundingSphere(Vector3.Zero, 100);

            m_respawnPoints = new List<Vector3>();

            int xNum = xDim / BoxChunk.CHUNK_SIZE + 1;
            int yNum = yDim / BoxChunk.CHUNK_HEIGHT + 1;
            int zNum = zDim / BoxChunk.CHUNK_SIZE + 1;

            m_xDim = xDim;
            m_yDim = yDim;
            m_zDim = zDim;
            m_xNum = xNum;
            m_yNum = yNum;
            m_zNum = zNum;

            m_boxes = new BoxChunk[xNum * yNum * zNum];
        }


        public int XDim
        {
            get
            {
                return m_xDim;
            }
        }

        public int YDim
        {
            get
            {
                return m_yDim;
            }
        }

        public int ZDim
        {
            get
            {
                return m_zDim;
            }
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(XDim);
            writer.Write(YDim);
            writer.Write(ZDim);


            // Runs are written as (byte type, int32 count) pairs, x fastest, then y, then z,
            // matching what UpdateLoad reads. Starting with the first cell's type and a count of 0
            // lets that cell extend the run: types A A B give (A, 2), (B, 1).
            byte lastType = m_boxes[0].BlockType(0, 0, 0);
            int lastStretch = 0;

            for (int z = 0; z < ZDim; z++)
            {
                for (int y = 0; y < YDim; y++)
                {
                    for (int x = 0; x < XDim; x++)
                    {
                        int bx = x / BoxChunk.CHUNK_SIZE;
                        int by = y / BoxChunk.CHUNK_HEIGHT;
                        int bz = z / BoxChunk.CHUNK_SIZE;

                        byte currType = m_boxes[bx + by * m_xNum + bz * m_xNum * m_yNum].BlockType(x % BoxChunk.CHUNK_SIZE, y % BoxChunk.CHUNK_HEIGHT, z % BoxChunk.CHUNK_SIZE);

                        if (lastType == currType)
                        {
                            lastStretch++;
                        }
                        else
                        {
                            writer.Write(lastType);
                            writer.Write(lastStretch);

                            lastType = currType;
                            lastStretch = 1;
                        }
                    }
                }
            }

            // The last run is still open when the loops end; for an empty map this writes the
            // first cell's type with count 0.
            writer.Write(lastType);
            writer.Write(lastStretch);
        }

        /// <summary>
        /// Number of chunks created so far, whether neighbour linking is done, and the type and
        /// remaining length of the run being read, which can span several calls.
        /// </summary>
        int m_iLoadedChunks;
        bool m_bLoadedSurrounding;

        byte m_loadType;
        int m_loadCounterBlocks;

        public int NumTargets = 0;

        public void UpdateLoad()
        {
            // Phase one creates at most 90 chunks per call and returns, so no later phase runs in
            // the same call.
            if (m_iLoadedChunks < m_xNum * m_yNum * m_zNum)
            {
                int max = m_xNum * m_yNum * m_zNum - m_iLoadedChunks;

                for (int i = 0; i < Math.Min(90, max); i++)
                {
                    m_boxes[m_iLoadedChunks] = new BoxChunk();
                    m_iLoadedChunks++;
                }
                return;
            }
            else if (!m_bLoadedSurrounding)
            {
                // Phase two links at most 180 chunks per call, z fastest, then y, then x. Every
                // chunk already exists, which SetSurrounding needs since it stores references.
                for (int i = 0; i < 180; i++)
                {
                    if (!m_bLoadedSurrounding)
                    {
                        SetSurrounding(m_loadX, m_loadY, m_loadZ);
                        m_loadZ++;
                        if (m_loadZ == m_zNum)
                        {
                            m_loadZ = 0;
                            m_loadY++;
                            if (m_loadY == m_yNum)
                            {
                                m_loadY = 0;
                                m_loadX++;
                                if (m_loadX == m_xNum)
                                {
                                    m_loadX = 0;
                                    m_loadY = 0;
                                    m_loadZ = 0;
                                    m_bLoadedSurrounding = true;
                                }
                            }
                        }

                    }
                }
                return;
            }
            else 
            {
                // Phase three reads up to 100000 blocks per call in batches of at most 600; a new
                // run header is read only when the current run is used up.
                int dealed = Math.Min(m_totalLoadCount, 100000);

                while (dealed > 0)
                {
                    if (m_loadCounterBlocks == 0)
                    {
                        m_loadType = m_loader.ReadByte();
                        int count = m_loader.ReadInt32();

                        // A run longer than the blocks still to read is rejected, keeping the
                        // cursor inside the map; a zero-length run places no blocks, and the next
                        // header follows.
                        if (count < 0 || count > m_totalLoadCount)
                        {
                            throw new InvalidDataException("Invalid block run length in map data.");
                        }

                        m_loadCounterBlocks = count;
                    }

                    int cnt = Math.Min(600, m_loadCounterBlocks);

                    for (int i = 0; i < cnt; i++)
                    {
                        int boxX = m_loadX / BoxChunk.CHUNK_SIZE;
                        int boxY = m_loadY / BoxChunk.CHUNK_HEIGHT;
                        int boxZ = m_loadZ / BoxChunk.CHUNK_SIZE;

                        blockdata data = new blockdata();
                        data.type = m_loadType;

                        m_boxes[boxX + boxY * m_xNum + boxZ * m_xNum * m_yNum].SetBlock((byte)(m_loadX % BoxChunk.CHUNK_SIZE), (byte)(m_loadY % BoxChunk.CHUNK_HEIGHT), (byte)(m_loadZ % BoxChunk.CHUNK_SIZE), data);

                        // ClearBlock rebuilds this same vector, 1.5 above on y, to remove the
                        // point.
                        if (m_loadType == RESPAWN_TILE)
                        {
                            m_respawnPoints.Add(new Vector3(m_loadX, m_loadY + 1.5f, m_loadZ));
                        }

                        if (m_loadType == TARGET_TILE)
                        {
                            NumTargets++;
                        }

                        // The cursor advances x fastest, then y, then z, the order Save writes.
                        m_loadX++;

                        if (m_loadX >= XDim)
                        {
                            m_loadX = 0;
                            m_loadY++;

                            if (m_loadY >= YDim)
                            {
                                m_loadY = 0;
                                m_loadZ++;
                            }
                        }

                        m_loadCounterBlocks--;
                    }

                    m_loadIndex += cnt;
                    m_totalLoadCount -= cnt;

                    dealed -= cnt;
                }
            }

            // After every block is read, each further call adds one renderable until the pool
            // holds 200, then sets m_CompileRenderIndex so IsLoaded turns true. The reader is
            // closed on the first such call.
            if (m_totalLoadCount == 0)
            {
                if (m_CompileRenderIndex == 0 && m_loader != null)
                {
                    m_loader.Close();
                    m_loader = null;
                }
                if (m_renderables.Count >= 200)
                {
                    m_CompileRenderIndex = m_boxes.Length;
                    return;
                }
                // Seed renderables are built from a one-block chunk linked to itself on all six
                // sides, so its IsFilled lookups past an edge fold back: (-1, 0, 0) reads (15, 0,
                // 0).
                BoxChunk b = new BoxChunk();
                blockdata d = new blockdata();
                d.type = 1;
                b.SetBlock(0, 0, 0, d);
                b.SetSurrounded(b, b, b, b, b, b);
                m_renderables.Add(new ProcessedCubeShape(SceneRenderer.GetGraphicsDevice(), b));
                m_renderables.Last().ForceVertices2Container(VertCount);
                m_renderables.Last().ForceIndexesContainer(IndexesCount);
            }
        }

        public bool IsLoaded { get { return m_totalLoadCount == 0 && m_CompileRenderIndex == m_boxes.Length; } }

        /// <summary>
        /// Links the chunk at chunk coordinates (x, y, z): above is y - 1, below y + 1, left x - 1,
        /// right x + 1, back z - 1, forward z + 1. Sides on the grid edge stay null.
        /// </summary>
        public void SetSurrounding(int x, int y, int z)
        {
            BoxChunk above = null;
            BoxChunk below = null;
            BoxChunk left = null;
            BoxChunk right = null;
            BoxChunk forward = null;
            BoxChunk back = null;

            if (y > 0)
            {
                above = m_boxes[x + (y - 1) * m_xNum + (z) * m_xNum * m_yNum];
            }

            if (y < m_yNum - 1)
            {
                below = m_boxes[x + (y + 1) * m_xNum + (z) * m_xNum * m_yNum];
            }

            if (x > 0)
            {
                left = m_boxes[x - 1 + (y) * m_xNum + (z) * m_xNum * m_yNum];
            }

            if (x < m_xNum - 1)
            {
                right = m_boxes[x + 1 + (y) * m_xNum + (z) * m_xNum * m_yNum];
            }

            if (z > 0)
            {
                back = m_boxes[x + (y) * m_xNum + (z - 1) * m_xNum * m_yNum];
            }

            if (z < m_zNum - 1)
            {
                forward = m_boxes[x + (y) * m_xNum + (z + 1) * m_xNum * m_yNum];
            }
            m_boxes[x + (y) * m_xNum + (z) * m_xNum * m_yNum].SetSurrounded(above,
                                                                            below,
                                                                            left,
                                                                            right,
                                                                            forward,
                                                                            back);
        }

        public void Update(TimeTracker gameTime, GraphicsDevice device)
        {
        }

        int drawRefreshCount = 0;

        /// <summary>
        /// Recursively halves the box, on chunk boundaries, until it is exactly one 16-cube chunk;
        /// an axis already one chunk wide is not split, and the empty half is skipped. Regions
        /// outside the 100-unit sphere around the camera are skipped whole. A chunk in the frustum
        /// is drawn and sorted by squared distance; one only within 50 units is queued to compile
        /// without being drawn.
        /// </summary>
        public void OctDrawChoose(int minx, int maxx, int miny, int maxy, int minz, int maxz, Matrix world, Vector3 camPos)
        {
            if (maxx <= minx || maxy <= miny || maxz <= minz)
            {
                return;
            }
            BoundingBox box = new BoundingBox(new Vector3(minx, miny, minz), new Vector3(maxx, maxy, maxz));
            // The sphere is shared by every call, so its radius goes back to 100 here after the
            // previous call left it at 50.
            m_boundingSphere.Radius = 100;
            if (m_boundingSphere.Intersects(box))
            {
                bool intersects = m_bindingFrustrum.Intersects(box);
                m_boundingSphere.Radius = 50;
                bool intersectsSphere = m_boundingSphere.Intersects(box);

                if (intersects || intersectsSphere)
                {
                    if (maxx - minx == BoxChunk.CHUNK_SIZE && maxy - miny == BoxChunk.CHUNK_HEIGHT && maxz - minz == BoxChunk.CHUNK_SIZE)
                    {
                        // The root box is a whole number of chunks, no larger than the grid, so
                        // boxID always falls inside m_boxes.
                        int x = minx / BoxChunk.CHUNK_SIZE;
                        int y = miny / BoxChunk.CHUNK_HEIGHT;
                        int z = minz / BoxChunk.CHUNK_SIZE;

                        int boxID = x + y * m_xNum + z * m_xNum * m_yNum;

                        if (intersects)
                        {
                            // localWorld offsets the chunk by its minimum corner, while the
                            // distance is measured to its centre, 8 units further on each axis.
                            Vector3 center = box.Min;
                            Matrix localWorld = world * Matrix.CreateTranslation(center);
                            center += new Vector3(8, 8, 8);

                            float dist = (camPos - center).LengthSquared();

                            bool needsAppend = true;

                            // Inserting before the first larger distance keeps m_drawDistances
                            // ascending and uses the same index in the other three lists.
                            for (int i = 0; i < m_drawDistances.Count; i++)
                            {
                                if (dist < m_drawDistances[i])
                                {
                                    m_matricesToDraw.Insert(i, localWorld);
                                    m_boxesToDraw.Insert(i, m_boxes[boxID]);
                                    m_drawDistances.Insert(i, dist);
                                    m_boxesToCompile0.Insert(i, m_boxes[boxID]);
                                    needsAppend = false;
                                    break;
                                }
                            }

                            if (needsAppend)
                            {
                                m_matricesToDraw.Add(localWorld);
                                m_boxesToDraw.Add(m_boxes[boxID]);
                                m_drawDistances.Add(dist);
                                m_boxesToCompile0.Add(m_boxes[boxID]);
                            }
                        }
                        else
                        {
                            m_boxesToCompile2.Add(m_boxes[boxID]);
                        }
                    }
                    else
                    {
                        // The split is the largest whole number of chunks not above half the
                        // extent. An extent of 48 gives 48/32 = 1 chunk, so halves of 16 and 32;
                        // an extent of 16 gives 0, an empty lower half.
                        int halfx = minx + (maxx - minx) / (2 * BoxChunk.CHUNK_SIZE) * BoxChunk.CHUNK_SIZE;
                        int halfy = miny + (maxy - miny) / (2 * BoxChunk.CHUNK_HEIGHT) * BoxChunk.CHUNK_HEIGHT;
                        int halfz = minz + (maxz - minz) / (2 * BoxChunk.CHUNK_SIZE) * BoxChunk.CHUNK_SIZE;

                        OctDrawChoose(minx, halfx, miny, halfy, minz, halfz, world, camPos);
                        OctDrawChoose(halfx, maxx, miny, halfy, minz, halfz, world, camPos);
                        OctDrawChoose(minx, halfx, miny, halfy, halfz, maxz, world, camPos);
                        OctDrawChoose(halfx, maxx, miny, halfy, halfz, maxz, world, camPos);
                        OctDrawChoose(minx, halfx, halfy, maxy, minz, halfz, world, camPos);
                        OctDrawChoose(halfx, maxx, halfy, maxy, minz, halfz, world, camPos);
                        OctDrawChoose(minx, halfx, halfy, maxy, halfz, maxz, world, camPos);
                        OctDrawChoose(halfx, maxx, halfy, maxy, halfz, maxz, world, camPos);
                    }
                }

            }
        }

        BoundingFrustum m_bindingFrustrum;
        BoundingSphere m_boundingSphere;
        public void Draw(TimeTracker gameTime, Matrix world, Matrix view, Matrix proj, Vector3 camPos)
        {
            Profilehelper.StartTimer(ProfileTypes.ChunkedMapBoxDrawChoose);
            // Selection is rebuilt only when the counter is 0, on every third call; the other
            // calls reuse the previous lists, including removals made by the compile pass.
            drawRefreshCount %= 3;

            if (drawRefreshCount == 0)
            {
                m_matricesToDraw.Clear();
                m_boxesToDraw.Clear();
                m_boxesToCompile0.Clear();
                m_boxesToCompile1.Clear();
                m_boxesToCompile2.Clear();
                m_drawDistances.Clear();
                // OctDrawChoose tests boxes against this frustum and a sphere centred on the
                // camera.
                m_bindingFrustrum.Matrix = view * proj;
                m_boundingSphere.Center = camPos;
                // Every chunk holding blocks, a last partial one included.
                OctDrawChoose(0, (m_xDim + BoxChunk.CHUNK_SIZE - 1) / BoxChunk.CHUNK_SIZE * BoxChunk.CHUNK_SIZE, 0, (m_yDim + BoxChunk.CHUNK_HEIGHT - 1) / BoxChunk.CHUNK_HEIGHT * BoxChunk.CHUNK_HEIGHT, 0, (m_zDim + BoxChunk.CHUNK_SIZE - 1) / BoxChunk.CHUNK_SIZE * BoxChunk.CHUNK_SIZE, world, camPos);
            }
            Profilehelper.EndTimer(ProfileTypes.ChunkedMapBoxDrawChoose);

            drawRefreshCount++;

            Profilehelper.StartTimer(ProfileTypes.CompileRender);
            m_curDrawCount++;

            bool noMoreCompile = true;

            // Index order 0, 1, 2 compiles in-frustum chunks, nearest first, before chunks that
            // are only near the camera.
            for (int i = 0; i < 3; i++)
            {
                List<BoxChunk> boxes;
                if (i == 2)
                {
                    boxes = m_boxesToCompile2;
                }
                else if (i == 1)
                {
                    boxes = m_boxesToCompile1;
                }
                else
                {
                    boxes = m_boxesToCompile0;
                }

                for (int bi = 0; bi < boxes.Count; bi++)
                {
                    // A chunk is rebuilt when edited, when it lacks a renderable, or when not
                    // drawn for more than 10 frames. After 15 frames GetAvailRenderable may hand
                    // its renderable to another chunk while this chunk still holds it.
                    if (boxes[bi].Modified || boxes[bi].RenderableComponent == null || boxes[bi].MyDrawCount < m_curDrawCount - 10)
                    {
                        Profilehelper.StartTimer(ProfileTypes.Compile);
                        if (boxes[bi].HasTile && !boxes[bi].IsFull)
                        {
                            // The first chunk needing a rebuild in a frame is always compiled;
                            // later ones only if visible and within squared distance 2500, i.e. 50
                            // units. m_drawDistances[bi] lines up because list 0 and the distances
                            // were filled together and neither changes here.
                            if (noMoreCompile || (i == 0 && m_drawDistances[bi] < 2500))
                            {
                                boxes[bi].CompileRenderable(SceneRenderer.GetGraphicsDevice(), GetAvailRenderable(boxes[bi]));
                                // IndexOf and Remove both act on the first occurrence, so the full
                                // chunk and its matrix leave together.
                                if (boxes[bi].IsFull)
                                {
                                    int index = m_boxesToDraw.IndexOf(boxes[bi]);
                                    if (index >= 0)
                                    {
                                        m_boxesToDraw.Remove(boxes[bi]);
                                        m_matricesToDraw.RemoveAt(index);
                                    }
                                }
                                else
                                {
                                    boxes[bi].MyDrawCount = m_curDrawCount;
                                    boxes[bi].RenderableComponent.DrawCount = m_curDrawCount;
                                }
                                noMoreCompile = false;
                            }
                            else
                            {
                                // Chunks over budget are left out of this frame's drawing rather
                                // than drawn with their old renderable; they return when the lists
                                // are next rebuilt.
                                int index = m_boxesToDraw.IndexOf(boxes[bi]);
                                if (index >= 0)
                                {
                                    m_boxesToDraw.Remove(boxes[bi]);
                                    m_matricesToDraw.RemoveAt(index);
                                }
                            }
                        }
                        else
                        {
                            // With no blocks, or flagged full, the chunk keeps no renderable, so
                            // its Draw does nothing.
                            boxes[bi].SetNullRenderable();
                        }

                        Profilehelper.EndTimer(ProfileTypes.Compile);
                    }
                    else
                    {
                        // Stamping keeps the renderable outside the pool's 15-frame reuse window.
                        boxes[bi].MyDrawCount = m_curDrawCount;
                        boxes[bi].RenderableComponent.DrawCount = m_curDrawCount;
                    }
                }

            }
            Profilehelper.EndTimer(ProfileTypes.CompileRender);

            // The compile pass removes from both lists together, so they keep the same length.
            for (int i = 0; i < m_matricesToDraw.Count; i++)
            {
                m_boxesToDraw[i].Draw(gameTime, m_matricesToDraw[i], view, proj, camPos, m_curDrawCount);
            }
        }

        public ProcessedCubeShape GetAvailRenderable(BoxChunk chunk)
        {
            // The first renderable not stamped within the last 15 frames is stamped and returned;
            // the chunk argument is used only when a new renderable must be built.
            for (int i = 0; i < m_renderables.Count; i++)
            {
                if (m_renderables[i].DrawCount < m_curDrawCount - 15)
                {
                    m_renderables[i].DrawCount = m_curDrawCount;
                    return m_renderables[i];
                }
            }

            m_renderables.Add(new ProcessedCubeShape(SceneRenderer.GetGraphicsDevice(), chunk));
            m_renderables.Last().ForceVertices2Container(VertCount);
            m_renderables.Last().ForceIndexesContainer(IndexesCount);
            m_renderables.Last().DrawCount = m_curDrawCount;

            return m_renderables.Last();
        }

        public bool ClearBlock(int x, int y, int z, bool canClearAll)
        {
            // Out-of-map coordinates return false. A respawn tile is cleared only with
            // canClearAll, which also drops its spawn point; true is returned even when the cell
            // was already empty.
            if (x >= 0 && y >= 0 && z >= 0 && x < m_xDim && y < m_yDim && z < m_zDim)
            {
                int chunkX = x / BoxChunk.CHUNK_SIZE;
                int chunkY = y / BoxChunk.CHUNK_HEIGHT;
                int chunkZ = z / BoxChunk.CHUNK_SIZE;

                // Global to local: x = 37 gives chunkX = 2 and local x = 5.
                x -= BoxChunk.CHUNK_SIZE * chunkX;
                y -= BoxChunk.CHUNK_HEIGHT * chunkY;
                z -= BoxChunk.CHUNK_SIZE * chunkZ;

                if (canClearAll || m_boxes[chunkX + chunkY * m_xNum + chunkZ * m_yNum * m_xNum].BlockType(x, y, z) != RESPAWN_TILE)
                {
                    if (canClearAll && m_boxes[chunkX + chunkY * m_xNum + chunkZ * m_yNum * m_xNum].BlockType(x, y, z) == RESPAWN_TILE)
                    {
                        m_respawnPoints.Remove(new Vector3(chunkX * BoxChunk.CHUNK_SIZE + x, chunkY * BoxChunk.CHUNK_HEIGHT + y + 1.5f, chunkZ * BoxChunk.CHUNK_SIZE + z));
                    }
                    m_boxes[chunkX + chunkY * m_xNum + chunkZ * m_yNum * m_xNum].ClearBlock((byte)x, (byte)y, (byte)z);
                    return true;
                }
            }
            return false;
        }

        public void AddBlock(int x, int y, int z, blockdata data)
        {
            // Out-of-map coordinates are ignored; a respawn type adds its point at the offset
            // ClearBlock later removes.
            if (x >= 0 && y >= 0 && z >= 0 && x < m_xDim && y < m_yDim && z < m_zDim)
            {
                int chunkX = x / BoxChunk.CHUNK_SIZE;
                int chunkY = y / BoxChunk.CHUNK_HEIGHT;
                int chunkZ = z / BoxChunk.CHUNK_SIZE;

                x -= BoxChunk.CHUNK_SIZE * chunkX;
                y -= BoxChunk.CHUNK_HEIGHT * chunkY;
                z -= BoxChunk.CHUNK_SIZE * chunkZ;

                m_boxes[chunkX + chunkY * m_xNum + chunkZ * m_yNum * m_xNum].SetBlock((byte)x, (byte)y, (byte)z, data);
                if (data.type == RESPAWN_TILE)
                {
                    m_respawnPoints.Add(new Vector3(chunkX * BoxChunk.CHUNK_SIZE + x, chunkY * BoxChunk.CHUNK_HEIGHT + y + 1.5f, chunkZ * BoxChunk.CHUNK_SIZE + z));
                }
            }
        }

        public bool IsBlock(int x, int y, int z)
        {
            // Out-of-map coordinates count as empty.
            if (x >= 0 && y >= 0 && z >= 0 && x < m_xDim && y < m_yDim && z < m_zDim)
            {
                int chunkX = x / BoxChunk.CHUNK_SIZE;
                int chunkY = y / BoxChunk.CHUNK_HEIGHT;
                int chunkZ = z / BoxChunk.CHUNK_SIZE;

                x -= BoxChunk.CHUNK_SIZE * chunkX;
                y -= BoxChunk.CHUNK_HEIGHT * chunkY;
                z -= BoxChunk.CHUNK_SIZE * chunkZ;

                return m_boxes[chunkX + chunkY * m_xNum + chunkZ * m_yNum * m_xNum].IsFilled((byte)x, (byte)y, (byte)z);
            }

            return false;
        }

        public byte BlockType(int x, int y, int z)
        {
            // No bounds check here, unlike IsBlock; coordinates must lie inside the map.
            int chunkX = x / BoxChunk.CHUNK_SIZE;
            int chunkY = y / BoxChunk.CHUNK_HEIGHT;
            int chunkZ = z / BoxChunk.CHUNK_SIZE;

            x -= BoxChunk.CHUNK_SIZE * chunkX;
            y -= BoxChunk.CHUNK_HEIGHT * chunkY;
            z -= BoxChunk.CHUNK_SIZE * chunkZ;

            return m_boxes[chunkX + chunkY * m_xNum + chunkZ * m_yNum * m_xNum].BlockType(x, y, z);
        }
        

        /// <summary>
        /// Cells are centred on integer coordinates with faces at .5. The midpoint of two
        /// successive plane crossings lies in the cell between them, which Math.Round names.
        /// Returns the entry point of the first filled cell, or (-1, -1, -1) past the map or the
        /// range. The cell holding the start is never tested.
        /// </summary>
        public Vector3 FindCollidePoint(Vector3 pos, Vector3 dir, float range)
        {
            Vector3 startingPos = pos;
            float distSqr = range * range;
            while ((pos - startingPos).LengthSquared() < distSqr)
            {
                pos = NearestAxisVector(pos, dir);
                Vector3 point = NearestAxisVector(pos, dir);
                Vector3 check = (pos + point) / 2;
                if (IsBlock((int)Math.Round(check.X), (int)Math.Round(check.Y), (int)Math.Round(check.Z)))
                {
                    return pos;
                }

                if (pos.X < 0 || pos.X > m_xDim ||
                    pos.Y < 0 || pos.Y > m_yDim ||
                    pos.Z < 0 || pos.Z > m_zDim)
                {
                    return new Vector3(-1, -1, -1);
                }
            }
            return new Vector3(-1, -1, -1);
        }

        /// <summary>
        /// Same walk as FindCollidePoint, but returns the rounded coordinates of the filled cell
        /// instead of the entry point.
        /// </summary>
        public Vector3 FindNearestBlock(Vector3 pos, Vector3 dir, float range)
        {
            Vector3 startingPos = pos;
            float distSqr = range * range;
            while ((pos - startingPos).LengthSquared() < distSqr)
            {
                pos = NearestAxisVector(pos, dir);
                Vector3 point = NearestAxisVector(pos, dir);
                Vector3 check = (pos + point) / 2;
                if (IsBlock((int)Math.Round(check.X), (int)Math.Round(check.Y), (int)Math.Round(check.Z)))
                {
                    return new Vector3((int)Math.Round(check.X), (int)Math.Round(check.Y), (int)Math.Round(check.Z));
                }

                if (pos.X < 0 || pos.X > m_xDim ||
                    pos.Y < 0 || pos.Y > m_yDim ||
                    pos.Z < 0 || pos.Z > m_zDim)
                {
                    return new Vector3(-1, -1, -1);
                }
            }
            return new Vector3(-1, -1, -1);
        }

        /// <summary>
        /// Same walk, returning the empty cell crossed just before the filled one; lastpos carries
        /// each crossing into the next iteration so it is computed once.
        /// </summary>
        public Vector3 FindNearestBlankAdjacent(Vector3 pos, Vector3 dir, float range)
        {
            Vector3 startingPos = pos;
            float distSqr = range * range;
            Vector3 lastpos = NearestAxisVector(pos, dir);
            while ((pos - startingPos).LengthSquared() < distSqr)
            {
                pos = lastpos;
                lastpos = NearestAxisVector(pos, dir);
                Vector3 check = (pos + lastpos) / 2;
                if (IsBlock((int)Math.Round(check.X), (int)Math.Round(check.Y), (int)Math.Round(check.Z)))
                {
                    // The axis whose plane was crossed sits on .5 (within float rounding) and sets
                    // which face was hit, so the empty cell is one step back against the ray along
                    // that axis.
                    if (Math.Abs(pos.X % 1 - .5f) < .0001f)
                    {
                        // Crossing x = 4.5 with dir.X > 0 into cell 5 returns x = 4.
                        float xOff = -Math.Sign(dir.X);
                        return new Vector3((int)Math.Round(check.X) + xOff, (int)Math.Round(check.Y), (int)Math.Round(check.Z));
                    }
                    else if (Math.Abs(pos.Y % 1 - .5f) < .0001f)
                    {
                        float yOff = -Math.Sign(dir.Y);
                        return new Vector3((int)Math.Round(check.X), (int)Math.Round(check.Y) + yOff, (int)Math.Round(check.Z));
                    }
                    else
                    {
                        float zOff = -Math.Sign(dir.Z);
                        return new Vector3((int)Math.Round(check.X), (int)Math.Round(check.Y), (int)Math.Round(check.Z) + zOff);
                    }
                }

                if (pos.X < 0 || pos.X > m_xDim ||
                    pos.Y < 0 || pos.Y > m_yDim ||
                    pos.Z < 0 || pos.Z > m_zDim)
                {
                    return new Vector3(-1, -1, -1);
                }
            }
            return new Vector3(-1, -1, -1);
        }

        /// <summary>
        /// For each axis, finds the ray parameter to the next half-integer plane ahead of pos, then
        /// moves pos by the smallest positive one.
        /// </summary>
        public Vector3 NearestAxisVector(Vector3 pos, Vector3 dir)
        {
            // An axis with zero direction keeps -1 and is never chosen.
            float xChange = -1;
            float yChange = -1;
            float zChange = -1;
            //find out what the change in "t" from the vector components in "dir"
            if (dir.X > 0)
            {
                // For positive pos, (int) gives the plane above: pos.X = 2.3 with dir.X = 1 gives
                // 2.5 and t = 0.2. A point already on a plane, 2.5, goes to 3.5, so every step
                // advances.
                float add = (int)pos.X + .5f;
                if (pos.X % 1 >= .5f)
                {
                    add += 1;
                }
                xChange = (add - pos.X) / dir.X;
            }
            else if (dir.X < 0)
            {
                // Mirror case: 2.7 gives 1.5, raised to 2.5; 2.5 itself goes to 1.5, so a point on
                // a plane again moves on.
                float sub = (int)pos.X - .5f;
                if (pos.X % 1 > .5f)
                {
                    sub += 1;
                }
                xChange = (sub - pos.X) / (dir.X);
            }

            if (dir.Y > 0)
            {
                float add = (int)pos.Y + .5f;
                if (pos.Y % 1 >= .5f)
                {
                    add += 1;
                }
                yChange = (add - pos.Y) / (dir.Y);
            }
            else if (dir.Y < 0)
            {
                float sub = (int)pos.Y - .5f;
                if (pos.Y % 1 > .5f)
                {
                    sub += 1;
                }
                yChange = (sub - pos.Y) / (dir.Y);
            }

            if (dir.Z > 0)
            {
                float add = (int)pos.Z + .5f;
                if (pos.Z % 1 >= .5f)
                {
                    add += 1;
                }
                zChange = (add - pos.Z) / (dir.Z);
            }
            else if (dir.Z < 0)
            {
                float sub = (int)pos.Z - .5f;
                if (pos.Z % 1 > .5f)
                {
                    sub += 1;
                }
                zChange = (sub - pos.Z) / (dir.Z);
            }


            //add the smallest positive component to the starting vector
            if (zChange > 0)
            {
                // Ties go to x over y and z, and to z over y.
                if (xChange <= 0 || zChange < xChange)
                {
                    if (yChange <= 0 || zChange <= yChange)
                    {
                        return pos + dir * zChange;
                    }
                }
            }
            if (yChange > 0)
            {
                if (xChange <= 0 || yChange < xChange)
                {
                    if (zChange <= 0 || yChange < zChange)
                    {
                        return pos + dir * yChange;
                    }
                }
            }
            return pos + dir * xChange;
        }
    }
}
