using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

/// <summary>
/// Loads sound effects from Content/&lt;name&gt;.wav once each, and plays the sounds queued during a
/// frame when Update runs.
/// </summary>
public static class SoundManager
{
    private struct QueuedSound
    {
        public SoundEffect Sound;
        public float Volume;
        public float Pitch;
        /// <summary>
        /// Milliseconds left before the sound starts.
        /// </summary>
        public int Delay;
    }

    private static ContentManager m_content;
    private static Dictionary<string, SoundEffect> m_loaded;
    private static List<QueuedSound> m_queue;

    /// <summary>
    /// How many sounds have started, and the name of the last one, so a test can see a sound play.
    /// </summary>
    public static int PlayedCount { get; private set; }
    public static string LastPlayed { get; private set; }

    public static void Initialize(ContentManager content)
    {
        m_content = content;
        m_loaded = new Dictionary<string, SoundEffect>();
        m_queue = new List<QueuedSound>();
        PlayedCount = 0;
        LastPlayed = null;
    }

    /// <summary>
    /// name is relative to the content folder and has no extension, e.g. "sounds/click2".
    /// </summary>
    public static SoundEffect GetSoundEffect(string name)
    {
        SoundEffect sfx;
        if (!m_loaded.TryGetValue(name, out sfx))
        {
            using (Stream s = TitleContainer.OpenStream(Path.Combine(m_content.RootDirectory, name + ".wav")))
            {
                sfx = SoundEffect.FromStream(s);
            }
            sfx.Name = name;
            m_loaded[name] = sfx;
        }
        return sfx;
    }

    public static void AddSoundToPlay(SoundEffect sfx)
    {
        AddSoundToPlay(sfx, 1f, 0f, 0);
    }

    public static void AddSoundToPlay(SoundEffect sfx, float volume)
    {
        AddSoundToPlay(sfx, volume, 0f, 0);
    }

    public static void AddSoundToPlay(SoundEffect sfx, float volume, float pitch)
    {
        AddSoundToPlay(sfx, volume, pitch, 0);
    }

    /// <summary>
    /// delay is in milliseconds: the sound starts once that much game time has passed.
    /// </summary>
    public static void AddSoundToPlay(SoundEffect sfx, float volume, float pitch, int delay)
    {
        QueuedSound q = new QueuedSound();
        q.Sound = sfx;
        q.Volume = volume;
        q.Pitch = pitch;
        q.Delay = delay;
        m_queue.Add(q);
    }

    public static void Update(TimeTracker gameTime)
    {
        int x = 0;
        while (x < m_queue.Count)
        {
            QueuedSound q = m_queue[x];
            q.Delay -= gameTime.ElapsedMilli;
            if (q.Delay > 0)
            {
                m_queue[x] = q;
                ++x;
                continue;
            }

            q.Sound.Play(q.Volume, q.Pitch, 0f);
            PlayedCount++;
            LastPlayed = q.Sound.Name;
            m_queue.RemoveAt(x);
        }
    }
}
