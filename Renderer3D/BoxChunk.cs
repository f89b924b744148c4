/*
 * Stores one 16×16×16 chunk of block types in a flat array, plus links to the six neighbouring
 * chunks. SetBlock and ClearBlock keep HasTile current. They flag this chunk, and any neighbour
 * sharing the edited face, as Modified. IsFilled follows the links for coordinates outside the
 * chunk. The owner attaches a pooled renderable through CompileRenderable, and Draw only draws
 * while one is attached.
 */
namespace Renderer3D
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Renderer;
    using Primitives3D;

    public class BoxChunk
    {
        /// <summary>
        /// CHUNK_SIZE is the extent along x and z and CHUNK_HEIGHT the extent along y, so the block
        /// array holds 16 * 16 * 16 = 4096 entries.
        /// </summary>
        public const short CHUNK_SIZE = 16;
        public const short CHUNK_HEIGHT = 16;

        /// <summary>
        /// Cell (x, y, z) lives at x + y*16 + z*256, so (3, 2, 1) is index 3 + 32 + 256 = 291.
        /// </summary>
        private blockdata[] m_data;
        
        private ProcessedCubeShape      m_renderable;
        private bool m_modified;

        /// <summary>
        /// Above is the neighbour at lower y and below the one at higher y; back is at lower z and
        /// front at higher z. A null link makes IsFilled report empty on that side.
        /// </summary>
        private BoxChunk m_left;
        private BoxChunk m_right;
        private BoxChunk m_above;
        private BoxChunk m_below;
        private BoxChunk m_front;
        private BoxChunk m_back;

        /// <summary>
        /// Frame counter value at the last draw or confirmation; the owner rebuilds a chunk whose
        /// value has fallen more than 10 frames behind.
        /// </summary>
        public int MyDrawCount;

        /// <summary>
        /// IsFull is set when the renderable's Init returns false and is reset by ClearBlock;
        /// HasTile is true while any cell has a nonzero type.
        /// </summary>
        public bool IsFull;
        public bool HasTile;

        public BoxChunk()
        {
            m_data = new blockdata[CHUNK_SIZE * CHUNK_HEIGHT * CHUNK_SIZE];
            m_renderable = null;
            m_left = null;
            m_right = null;
            m_above = null;
            m_below = null;
            m_front = null;
            m_back = null;

            m_modified = false;
        }

        public void SetSurrounded(BoxChunk above,
                                  BoxChunk below,
                                  BoxChunk left,
                                  BoxChunk right,
                                  BoxChunk forward,
                                  BoxChunk back)
        {
            m_above = above;
            m_below = below;
            m_left = left;
            m_right = right;
            m_front = forward;
            m_back = back;
        }

        public ProcessedCubeShape RenderableComponent
        {
            get { return m_renderable; }
        }

        public void Draw(TimeTracker gameTime, Matrix world, Matrix view, Matrix proj, Vector3 camPos, int numDraw)
        {
            if (m_renderable != null)
            {
                m_renderable.Draw(world, view, proj, 9, camPos, false);
                // Stamping both counters with the current frame keeps the pooled renderable from
                // being handed to another chunk.
                m_renderable.DrawCount = numDraw;
                MyDrawCount = numDraw;
            }
        }

        public void SetNullRenderable(){
            m_renderable = null;
        }


        public void CompileRenderable(GraphicsDevice device, ProcessedCubeShape renderable)
        {
            m_modified = false;
            m_renderable = renderable;

            // When Init returns false the chunk is flagged IsFull and keeps no renderable, so the
            // owner skips compiling it until ClearBlock resets the flag.
            if (!m_renderable.Init(device, this))
            {
                IsFull = true;
                m_renderable = null;
            }
        }

        public bool Modified
        {
            get { return m_modified; }
            set { m_modified = value; }
        }

        public bool Renders
        {
            get { return m_renderable != null; }
        }

        public void SetBlock(byte x, byte y, byte z, blockdata data)
        {
            // Only a change of type is stored and flags chunks; rewriting the same type changes
            // nothing. Coordinates are not range-checked and must each lie in 0..15.
            if (m_data[x + y * CHUNK_SIZE + z * CHUNK_SIZE * CHUNK_HEIGHT].type != data.type)
            {
                m_data[x + y * CHUNK_SIZE + z * CHUNK_SIZE * CHUNK_HEIGHT] = data;

                SetModifieds(x, y, z);
            }

            if (!HasTile && data.type > 0)
            {
                HasTile = true;
            }

            // Writing an empty type forces a scan of all 4096 cells; the first nonzero cell
            // returns early with HasTile still true.
            if (HasTile && data.type == 0)
            {
                for (int i = 0; i < m_data.Length; i++)
                {
                    if (m_data[i].type > 0)
                    {
                        return;
                    }
                }
                HasTile = false;
            }
        }

        public void ClearBlock(byte x, byte y, byte z)
        {
            if (m_data[x + y * CHUNK_SIZE + z * CHUNK_SIZE * CHUNK_HEIGHT].type != 0)
            {
                m_data[x + y * CHUNK_SIZE + z * CHUNK_SIZE * CHUNK_HEIGHT].type = 0;

                SetModifieds(x, y, z);
            }
            // Any clear resets IsFull, letting the owner try to compile this chunk again.
            IsFull = false;
            if (HasTile)
            {
                for (int i = 0; i < m_data.Length; i++)
                {
                    if (m_data[i].type > 0)
                    {
                        return;
                    }
                }
                HasTile = false;
            }
        }

        public void SetModifieds(byte x, byte y, byte z)
        {
            m_modified = true;

            // One check per axis, so a corner block such as (0, 15, 7) flags this chunk, left and
            // below.
            if (x == 0 && m_left != null)
            {
                m_left.Modified = true;
            }
            else if (x == CHUNK_SIZE - 1 && m_right != null)
            {
                m_right.Modified = true;
            }

            if (y == 0 && m_above != null)
            {
                m_above.Modified = true;
            }
            else if (y == CHUNK_HEIGHT - 1 && m_below != null)
            {
                m_below.Modified = true;
            }

            if (z == 0 && m_back != null)
            {
                m_back.Modified = true;
            }
            else if (z == CHUNK_SIZE - 1 && m_front != null)
            {
                m_front.Modified = true;
            }
        }
        

        public bool IsFilled(short x, short y, short z)
        {
            // An out-of-range coordinate is shifted into the neighbour on that side, e.g. x = -1
            // becomes left.IsFilled(15, y, z). Axes resolve x, then y, then z, so a diagonal
            // offset passes through successive neighbours.
            if (x < 0)
            {
                return m_left != null && m_left.IsFilled((short)(x + CHUNK_SIZE), y, z);
            }
            else if (x >= CHUNK_SIZE)
            {
                return (m_right != null && m_right.IsFilled((short)(x - CHUNK_SIZE), y, z));
            }

            if (y < 0)
            {
                return m_above != null && m_above.IsFilled(x, (short)(y + CHUNK_HEIGHT), z);
            }
            else if (y >= CHUNK_HEIGHT)
            {
                return m_below != null && m_below.IsFilled(x, (short)(y - CHUNK_HEIGHT), z);
            }

            if (z < 0)
            {
                return m_back != null && m_back.IsFilled(x, y, (short)(z + CHUNK_SIZE));
            }
            else if (z >= CHUNK_SIZE)
            {
                return m_front != null && m_front.IsFilled(x, y, (short)(z - CHUNK_SIZE));
            }

            return m_data[x + y * CHUNK_SIZE + z * CHUNK_SIZE * CHUNK_HEIGHT].type > 0;
        }

        public byte BlockType(int x, int y, int z)
        {
            // Unlike IsFilled, there is no range check; callers must pass local coordinates.
            return m_data[x + y * CHUNK_SIZE + z * CHUNK_SIZE * CHUNK_HEIGHT].type;
        }
    }
}
