/*
 * Holds a voxel animation as a list of frames, each a ShapeHoldingBigBox, that can be turned into
 * ProcessedCubeShape render data. Frames come from a run-length-encoded binary stream, from a
 * sprite sheet laid out as a grid, or from an existing list. SaveDefinition writes the same stream
 * the binary constructor reads: a header, shared dimensions, then for each frame a series of runs
 * made of a length, a type byte and, for filled runs, an RGB colour. Once a frame is optimized
 * without keeping its original, its entry in Frames is null, so callers must read OptimizedFrames
 * from then on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Renderer;
using Primitives3D;
using Renderer3D;
using System.IO;
using Screens;
using Microsoft.Xna.Framework.Graphics;

namespace SceneComponents
{
    public class AnimComponent
    {

        /// <summary>
        /// Estimated megabytes per block, multiplied by block and frame counts to predict what a
        /// binary load will cost.
        /// </summary>
        public const float BLOCK_MEM_SIZE = 0.000034332275f;
        /// <summary>
        /// Megabyte limit that current managed memory plus the predicted cost must not exceed when
        /// invalidation is allowed.
        /// </summary>
        public const float MAX_MEM_USABLE = 220f;
        /// <summary>
        /// Editable frames; an entry becomes null after OptimizeFrame runs without
        /// maintainOriginal.
        /// </summary>
        private List<ShapeHoldingBigBox> m_frames;
        /// <summary>
        /// Null until frames are optimized; then one entry per frame, null where the frame was
        /// empty.
        /// </summary>
        private List<ProcessedCubeShape> m_framesOpt;
        public int XDim, YDim, ZDim;
        /// <summary>
        /// Set only by the binary constructor when the memory check fails; the frame list is then
        /// empty but the dimensions are still set.
        /// </summary>
        public bool Invalidated { get; set; }
        public bool Repeats { get; set; }
        public float FrameWaitTime { get; set; }

        public AnimComponent(BinaryReader reader, bool unModifiableOptimized, bool canInvalidate)
        {
            int frameStore = reader.ReadInt32();
            int frameCount = reader.ReadInt32();
            Repeats = reader.ReadBoolean();
            FrameWaitTime = reader.ReadSingle();
            int xdim = reader.ReadInt32();
            int ydim = reader.ReadInt32();
            int zdim = reader.ReadInt32();

            // The product is taken in long so huge sizes are caught instead of wrapping: 2000 x
            // 2000 x 2000 is 8,000,000,000, above int.MaxValue, so it throws.
            if (frameCount < 0 || xdim < 0 || ydim < 0 || zdim < 0 || (long)xdim * ydim * zdim > int.MaxValue)
            {
                throw new IOException("Invalid animation dimensions");
            }

            m_frames = new List<ShapeHoldingBigBox>();
            m_framesOpt = null;

            float memToSave = ((float)((long)xdim * ydim * zdim) * frameCount * BLOCK_MEM_SIZE);
            // Passing true forces a collection before measuring, and the byte count is divided by
            // one million to get megabytes.
            float usage = (System.GC.GetTotalMemory(true) / 1000f / 1000f);
            // When invalidated, no frame data is read, so the reader is left just after the
            // header.
            if (canInvalidate && usage + memToSave > MAX_MEM_USABLE)
            {
                Invalidated = true;
            }
            else
            {

                for (int i = 0; i < frameCount; i++)
                {
                    m_frames.Add(new ShapeHoldingBigBox(xdim, ydim, zdim));
                    // Cannot overflow, because the product was checked against int.MaxValue above.
                    int count = xdim * ydim * zdim;
                    int offset = 0;
                    while (count > 0)
                    {
                        int length = reader.ReadInt32();
                        // Every run must be positive and fit in what is left, so the runs add up
                        // to exactly one frame; a zero length would loop forever.
                        if (length <= 0 || length > count)
                        {
                            throw new IOException("Invalid animation run length");
                        }
                        byte type = reader.ReadByte();
                        // Type 0 marks empty blocks and carries no colour bytes; stored types are
                        // one above the block type.
                        if (type > 0)
                        {
                            Color col = new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
                            this.m_frames.Last().FillArea(offset, length, (byte)(type - 1), col);
                        }

                        count -= length;
                        offset += length;
                    }

                    // Each frame is optimized and its original dropped right after it is read, so
                    // only one full frame is kept at a time; m_frames.Last() stays the frame just
                    // added.
                    if (unModifiableOptimized)
                    {
                        if (this.m_framesOpt == null)
                        {
                            this.m_framesOpt = new List<ProcessedCubeShape>();
                        }
                        // Placeholder so index i exists for OptimizeFrame to assign.
                        this.m_framesOpt.Add(null);
                        OptimizeFrame(i, false, new Vector3(1f, 1f, 1f));
                    }
                }
            }
            this.XDim = xdim;
            this.YDim = ydim;
            this.ZDim = zdim;
        }

        /// <summary>
        /// Cuts a sprite sheet of framesX by framesY cells, each width by height pixels, into
        /// one-block-thick frames (x = 1, y = height, z = width) that repeat every 0.2 seconds.
        /// </summary>
        public AnimComponent(Microsoft.Xna.Framework.Graphics.Texture2D tex, int width, int height, int framesX, int framesY, bool unModifiableOptimized)
        {
            int frames = framesX * framesY;
            this.Repeats = true;
            this.FrameWaitTime = 0.2f;
            
            int xdim = 1;
            int ydim = height;
            int zdim = width;

            m_frames = new List<ShapeHoldingBigBox>();
            m_framesOpt = null;

            Color[] base_cols = new Color[width * height * framesX * framesY];

            tex.GetData<Color>(base_cols, 0, width * height * framesX * framesY);
            for (int i = 0; i < frames; i++)
            {
                m_frames.Add(new ShapeHoldingBigBox(xdim, ydim, zdim));
                int count = ydim * zdim;
                int offset = 0;
                // Frames run left to right, then down: with framesX = 4, frame 6 is row 1, column
                // 2.
                int frameRow = i / framesX;
                int frameCol = i % framesX;
                while (count > 0)
                {
                    // The texture row stride is framesX * width. With width = height = 8, framesX
                    // = 4, frame 6 and offset 10 (pixel x 2, y 1), the index is 16 + 2 + 256 + 32
                    // = 306.
                    Color col = base_cols[frameCol * width + (offset % width) + (frameRow * (framesX * width) * height) + (framesX * width * (offset / width))];
                    
                    // Fully transparent pixels stay empty.
                    if (col.A > 0)
                    {
                        // Y is flipped so the image's top row lands at the highest y, and z is
                        // mirrored from the pixel column; every block gets type 0.
                        this.m_frames.Last().SetBlock(0, ydim - 1 - (offset / zdim), zdim - 1 - (offset % zdim), 0, col);
                    }

                    // One pixel per step; this path does not group runs.
                    int length = 1;
                    count -= length;
                    offset += length;
                }

                if (unModifiableOptimized)
                {
                    if (this.m_framesOpt == null)
                    {
                        this.m_framesOpt = new List<ProcessedCubeShape>();
                    }
                    this.m_framesOpt.Add(null);
                    OptimizeFrame(i, false, new Vector3(1f, 1f, 1f));
                }
            }
            this.XDim = xdim;
            this.YDim = ydim;
            this.ZDim = zdim;            
        }



        /// <summary>
        /// Keeps the given list itself, not a copy, and takes its dimensions from the first frame,
        /// so an empty list throws.
        /// </summary>
        public AnimComponent(List<ShapeHoldingBigBox> boxes, float frameWaitTime, bool repeats)
        {
            this.FrameWaitTime = frameWaitTime;
            this.Repeats = repeats;
            this.m_frames = boxes;
            this.m_framesOpt = null;
            this.XDim = this.m_frames[0].XDim;
            this.YDim = this.m_frames[0].YDim;
            this.ZDim = this.m_frames[0].ZDim;

        }

        /// <summary>
        /// m_framesOpt must already hold index i, and m_frames[i] must still be present; empty
        /// frames map to null instead of a render shape.
        /// </summary>
        public void OptimizeFrame(int i, bool maintainOriginal, Vector3 scale)
        {
            if (this.m_frames[i].Empty)
            {
                this.m_framesOpt[i] = null;
            }
            else
            {
                this.m_framesOpt[i] =
                    new ProcessedCubeShape(SceneRenderer.GetGraphicsDevice(), this.m_frames[i], scale);
            }
            if (!maintainOriginal)
            {
                this.m_frames[i] = null;
            }
        }

        /// <summary>
        /// Applies the same scale on all three axes.
        /// </summary>
        public void OptimizeFrames(bool maintainOriginal, float scale)
        {
            this.OptimizeFrames(maintainOriginal, new Vector3(scale));
        }
        public void OptimizeFrames(bool maintainoriginal, Vector3 scale)
        {
            // Runs only when nothing is optimized yet, so after an optimizing constructor, calling
            // again with a new scale does nothing.
            if (this.m_framesOpt == null)
            {
                this.m_framesOpt = new List<ProcessedCubeShape>();
                for (int i = 0; i < this.m_frames.Count; i++)
                {
                    this.m_framesOpt.Add(null);
                    OptimizeFrame(i, maintainoriginal, scale);
                }
            }
        }

        public List<ShapeHoldingBigBox> Frames
        {
            get
            {
                return this.m_frames;
            }
        }
        public List<ProcessedCubeShape> OptimizedFrames
        {
            get
            {
                return this.m_framesOpt;
            }
        }

        /// <summary>
        /// Crops every frame to the union of their filled regions so all frames share one size;
        /// frames must not be empty. The leading 0 is the int the binary constructor reads into
        /// frameStore.
        /// </summary>
        public static void SaveDefinition(BinaryWriter writer, List<ShapeHoldingBigBox> frames, bool repeats, float frameTime)
        {
            BoundingBox box = GetCommonRect(frames);
            writer.Write(0);
            writer.Write(frames.Count);
            writer.Write(repeats);
            writer.Write(frameTime);

            List<ShapeHoldingBigBox> boxes = new List<ShapeHoldingBigBox>();
            for (int i = 0; i < frames.Count; i++)
            {
                boxes.Add(frames[i].ExtractShape(box));
            }

            // Every frame was cut with the same box, so the first one's dimensions stand for all.
            writer.Write(boxes[0].XDim);
            writer.Write(boxes[0].YDim);
            writer.Write(boxes[0].ZDim);
            for (int i = 0; i < frames.Count; i++)
            {
                AnimComponent.SaveFrame(writer, boxes[i]);
            }

        }
        /// <summary>
        /// Encodes one frame as runs, scanning x fastest, then y, then z. Two empty blocks, two red
        /// blocks of type 0 and one blue block of type 0 give runs (2, 0), (2, 1, red) and (1, 1,
        /// blue).
        /// </summary>
        public static void SaveFrame(BinaryWriter writer, ShapeHoldingBigBox frame)
        {
            List<byte> runTypes = new List<byte>();
            List<Color> colors = new List<Color>();
            List<int> runLengths = new List<int>();
            int length = 0;
            byte last = 0;
            Color? lastCol = null;

            for (int i = 0; i < frame.ZDim; i++)
            {
                for (int j = 0; j < frame.YDim; j++)
                {
                    for (int k = 0; k < frame.XDim; k++)
                    {
                        byte? val = frame.GetBlockType(k, j, i);
                        byte type = 0;
                        // Empty blocks keep a default colour, which the match below ignores for
                        // type 0.
                        Color col = new Color();
                        if (val.HasValue)
                        {
                            type = (byte)(val.Value + 1);
                            col = frame.GetBlockColor(k, j, i).Value;
                        }
                        // A run goes on while the type matches and either both blocks are empty or
                        // the colours match. Since last starts at 0 with no colour and length at
                        // 0, a leading empty block just grows length to 1, and nothing is flushed
                        // until length is positive.
                        if (type == last && ((!lastCol.HasValue && type == 0) || (lastCol.HasValue && lastCol.Value == col)))
                        {
                            length++;
                        }
                        else
                        {
                            if (length > 0)
                            {
                                runLengths.Add(length);
                                runTypes.Add(last);
                                if (last > 0)
                                {
                                    colors.Add(lastCol.Value);
                                }
                            }

                            last = type;
                            if (type == 0)
                            {
                                lastCol = null;
                            }
                            else
                            {
                                lastCol = col;
                            }
                            length = 1;
                        }
                    }
                }
            }
            // Flushes the final run, which the loop never writes.
            if (length > 0)
            {
                runLengths.Add(length);
                runTypes.Add(last);
                if (last > 0)
                {
                    colors.Add(lastCol.Value);
                }
            }

            // Colours exist only for filled runs, so they need their own index.
            int at = 0;
            for (int i = 0; i < runTypes.Count; i++)
            {
                writer.Write(runLengths[i]);
                writer.Write(runTypes[i]);
                if (runTypes[i] > 0)
                {
                    writer.Write(colors[at].R);
                    writer.Write(colors[at].G);
                    writer.Write(colors[at].B);
                    at++;
                }
            }
        }
        /// <summary>
        /// Widens the first frame's filled box to cover every frame's filled box.
        /// </summary>
        public static BoundingBox GetCommonRect(List<ShapeHoldingBigBox> frames)
        {
            BoundingBox main = frames[0].GetFilledRect();

            for (int i = 1; i < frames.Count; i++)
            {
                BoundingBox rect = frames[i].GetFilledRect();
                if (rect.Min.X < main.Min.X)
                {
                    main.Min.X = rect.Min.X;
                }
                if (rect.Min.Y < main.Min.Y)
                {
                    main.Min.Y = rect.Min.Y;
                }
                if (rect.Min.Z < main.Min.Z)
                {
                    main.Min.Z = rect.Min.Z;
                }
                if (rect.Max.X > main.Max.X)
                {
                    main.Max.X = rect.Max.X;
                }
                if (rect.Max.Y > main.Max.Y)
                {
                    main.Max.Y = rect.Max.Y;
                }
                if (rect.Max.Z > main.Max.Z)
                {
                    main.Max.Z = rect.Max.Z;
                }
            }
            // If the merged box is inverted on X, all three axes collapse to the point (1, 1, 1).
            if (main.Min.X > main.Max.X)
            {
                main.Max.X = main.Min.X = 1f;
                main.Max.Y = main.Min.Y = 1f;
                main.Max.Z = main.Min.Z = 1f;
            }
            return main;
        }
    }
}
