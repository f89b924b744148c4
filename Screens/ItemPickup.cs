/*
 * A pickup cube that falls, slows down horizontally and flags itself for removal after two
 * minutes. Each instance only registers its box with a shared per-type renderer in Draw. The
 * static FullDraw then draws every handler that has registrations and clears them, so it must
 * follow the frame's Draw calls.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SceneComponents;
using Renderer3D;
using Primitives3D;
using Microsoft.Xna.Framework.Graphics;
using MapTools;

namespace Screens
{
    public class ItemPickup : LevelObject
    {
        /// <summary>
        /// Shared by all pickups. The 64 handlers are built on first construction and indexed by
        /// type, so m_type must be below 64.
        /// </summary>
        static List<ShapeInstanceHandler> m_cubeReps;
        byte m_type;
        public short Index;
        int m_iTimer;

        public ItemPickup() : base(0.7f + RandomGen.GetRand(0, 0.01f), 0.7f + RandomGen.GetRand(0, 0.01f), 0.7f + RandomGen.GetRand(0, 0.01f), true, true, (int)OBJECT_GROUPS.PLAYER_PICKUP)
        {
            m_iTimer = 0;
            Position = new Vector3(40, 20, 40);
            if (m_cubeReps == null)
            {
                m_cubeReps = new List<ShapeInstanceHandler>();

                for (byte i = 0; i < 64; i++)
                {
                    CubePrimitive prim = new CubePrimitive(Renderer.SceneRenderer.GetGraphicsDevice(), i);
                    m_cubeReps.Add(new ShapeInstanceHandler(0, prim));
                }
            }

            Index = 0;
            m_type = 1;
        }

        /// <summary>
        /// Resets identity and lifetime for reuse without touching position or velocity.
        /// </summary>
        public void ReInit(byte type, short ind)
        {
            Index = ind;
            m_type = type;
            m_iTimer = 0;
        }

        public byte Type
        {
            get { return m_type; }
        }

        public void Draw(TimeTracker gameTime)
        {
            m_cubeReps[m_type].AddRegisteredShape(Matrix.CreateScale(Size) * Matrix.CreateTranslation(Position));

        }

        public static void FullDraw(Camera cam)
        {
            for (int i = 0; i < m_cubeReps.Count; i++)
            {
                if (m_cubeReps[i].NumRegistered > 0)
                {
                    m_cubeReps[i].Draw(cam.ViewMatrix, cam.ProjectionMatrix, cam.Position);
                    m_cubeReps[i].ClearList();
                }
            }
        }

        public void Update(TimeTracker gameTime)
        {
            // Applies gravity of 10 units per second squared, then horizontal drag that removes
            // FractionOfSecond of the horizontal speed: at 1/60 s, a horizontal speed of 6 drops
            // to 5.9.
            Velocity -= new Vector3(0, gameTime.FractionOfSecond * 10, 0);
            Velocity -= new Vector3(Velocity.X, 0, Velocity.Z) * gameTime.FractionOfSecond;
            // Horizontal drift below 0.01 is zeroed so the cube comes to rest.
            if (new Vector3(Velocity.X, 0, Velocity.Z).Length() < 0.01f)
            {
                Velocity = new Vector3(0, Velocity.Y, 0);
            }

            m_iTimer += gameTime.ElapsedMilli;

            // 120 * 1000 ms is two minutes. Destroy only sets a flag, and this method still runs
            // on later calls.
            if (m_iTimer > 120 * 1000)
            {
                Destroy = true;
            }

            base.Update(gameTime);
        }
    }
}
