using System;

/// <summary>
/// The game's one random number source.
/// </summary>
public static class RandomGen
{
    private static Random m_random = new Random();

    public static void Init()
    {
        m_random = new Random();
    }

    public static float GetRand(float min, float max)
    {
        return min + (float)m_random.NextDouble() * (max - min);
    }

    /// <summary>
    /// min inclusive, max exclusive, so GetRandInt(0, list.Count) is a valid index.
    /// </summary>
    public static int GetRandInt(int min, int max)
    {
        return m_random.Next(min, max);
    }
}
