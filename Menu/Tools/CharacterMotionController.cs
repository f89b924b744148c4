/*
 * Forwards controller input to a player while an editor screen's menu is active. Each input pass
 * first updates that screen's camera. It then gives the player the left stick of the controller
 * driving the menu and the camera's processed right stick. The camera lock can block this
 * forwarding.
 */
using Menu;
using Microsoft.Xna.Framework;
using Renderer3D;
using Screens;
using Renderer;

namespace Menu.Tools
{
    public class CharacterMotionController : MenuItem
    {
#region Fields

        bool m_camLock;
        NetworkablePlayer m_player;
        QuickEditor m_screen;

#endregion

        /// <summary>
        /// The lock starts off, so input is forwarded from the first call.
        /// </summary>
        public CharacterMotionController(QuickEditor screen, NetworkablePlayer player)
        {
            m_screen = screen;
            m_player = player;
            m_camLock = false;
        }
        #region Public Methods
        public override void HandleInput(TimeTracker gameTime)
        {
            if (!m_camLock)
            {
                // The camera is updated before its processed right stick is read, so the player
                // gets the stick value after this update.
                m_screen.Camera.Update(gameTime);
                Camera cam = m_screen.Camera;
                m_player.SetLeftStick(ControlManager.LeftStick(ControlManager.ActiveMenuIndex));
                m_player.SetRightStick(cam.ProcessedRightStick());
            }
        }

        #endregion
    }
}
