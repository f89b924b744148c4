using Microsoft.Xna.Framework.Media;

namespace MusicPlayer
{
    /// <summary>
    /// Holds the game's music back while the Guide overlay is open and on Pause. The game ships
    /// no music, so MediaPlayer normally has nothing playing and this only keeps the state.
    /// </summary>
    public static class Mp3MusicPlayer
    {
        private static bool m_paused;
        private static bool m_heldByGuide;

        public static void Update(TimeTracker gameTime, bool guideVisible)
        {
            if (guideVisible && MediaPlayer.State == MediaState.Playing)
            {
                MediaPlayer.Pause();
                m_heldByGuide = true;
            }
            else if (!guideVisible && m_heldByGuide)
            {
                // Music picks up again when the overlay closes, unless Pause was asked for.
                m_heldByGuide = false;
                if (!m_paused)
                    MediaPlayer.Resume();
            }
        }

        public static void Pause()
        {
            m_paused = true;
            if (MediaPlayer.State == MediaState.Playing)
                MediaPlayer.Pause();
        }
    }
}
