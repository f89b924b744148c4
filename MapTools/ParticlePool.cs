/*
 * Keeps short-lived cube particles in five parallel lists that share one index. AddParticle
 * appends to all of them. Update moves each particle by its velocity and removes it from every
 * list once its timer runs out. Draw instances the survivors through one shape handler in two
 * batches, one per view choice.
 */
using System.Collections.Generic;
using Primitives3D;
using Renderer3D;
using Microsoft.Xna.Framework;
using Renderer;

namespace MapTools
{
    static class ParticlePool
    {
        static ShapeInstanceHandler m_instanceHandle;
        static List<Vector3> m_positions;
        static List<int> m_timers;
        static List<Vector3> m_velocities;
        static List<Matrix> m_views;
        static List<bool> m_staticView;

        public static void Init()
        {
            m_timers = new List<int>();
            m_positions = new List<Vector3>();
            m_velocities = new List<Vector3>();
            m_staticView = new List<bool>();
            m_views = new List<Matrix>();
            CubePrimitive prim = new CubePrimitive(SceneRenderer.GetGraphicsDevice(),(byte)Colors.Lavender);
            m_instanceHandle = new ShapeInstanceHandler(0, prim);
        }
        
        public static void AddParticle(Vector3 pos,Vector3 vel, Matrix passedView, bool staticView)
        {
            // Each particle starts with 300 ms. Draw scales it by timer/300, so it shrinks toward
            // nothing as the timer runs down.
            m_timers.Add(300);
            m_positions.Add(pos);
            m_velocities.Add(vel);
            m_staticView.Add(staticView);
            m_views.Add(passedView);
           
        }

        public static void Update(TimeTracker gameTime)
        {
            // Walks backwards so that RemoveAt never shifts an unvisited entry into the current
            // index; all five lists lose the same index so they stay aligned.
            for (int i = m_timers.Count - 1; i >= 0; i--)
            {
                m_timers[i] -= gameTime.ElapsedMilli;
                if (m_timers[i] > 0)
                {
                    m_positions[i] += m_velocities[i] * gameTime.FractionOfSecond;
                }
                else
                {
                    m_timers.RemoveAt(i);
                    m_positions.RemoveAt(i);
                    m_velocities.RemoveAt(i);
                    m_views.RemoveAt(i);
                    m_staticView.RemoveAt(i);
                }
            }
        }

        public static void Draw(TimeTracker gameTime, Camera cam)
        {
            // This is the camera's yaw and pitch with no translation, applied to every cube so its
            // faces turn with the camera.
            Matrix viewMatr = Matrix.CreateFromYawPitchRoll(cam.Yaw, cam.Pitch, 0f);
           
            // The handler is cleared before each batch, so it holds only that pass's instances.
            m_instanceHandle.ClearList();
            for(int i = 0;i<m_positions.Count;i++)
            {
                if (!m_staticView[i])
                {
                    // The scale is 0.15·timer/300, so a particle with 150 ms left is drawn at
                    // 0.075.
                    Matrix shapeMat = viewMatr * Matrix.CreateScale((0.15f) * (m_timers[i] / (float)300)) * Matrix.CreateTranslation(m_positions[i]);
                    m_instanceHandle.AddRegisteredShape(shapeMat);
                }
            }
            m_instanceHandle.Draw(cam.ViewMatrix, cam.ProjectionMatrix, cam.Position);
            
            m_instanceHandle.ClearList();
            Matrix staticViewMatrix=Matrix.Identity;
            for (int i = 0; i < m_positions.Count; i++)
            {
                if (m_staticView[i])
                {
                    // Each static particle overwrites this value, so the batch is drawn with the
                    // stored view of the last static particle in the list, or with Identity when
                    // there are none.
                    staticViewMatrix = m_views[i];
                    Matrix shapeMat = viewMatr * Matrix.CreateScale((0.15f) * (m_timers[i] / (float)300)) * Matrix.CreateTranslation(m_positions[i]);
                    m_instanceHandle.AddRegisteredShape(shapeMat);
                }
            }
            m_instanceHandle.Draw(staticViewMatrix, cam.ProjectionMatrix, cam.Position);
            
        }
    }
}
