using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Renderer;

namespace Screens
{
    /// <summary>
    /// A message shown over the screen it interrupts. A, B or Start on the given controller pops it
    /// with "ErrorOccured", which the screen beneath reads in OnRegainFocus.
    /// </summary>
    public class GenericErrScreen : Screen
    {
        int m_controlIndex;
        string m_message;
        SpriteInstance m_back;

        public GenericErrScreen(int controlIndex, string message)
            : base(false, false, false)
        {
            m_controlIndex = controlIndex;
            m_message = message;
            m_back = TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 20000.0f);
            m_back.FlatColor = true;
        }

        public override void Draw(TimeTracker gameTime)
        {
            // The panel is the message's size plus a margin, in front of everything else.
            m_back.SurfaceScale = SceneRenderer.GetStringWidth(fonts.SmallText, m_message) + new Vector2(60, 60);
            m_back.Draw(gameTime);
            SceneRenderer.DrawStringCentered(fonts.SmallText, m_message, Vector2.Zero, Color.Black, 20001.0f);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (ControlManager.PressedActivate(m_controlIndex) ||
                ControlManager.PressedButton(m_controlIndex, Buttons.B) ||
                ControlManager.PressedStart(m_controlIndex))
            {
                ScreenStorage.PopScreen("ErrorOccured");
            }
        }
    }
}
