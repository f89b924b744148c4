using System;
using System.Diagnostics;
using System.IO;
using System.Text;

/// <summary>
/// Adds up the time spent between StartTimer and EndTimer for each ProfileTypes while Enabled.
/// A timer started again before it ends (Draw inside Draw) counts once, from the outer start to
/// the outer end. GenerateOutput writes the sums to profile.txt in the working directory.
/// </summary>
public static class Profilehelper
{
    public const string OUTPUT_FILE = "profile.txt";

    private static readonly int m_numTypes = Enum.GetValues(typeof(ProfileTypes)).Length;
    private static Stopwatch[] m_watches = new Stopwatch[0];
    private static int[] m_depth = new int[0];
    private static int[] m_counts = new int[0];

    public static bool Enabled;

    public static void Init()
    {
        m_watches = new Stopwatch[m_numTypes];
        m_depth = new int[m_numTypes];
        m_counts = new int[m_numTypes];
        for (int x = 0; x < m_numTypes; ++x)
        {
            m_watches[x] = new Stopwatch();
        }
    }

    public static void StartTimer(ProfileTypes type)
    {
        if (!Enabled)
            return;

        if (m_depth[(int)type]++ == 0)
            m_watches[(int)type].Start();
    }

    public static void EndTimer(ProfileTypes type)
    {
        // A timer started before Init or while disabled has nothing to end.
        if (!Enabled || m_depth[(int)type] == 0)
            return;

        if (--m_depth[(int)type] == 0)
        {
            m_watches[(int)type].Stop();
            m_counts[(int)type]++;
        }
    }

    /// <summary>
    /// One line per type: total milliseconds, completed spans and milliseconds per span. A timer
    /// still running (Total) shows its time so far.
    /// </summary>
    public static void GenerateOutput()
    {
        StringBuilder text = new StringBuilder();
        for (int x = 0; x < m_watches.Length; ++x)
        {
            double total = m_watches[x].Elapsed.TotalMilliseconds;
            double each = m_counts[x] > 0 ? total / m_counts[x] : 0;
            text.AppendLine(string.Format("{0}: {1:F2} ms total, {2} times, {3:F3} ms each",
                (ProfileTypes)x, total, m_counts[x], each));
        }
        File.WriteAllText(OUTPUT_FILE, text.ToString());
    }
}
