/*
 * Holds a camera's position and aim vector as plain settable state, starting at (0.5, 0.5, 0.5)
 * with an aim of (30, 0, 0). It performs no movement or input handling itself.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Renderer3D;
using MapTools;
using SceneComponents;
using Microsoft.Xna.Framework.Audio;

namespace PixelAnimator3d
{
    public class CameraController
    {
        Vector3 m_camPos;
        Vector3 m_camAim;
        public CameraController()
        {
            m_camPos = new Vector3(0.5f, 0.5f, 0.5f);
            m_camAim = new Vector3(30, 0, 0);
        }

        public Vector3 LookVec
        {
            get { return m_camAim; }
            set { m_camAim = value; }
        }
        public Vector3 CamPos
        {
            get { return m_camPos; }
            set { m_camPos = value; }
        }
    }
}
