/*
 * Runs a second game process for the online tests and talks to it over standard input and output.
 * Main, given "peer", drives GameDriver.Shared: a background thread queues stdin lines, and
 * between commands the loop advances one game frame about every 8 ms. Each command is answered by
 * one line starting with '@', built by Run from button input, waits on the top screen or reflected
 * values found with Read and shown with Show, or a level digest. Start launches the test assembly
 * as such a process, Send writes a command and reads until the '@' line, and Dispose kills the
 * process tree.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// The online tests' second process, started by them.
/// </summary>
public sealed class Peer : IDisposable
{
    Process m_process;

    public static int Main(string[] args)
    {
        // Without a "peer" argument Main only returns 0.
        if (args.Length == 0 || args[0] != "peer")
        {
            return 0;
        }
        // The session folder is passed by Start through this environment variable.
        GameDriver.NetFolder = Environment.GetEnvironmentVariable("MINENSHOOT_NET_DIR");
        GameDriver game = GameDriver.Shared;
        // Unlock runs first so the peer can take part in online sessions.
        game.Do(Unlock);
        if (args.Length > 1)
        {
            // "peer small": drawing is the slow part of a frame here (software GL), so draw small.
            game.Do(() =>
            {
                game.Game.Graphics.SynchronizeWithVerticalRetrace = false;
                game.Game.Graphics.PreferredBackBufferWidth = 320;
                game.Game.Graphics.PreferredBackBufferHeight = 180;
                game.Game.Graphics.ApplyChanges();
            });
        }
        BlockingCollection<string> lines = new BlockingCollection<string>();
        // Console.ReadLine blocks, so it runs on its own thread and the main loop keeps running
        // frames while no command waits; end of input queues "quit".
        Thread input = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.Add("quit");
        });
        input.IsBackground = true;
        input.Start();
        Stopwatch frame = Stopwatch.StartNew();
        while (true)
        {
            string line;
            // Waits only for the rest of the 8 ms slot, e.g. 5 ms when 3 ms have passed; on a
            // timeout one frame runs and the slot starts again.
            if (!lines.TryTake(out line, Math.Max(0, 8 - (int)frame.ElapsedMilliseconds)))
            {
                frame.Restart();
                game.Frames(1);
                continue;
            }
            if (line == "quit")
            {
                return 0;
            }
            string answer;
            try
            {
                answer = Run(game, line.Split(' '));
            }
            catch (Exception e)
            {
                // Reflection wraps exceptions thrown by a property getter in a
                // TargetInvocationException, so the inner message is reported where there is one.
                answer = "error " + (e.InnerException ?? e).Message;
            }
            // Newlines are escaped so each answer is a single line; Send undoes this, and the '@'
            // sets answers apart from any other output.
            Console.WriteLine("@" + answer.Replace("\n", "\\n"));
        }
    }

    static string Run(GameDriver game, string[] w)
    {
        string rest = string.Join(" ", w.Skip(1));
        switch (w[0])
        {
            case "press":
                game.Press(w.Skip(1).Select(b => Enum.Parse<Buttons>(b)).ToArray());
                return "ok";
            case "hold":
                // Format: hold, a button name, six floats (left stick x and y, right stick x and
                // y, left and right trigger), then an integer at w[8] passed on to Hold.
                float[] f = w.Skip(2).Take(6).Select(float.Parse).ToArray();
                game.Hold(new GamePadState(new Vector2(f[0], f[1]), new Vector2(f[2], f[3]), f[4], f[5],
                    (Buttons)Enum.Parse(typeof(Buttons), w[1])), int.Parse(w[8]));
                return "ok";
            case "wait":
                // Without '=' or '~' the command waits for the top screen's type name;
                // "path=value" waits for an exact match and "path~value" for a substring, giving
                // up after 20000.
                int at = rest.IndexOfAny(new[] { '=', '~' });
                game.Until(() => at < 0 ? Screens.ScreenStorage.TopScreen().GetType().Name == rest :
                    Holds(rest.Substring(0, at), rest[at], rest.Substring(at + 1)), 20000);
                return at < 0 ? rest : game.Get(() => Show(Read(Screens.ScreenStorage.TopScreen(), rest.Substring(0, at))));
            case "get":
                return game.Get(() => Show(Read(Screens.ScreenStorage.TopScreen(), rest)));
            case "level":
                // A top screen that is not a QuickEditor makes the cast throw, and the answer
                // becomes an error.
                return game.Get(() => LevelHash(((Screens.QuickEditor)Screens.ScreenStorage.TopScreen()).Level));
        }
        return "unknown " + w[0];
    }

    /// <summary>
    /// Any exception while reading, such as a member not there yet or a null along the path, counts
    /// as not yet true so the wait keeps polling.
    /// </summary>
    static bool Holds(string path, char how, string value)
    {
        try
        {
            string now = Show(Read(Screens.ScreenStorage.TopScreen(), path));
            return how == '=' ? now == value : now.Contains(value);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// The test switch: the game behind the trial check, the profile signed in to Live and allowed
    /// online sessions. Only tests call it.
    /// </summary>
    public static void Unlock()
    {
        Guide.SimulateTrialMode = false;
        Gamer.SignedInGamers[0].IsSignedInToLive = true;
        Gamer.SignedInGamers[0].Privileges.AllowOnlineSessions = true;
    }

    /// <summary>
    /// A short digest of the level as it would be saved: equal levels give equal digests.
    /// </summary>
    public static string LevelHash(Renderer3D.ChunkedShapeHoldingBigBox level)
    {
        MemoryStream stream = new MemoryStream();
        level.Save(new BinaryWriter(stream));
        return Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(stream.ToArray()));
    }

    /// <summary>
    /// Follows a dotted path of fields or properties (public or not); a number indexes a list.
    /// </summary>
    public static object Read(object o, string path)
    {
        // Each dotted segment is either a list index or a member name; for "a.2.b", field or
        // property a, then its item 2, then b.
        foreach (string name in path.Split('.'))
        {
            int index;
            if (int.TryParse(name, out index))
            {
                o = ((IList)o)[index];
                continue;
            }
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            Type t = o.GetType();
            // GetField and GetProperty with NonPublic do not return private members declared on
            // base classes, so the search climbs the base types; a name found nowhere ends in an
            // exception.
            while (t.GetField(name, flags) == null && t.GetProperty(name, flags) == null)
            {
                t = t.BaseType;
            }
            FieldInfo field = t.GetField(name, flags);
            // When a field and a property share the name, the field wins.
            o = field != null ? field.GetValue(o) : t.GetProperty(name, flags).GetValue(o);
        }
        return o;
    }

    /// <summary>
    /// A menu as its item texts, a list as its items, joined with '|'.
    /// </summary>
    public static string Show(object o)
    {
        Screens.MenuContainer menu = o as Screens.MenuContainer;
        if (menu != null)
        {
            // Each item is cast to BasicTextMenuItem, so a menu holding any other item kind throws
            // here.
            return string.Join("|", Enumerable.Range(0, menu.NumItems).Select(i => ((Screens.BasicTextMenuItem)menu.GetItem(i)).Text));
        }
        if (o is IEnumerable && !(o is string))
        {
            // Strings are IEnumerable of chars, so they are kept out of this branch and printed
            // whole below.
            return string.Join("|", ((IEnumerable)o).Cast<object>());
        }
        return o == null ? "null" : o.ToString();
    }

    /// <summary>
    /// Starts a peer with its own gamertag, sharing this process's session folder.
    /// </summary>
    public static Peer Start(string gamertag)
    {
        // Runs the test assembly through the host running these tests, falling back to "dotnet";
        // "peer small" makes Main take the small-window branch.
        ProcessStartInfo info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet");
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "MineNShoot.Tests.dll"));
        info.ArgumentList.Add("peer");
        info.ArgumentList.Add("small");
        info.WorkingDirectory = AppContext.BaseDirectory;
        info.Environment["MINENSHOOT_NET_DIR"] = Environment.GetEnvironmentVariable("MINENSHOOT_NET_DIR");
        info.Environment["MINENSHOOT_GAMERTAG"] = gamertag;
        // Both streams are redirected so Send can write commands and read answers.
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        Peer peer = new Peer();
        peer.m_process = Process.Start(info);
        return peer;
    }

    /// <summary>
    /// Sends one command and returns the peer's answer (without the '@').
    /// </summary>
    public string Send(string command)
    {
        m_process.StandardInput.WriteLine(command);
        // Flushes so the peer sees the command at once rather than when a buffer fills.
        m_process.StandardInput.Flush();
        while (true)
        {
            Task<string> line = m_process.StandardOutput.ReadLineAsync();
            // Each line gets 60 s; a null line means the peer's output ended, and either case
            // throws.
            if (!line.Wait(60000) || line.Result == null)
            {
                throw new TimeoutException("The peer did not answer " + command);
            }
            if (line.Result.StartsWith("@"))
            {
                string answer = line.Result.Substring(1).Replace("\\n", "\n");
                // An error answer is raised here as an exception naming the command, so the test
                // fails at that step.
                if (answer.StartsWith("error"))
                {
                    throw new Exception("The peer failed " + command + ": " + answer);
                }
                return answer;
            }
        }
    }

    public void Dispose()
    {
        try
        {
            // Kills the whole process tree; an InvalidOperationException from Kill or WaitForExit
            // is ignored so the process is still disposed.
            m_process.Kill(true);
            m_process.WaitForExit(10000);
        }
        catch (InvalidOperationException)
        {
        }
        m_process.Dispose();
    }
}
