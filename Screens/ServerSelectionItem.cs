/*
 * A menu entry for one found network session, showing the host's gamertag, a player count and a
 * square coloured by ping. The name and count are read once in the constructor. Update recolours
 * the square from the session's quality-of-service data.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Renderer;
using Microsoft.Xna.Framework.Net;

namespace Screens
{
    public class ServerSelectionItem : MenuSelectionItem
    {
        AvailableNetworkSession m_session;
        string hostName;
        string playerCount;
        SpriteInstance m_spr;

        public ServerSelectionItem(AvailableNetworkSession session,MenuAction a)
        {
            ActivationAction = a;
            m_session = session;
            hostName = m_session.HostGamertag;
            // Shown as current over capacity, where capacity is current players plus open public
            // slots: 3 players with 5 open slots give 3/8.
            playerCount = m_session.CurrentGamerCount + "/" +
                (m_session.CurrentGamerCount + m_session.OpenPublicGamerSlots);
            m_spr = TextureContainer.GetSprite("images/whitesquare", new Vector2(), 1000);
            m_spr.WidthScale = 50.0f;
            m_spr.Color = Color.Gray;

            Size = new Vector2(900, 60f);
        }

        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            Color col = Color.Black;
            // The selected entry's text is lime instead of black.
            if (IsActivated)
            {
                col = Color.Lime;
            }
            SceneRenderer.DrawString(fonts.SmallText, hostName, pos - new Vector2(300.0f,0.0f), col, 1000.0f);
            m_spr.Position = pos + new Vector2(200f, 0);
            
            SceneRenderer.DrawString(fonts.SmallText, playerCount, pos + new Vector2(100f, 0), col, 1000.0f);
            m_spr.Position = pos + new Vector2(200f, 0);
            m_spr.Draw(gameTime);
        }

        public override void Update(TimeTracker gameTime)
        {
            // Until quality data is available the colour is left as it is, gray at first.
            if (m_session.QualityOfService.IsAvailable)
            {
                Vector3 red = Color.Red.ToVector3();
                Vector3 green = Color.Lime.ToVector3();
                // Round-trip time in milliseconds, built from the TimeSpan's Milliseconds and
                // Seconds parts, divided by 500 and capped at 1. The square blends from lime at 0
                // ms to red at 500 ms or more: 125 ms gives 0.25, a quarter red. A negative value
                // falls back to gray.
                float percentage = Math.Min(1.0f,(m_session.QualityOfService.AverageRoundtripTime.Milliseconds + 
                m_session.QualityOfService.AverageRoundtripTime.Seconds*1000)/500.0f);
                if (percentage < 0.0f)
                {
                    m_spr.Color = Color.Gray;
                    return;
                }
                m_spr.Color = new Color(red * percentage + green * (1.0f - percentage));
            }
        }
    }
}
