/*
 * Pushes an axis-aligned box out of the solid unit cells of a chunked block level.
 * FindValidObjectSpot scans the cells around the box. For each solid cell it overlaps, it works
 * out per axis how far back along the velocity the box must move to clear that cell, using only
 * faces whose neighbour FillAllowedEscapes reports as open. The smallest such move found is
 * applied and that velocity component is zeroed. The call then repeats on the moved box until no
 * move is found or the depth counter reaches 15. Both lists are scratch buffers shared by every
 * call on one instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Renderer3D;
using Microsoft.Xna.Framework.Input;

namespace LevelPhysics
{
    public class LevelManager
    {
        ChunkedShapeHoldingBigBox m_level;
        /// <summary>
        /// Open face directions of the cell being tested; FillAllowedEscapes rewrites it for every
        /// overlapping cell, and it holds at most six unit vectors.
        /// </summary>
        List<Vector3> m_allowedEscapes;
        /// <summary>
        /// Candidate single-axis moves from one pass, at most one per overlapping cell. Each is a
        /// fraction of the velocity on its axis, negative when it points back against a positive
        /// velocity.
        /// </summary>
        List<Vector3> m_minimalEscapes;
        public LevelManager(ChunkedShapeHoldingBigBox level)
        {
            m_level = level;
            m_allowedEscapes = new List<Vector3>(6);
            m_minimalEscapes = new List<Vector3>(27);
        }

        /// <summary>
        /// Outputs the box centre and velocity after resolving overlaps. Cells are unit cubes
        /// centred on integer coordinates, so the scan widens the box by one on each side to reach
        /// every cube that could touch it. count is the recursion depth: each nested pass adds one,
        /// and nesting stops once it reaches 15. When nothing overlaps, newPos is the unchanged
        /// centre and newVel equals vel.
        /// </summary>
        public void FindValidObjectSpot(BoundingBox b,
            Vector3 vel,out Vector3 newPos, out Vector3 newVel,int count)
        {
            newPos = (b.Min + b.Max) / 2.0f;
            newVel = vel;
            m_minimalEscapes.Clear();
            
            BoundingBox cb = new BoundingBox();
            for (int x = (int)Math.Floor(b.Min.X - 1); 
                x <= (int)Math.Ceiling(b.Max.X + 1); x++)
            {
                for (int y = (int)Math.Floor(b.Min.Y - 1); 
                    y <= (int)Math.Ceiling(b.Max.Y + 1); y++)
                {
                    for (int z = (int)Math.Floor(b.Min.Z - 1);
                        z <= (int)Math.Ceiling(b.Max.Z + 1); z++)
                    {
                        if (!m_level.IsBlock(x, y, z))
                        {
                            continue;
                        }

                        // The solid cell at (x, y, z) spans half a unit either side of its integer
                        // coordinate.
                        cb.Max = new Vector3(x + 0.5f, y + 0.5f, z + 0.5f);
                        cb.Min = new Vector3(x - 0.5f, y - 0.5f, z - 0.5f);
                        
                        if (cb.Intersects(b))
                        {
                            // Only faces of this cell with an empty neighbour may be used to push
                            // the box out, so a face pressed against another block is never
                            // chosen.
                            FillAllowedEscapes(x, y, z);

                            // 2.0 marks an axis with no usable escape; the < 2.0 checks below keep
                            // such an axis from being added when it wins the comparison.
                            Vector3 testX = new Vector3(2.0f, 0.0f, 0.0f);
                            Vector3 testY = new Vector3(0.0f, 2.0f, 0.0f);
                            Vector3 testZ = new Vector3(0.0f, 0.0f, 2.0f);
                            
                            // Moving in +X, the box hits the cell's -X face, so backing out needs
                            // the -X neighbour to be open. The value is penetration depth over
                            // speed, the fraction of the velocity to undo: with vel.X = 2, b.Max.X
                            // = 3.2 and cb.Min.X = 3.0 it is -0.2 / 2 = -0.1. A zero velocity
                            // component leaves the 2.0 marker in place.
                            if (vel.X > 0.0f && 
                                m_allowedEscapes.Contains(new Vector3(-1, 0, 0)))
                            {
                                testX.X = -1.0f * (b.Max.X - cb.Min.X) / (Math.Abs(vel.X));
                            }
                            else if(vel.X < 0.0f &&
                                m_allowedEscapes.Contains(new Vector3(1, 0, 0)))
                            {
                                testX.X = 1.0f * (cb.Max.X - b.Min.X) / (Math.Abs(vel.X));
                            }

                            if (vel.Y > 0.0f &&
                                m_allowedEscapes.Contains(new Vector3(0, -1, 0)))
                            {
                                testY.Y = -1.0f * (b.Max.Y - cb.Min.Y) / (Math.Abs(vel.Y));
                            }
                            else if (vel.Y < 0.0f &&
                                m_allowedEscapes.Contains(new Vector3(0, 1, 0)))
                            {
                                testY.Y = 1.0f * (cb.Max.Y - b.Min.Y) / (Math.Abs(vel.Y));
                            }

                            if (vel.Z > 0.0f &&
                                m_allowedEscapes.Contains(new Vector3(0, 0, -1)))
                            {
                                testZ.Z = -1.0f * (b.Max.Z - cb.Min.Z) / (Math.Abs(vel.Z));
                            }
                            else if (vel.Z < 0.0f &&
                                m_allowedEscapes.Contains(new Vector3(0, 0, 1)))
                            {
                                testZ.Z = 1.0f * (cb.Max.Z - b.Min.Z) / (Math.Abs(vel.Z));
                            }

                            // Only an axis whose magnitude is strictly the smallest gives a
                            // candidate; if two axes tie for smallest, this cell adds nothing.
                            if (Math.Abs(testX.X) < Math.Abs(testY.Y) &&
                                Math.Abs(testX.X) < Math.Abs(testZ.Z))
                            {
                                if (testX.X < 2.0f)
                                {
                                    m_minimalEscapes.Add(testX);
                                }
                            }
                            else if (Math.Abs(testY.Y) < Math.Abs(testX.X) &&
                                Math.Abs(testY.Y) < Math.Abs(testZ.Z))
                            {
                                if (testY.Y < 2.0f)
                                {
                                    m_minimalEscapes.Add(testY);
                                }
                            }
                            else if(Math.Abs(testZ.Z) < Math.Abs(testX.X) &&
                                Math.Abs(testZ.Z) < Math.Abs(testY.Y))
                            {
                                if (testZ.Z < 2.0f)
                                {
                                    m_minimalEscapes.Add(testZ);
                                }
                            }
                        }
                    }
                }
            }

            // Among all overlapping cells the candidate with the smallest total magnitude wins; on
            // equal totals the earliest one found is kept.
            if (m_minimalEscapes.Count > 0)
            {
                int ind = 0;
                for (int i = 1; i < m_minimalEscapes.Count; i++)
                {
                    if ((Math.Abs(m_minimalEscapes[i].X)) + (Math.Abs(m_minimalEscapes[i].Y)) + (Math.Abs(m_minimalEscapes[i].Z) ) <
                        (Math.Abs(m_minimalEscapes[ind].X)) + (Math.Abs(m_minimalEscapes[ind].Y)) + (Math.Abs(m_minimalEscapes[ind].Z)))
                    {
                        ind = i;
                    }
                }

                // Each candidate has one non-zero axis, and this picks that axis. Scaling by the
                // speed on that axis turns the fraction back into a distance. The extra 0.001
                // against the velocity leaves a small gap from the face: in the example above the
                // centre moves by -0.2 - 0.001 in X.
                if (m_minimalEscapes[ind].X != 0.0f)
                {
                    newPos = newPos + m_minimalEscapes[ind] * Math.Abs(vel.X) + new Vector3(-Math.Sign(vel.X) * 0.001f,0.0f,0.0f);
                    newVel.X = 0.0f;
                }
                else if (m_minimalEscapes[ind].Y != 0.0f)
                {
                    newPos = newPos + m_minimalEscapes[ind] * Math.Abs(vel.Y) + new Vector3(0.0f, -Math.Sign(vel.Y) * 0.001f, 0.0f);
                    newVel.Y = 0.0f;
                }
                else
                {
                    newPos = newPos + m_minimalEscapes[ind] * Math.Abs(vel.Z) + new Vector3(0.0f,0.0f, -Math.Sign(vel.Z) * 0.001f);
                    newVel.Z = 0.0f;
                }
                // The box is shifted by the same offset as its centre and the reduced velocity is
                // carried forward, so the next pass resolves any cell still overlapping. The
                // nested call overwrites both outputs, so the caller gets the result of the
                // deepest pass.
                Vector3 diff = newPos - (b.Min + b.Max) / 2.0f;
                b.Min = b.Min + diff;
                b.Max = b.Max + diff;
                vel = newVel;
                if (count < 15)
                {
                    FindValidObjectSpot(b, vel, out newPos, out newVel, count + 1);
                }
            }
        }

        /// <summary>
        /// Rebuilds m_allowedEscapes for the cell at (x, y, z), adding the unit direction toward
        /// each of its six face neighbours that is not a block.
        /// </summary>
        private void FillAllowedEscapes(int x, int y, int z)
        {
            m_allowedEscapes.Clear();
            if (!m_level.IsBlock(x - 1, y, z))
            {
                m_allowedEscapes.Add(new Vector3(-1, 0, 0));
            }
            if (!m_level.IsBlock(x + 1, y, z))
            {
                m_allowedEscapes.Add(new Vector3(1, 0, 0));
            }
            if (!m_level.IsBlock(x, y - 1, z))
            {
                m_allowedEscapes.Add(new Vector3(0, -1, 0));
            }
            if (!m_level.IsBlock(x, y + 1, z))
            {
                m_allowedEscapes.Add(new Vector3(0, 1, 0));
            }
            if (!m_level.IsBlock(x, y, z - 1))
            {
                m_allowedEscapes.Add(new Vector3(0, 0, -1));
            }
            if (!m_level.IsBlock(x, y, z + 1))
            {
                m_allowedEscapes.Add(new Vector3(0, 0, 1));
            }
        }

        /// <summary>
        /// Exposes the level grid this manager tests boxes against.
        /// </summary>
        public ChunkedShapeHoldingBigBox ChunkedLevel
        {
            get
            {
                return m_level;
            }
        }
    }
}
