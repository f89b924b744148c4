using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the one real Game1 of the test process on a thread of its own (the GL context lives
/// there) and steps it frame by frame, with pad One driven through the pad stand-in.
/// </summary>
public sealed class GameDriver
{
    static readonly Lazy<GameDriver> s_shared = new Lazy<GameDriver>(() => new GameDriver());
    public static GameDriver Shared { get { return s_shared.Value; } }

    readonly BlockingCollection<Action> m_work = new BlockingCollection<Action>();
    public Game1 Game;
    public string DataFolder;

    /// <summary>
    /// Set before the first use of Shared to share a parent's session folder (a test's peer).
    /// </summary>
    public static string NetFolder;

    GameDriver()
    {
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        // Saved data and session registrations of this run stay in a folder of its own.
        DataFolder = Path.Combine(Path.GetTempPath(), "MineNShootTests-" + Environment.ProcessId);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(DataFolder, "data"));
        Environment.SetEnvironmentVariable("MINENSHOOT_NET_DIR", NetFolder ?? Path.Combine(DataFolder, "sessions"));
        Thread thread = new Thread(() =>
        {
            foreach (Action a in m_work.GetConsumingEnumerable())
            {
                a();
            }
        });
        thread.IsBackground = true;
        thread.Start();
        Do(() =>
        {
            Game = new Game1();
            Game.RunOneFrame();
        });
    }

    /// <summary>
    /// Runs the action on the game's thread and hands back what it threw.
    /// </summary>
    public T Get<T>(Func<T> f)
    {
        T result = default(T);
        Exception error = null;
        using (ManualResetEventSlim done = new ManualResetEventSlim())
        {
            m_work.Add(() =>
            {
                try { result = f(); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            done.Wait();
        }
        if (error != null)
        {
            throw new Exception("on the game thread", error);
        }
        return result;
    }

    public void Do(Action a)
    {
        Get(() => { a(); return 0; });
    }

    public void Frames(int n)
    {
        Do(() =>
        {
            for (int i = 0; i < n; i++)
            {
                Game.RunOneFrame();
            }
        });
    }

    /// <summary>
    /// Steps frames until the condition, checked on the game thread, holds; throws after ms.
    /// </summary>
    public void Until(Func<bool> condition, int ms)
    {
        System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
        while (!Get(condition))
        {
            if (watch.ElapsedMilliseconds > ms)
            {
                throw new TimeoutException("Condition not met in " + ms + " ms");
            }
            Frames(1);
        }
    }

    /// <summary>
    /// Steps frames for ms of real time (the game's timers run on real time).
    /// </summary>
    public void Wait(int ms)
    {
        System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
        while (watch.ElapsedMilliseconds < ms)
        {
            Frames(1);
        }
    }

    /// <summary>
    /// Holds the pad in the given state for the given frames, then lets go for one frame.
    /// </summary>
    public void Hold(GamePadState state, int frames)
    {
        GamePadStandIn.SetState(PlayerIndex.One, state);
        Frames(frames);
        GamePadStandIn.SetState(PlayerIndex.One, new GamePadState());
        Frames(1);
    }

    public void Press(params Buttons[] buttons)
    {
        foreach (Buttons b in buttons)
        {
            Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, b), 1);
        }
    }

    /// <summary>
    /// A fresh title screen with no pad claiming the menu, as at start.
    /// </summary>
    public void ToTitle()
    {
        Do(() =>
        {
            Screens.ScreenStorage.ClearScreens();
            ControlManager.ActiveMenuIndex = -1;
            new Screens.StartScreen(Game.GraphicsDevice, Game.Camera, Game);
        });
        GamePadStandIn.SetState(PlayerIndex.One, new GamePadState());
        Frames(2);
    }

    /// <summary>
    /// From the title: claim the menu with a press of A and wait for the main menu.
    /// </summary>
    public void ToMainMenu()
    {
        ToTitle();
        Press(Buttons.A);
        Frames(1);
    }

    public Screens.Screen Top
    {
        get { return Get(() => Screens.ScreenStorage.TopScreen()); }
    }

    /// <summary>
    /// True once Game.Exit has reached the platform, which ends the run loop.
    /// </summary>
    public bool IsExiting()
    {
        object platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
        return (int)platform.GetType().GetField("_isExiting", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(platform) > 0;
    }
}
