/*
 * Shows a scoreboard of player names and tag/knockout counts over a flat background. All text is
 * built once in the constructor from the screen's player lists, so it does not change afterwards,
 * and Update does nothing. hideScores drops the title and the score column and shrinks the panel.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Renderer;

namespace Screens
{
    public class ScoreDisplay
    {
        public bool IsFinal;
        string m_title;
        string m_names;
        string m_scores;
        bool m_bHideScores;

        SpriteInstance m_bg;
        public ScoreDisplay(bool isFinal, QuickEditor screen,bool hideScores)
        {
            m_bHideScores = hideScores;
            IsFinal = isFinal;
            if (IsFinal)
            {
                m_title = "Round Over: Final Scores";
            }
            else
            {
                m_title = "Scores";
            }
            // The three lists are read by the same index, so kills and deaths need at least as
            // many entries as names.
            List<string> namesList = screen.GetPlayerNames();
            List<int> kills = screen.GetPlayerKills();
            List<int> deaths = screen.GetPlayerDeaths();

            m_names = "Name\n";
            m_scores = "Tags/Knockouts\n";
            for (int i = 0; i < namesList.Count; i++)
            {
                m_names += namesList[i] + "\n";
                m_scores += kills[i] + "/" + deaths[i] + "\n";
            }
            m_bg = TextureContainer.GetSprite("images/menuBg", new Vector2(0,0), 10.0f);
            m_bg.FlatColor = true;
            if (m_bHideScores)
            {
                // The panel is 50 units tall per player, plus one row for the header. Its centre
                // is set half that height below -150, so its top edge lines up with the name text
                // at y = -150.
                m_bg.SurfaceScale = new Vector2(500, (namesList.Count + 1) * 50);
                m_bg.Position = new Vector2(-100, -150 + (namesList.Count + 1) * 50 / 2.0f);
                return;
            }
            // With scores shown, the panel grows by 150 but keeps the same centre, so it extends
            // 75 further up and down. Three players give an 800x350 panel spanning y -225 to 125,
            // which covers the title at -200.
            m_bg.SurfaceScale = new Vector2(800, (namesList.Count + 1) * 50 + 150);
            m_bg.Position = new Vector2(20, -150 + (namesList.Count + 1) * 50 / 2.0f);
        }

        public void Draw(TimeTracker gametime)
        {
            if (!m_bHideScores)
            {
                SceneRenderer.DrawStringCentered(fonts.SmallText, m_title, new Vector2(0, -200), Color.Black, 1000.0f);
            }
            SceneRenderer.DrawString(fonts.SmallText, m_names, new Vector2(-300, -150), Color.Black, 1000.0f);
            if (!m_bHideScores)
            {
                SceneRenderer.DrawString(fonts.SmallText, m_scores, new Vector2(100, -150), Color.Black, 1000.0f);
            }
            m_bg.Draw(gametime);
        }

        public void Update(TimeTracker gametime)
        {
        }
    }
}
