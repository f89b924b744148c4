/*
 * xUnit tests that play the running game by setting pad One's state through GamePadStandIn,
 * advancing frames with the shared GameDriver and reading private game fields through Play.Get.
 * Each test enters a level from the main menu through Play.Enter. It then moves the player and
 * camera, either directly inside Do closures or with Aim, Fire and WalkTo. Finally it checks
 * blocks, pickups, menus and saved settings. Fire and WalkTo both rest on HoldUntil, which holds a
 * pad state for one or more frames and then releases it for one frame, so every helper leaves the
 * pad neutral for the next step. Pools and settings are static game state, so tests read them as
 * live lists and put settings back afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using CustomAvatarAnimation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Screens;
using Xunit;

/// <summary>
/// Practice → a level → play, with pad One driven as a player drives it.
/// </summary>
public class PlayTests
{
    /// <summary>
    /// Every instance reads the same GameDriver.Shared, so whatever one test leaves in the game is
    /// what the next one starts from; that is why each test begins through ToMainMenu or Enter.
    /// </summary>
    GameDriver m_game = GameDriver.Shared;

    [Fact]
    public void LevelExplorationLoadsStockAndSavedLevels()
    {
        m_game.Do(() =>
        {
            // Copies the stock maze file into user level storage under the name PlaySaved, so the
            // exploration list has a saved level to show; the finally block removes it again.
            using (BinaryWriter w = SaveManager.GetBinaryWriter("userlevels/PlaySaved"))
            {
                w.Write(File.ReadAllBytes("Levels/Maze Level"));
            }
        });
        try
        {
            m_game.ToMainMenu();
            // The first A picks Practice from the main menu and the second picks the practice
            // menu's first item, which opens the level list.
            m_game.Press(Buttons.A, Buttons.A);
            PracticeMenu menu = (PracticeMenu)m_game.Top;
            Screens.MenuContainer list = Play.Get<Screens.MenuContainer>(menu, "m_levelExploration");
            List<string> labels = m_game.Get(() => Play.Labels(list));
            Assert.Null(Play.Get<Screens.MenuContainer>(menu, "m_menu"));
            // The stock levels come first, in this order, then saved ones, with Back last.
            Assert.Equal(new[] { "LevelCastle", "Maze Level" }, labels.GetRange(0, 2));
            Assert.Contains("PlaySaved", labels);
            Assert.Equal("Back", labels[labels.Count - 1]);

            // Up wraps to Back, which returns to the practice menu.
            m_game.Press(Buttons.DPadUp, Buttons.A);
            Assert.NotNull(Play.Get<Screens.MenuContainer>(menu, "m_menu"));

            foreach (string level in new[] { "LevelCastle", "Maze Level", "PlaySaved" })
            {
                // Enter starts again from the main menu each time, and the label's index is the
                // number of DPadDown presses in the list; for example, Maze Level at index 1 takes
                // one press.
                QuickEditor editor = Play.Enter(m_game, 0, labels.IndexOf(level));
                // The castle's front wall, the maze's corridor walls.
                Assert.True(m_game.Get(() => editor.Level.IsBlock(54, 21, 44) == (level == "LevelCastle")
                    && editor.Level.IsBlock(50, 21, 40) == (level != "LevelCastle")));
                Vector3 at = m_game.Get(() => Play.Me(editor).Position);
                // The spawn check rounds the player's X and Z to a cell and looks one layer down
                // at y 20: a player at (54.4, 21.4, 49.6) must stand on a Spawn block at (54, 20,
                // 50).
                Assert.Equal((byte)LevelEditor.IndexedBlocktype.Spawn, m_game.Get(() => editor.Level.BlockType((int)Math.Round(at.X), 20, (int)Math.Round(at.Z))));
            }
        }
        finally
        {
            // Runs whether or not the asserts passed, so a failure doesn't leave PlaySaved in the
            // list for later tests.
            m_game.Do(() => IsolatedStorageFile.GetUserStoreForApplication().DeleteFile("userlevels/PlaySaved"));
        }
    }

    [Fact]
    public void PlayWalksLooksJumpsShootsPicksUpAndPlacesBack()
    {
        QuickEditor ed = Play.Enter(m_game, 0, 0);
        NetworkablePlayer me = Play.Me(ed);
        PlayerTools tools = Play.Get<PlayerTools>(ed, "m_playerTools");
        // Before the castle's front wall, facing it.
        m_game.Do(() => { me.Position = new Vector3(54, 21.4f, 50); ed.Camera.Yaw = 0; ed.Camera.Pitch = 0; });
        m_game.Frames(2);

        // With yaw 0, forward is minus Z (the same forward vector WalkTo uses), so pushing the
        // left stick up lowers Z from 50 while X stays at 54 to two decimal places.
        Assert.True(Play.HoldUntil(m_game, () => Play.Pad(new Vector2(0, 1), Vector2.Zero), () => me.Position.Z < 49.5f, 30));
        Assert.Equal(54, m_game.Get(() => me.Position.X), 2);
        // Turning right lowers yaw: Aim gives a point on plus X a yaw of atan2(-1, 0), which is
        // minus a half pi.
        Assert.True(Play.HoldUntil(m_game, () => Play.Pad(Vector2.Zero, new Vector2(1, 0)), () => ed.Camera.Yaw < -0.05f, 30), "the right stick turns right");

        m_game.Press(Buttons.A);
        Assert.True(Play.Until(m_game, () => me.Position.Y > 22f, 100), "A jumps");
        Assert.True(Play.Until(m_game, () => me.OnGround, 300), "and lands");

        // Two shots open a doorway in the wall; each knocked-out block drops a pickup of its type.
        int played = SoundManager.PlayedCount;
        // Fire returns the number of live particles in the frame the gun fired; this shot must
        // leave 30.
        Assert.Equal(30, Play.Fire(m_game, ed, new Vector3(54, 21, 44.5f)));
        Assert.True(SoundManager.PlayedCount > played, "the shot sounds");
        Play.Fire(m_game, ed, new Vector3(54, 22, 44.5f));
        Assert.False(m_game.Get(() => ed.Level.IsBlock(54, 21, 44) || ed.Level.IsBlock(54, 22, 44)));
        List<ItemPickup> drops = Play.Pickups();
        // Both knocked-out wall blocks drop a pickup of their type, 5, the same type the player
        // later places.
        Assert.Equal(new byte[] { 5, 5 }, m_game.Get(() => drops.ConvertAll(d => d.Type)).ToArray());

        // Walking through the doorway and over what is left collects both.
        Play.WalkTo(m_game, ed, new Vector3(54, 0, 46), 400);
        Play.WalkTo(m_game, ed, new Vector3(54, 0, 42), 400);
        while (m_game.Get(() => drops.Count) > 0)
        {
            ItemPickup drop = m_game.Get(() => drops[0]);
            bool north = m_game.Get(() => drop.Position.Z < 44);
            // A pickup with Z below 44 lies beyond the wall. When the player is on the other side,
            // the player first lines up in front of the doorway on their own side and then walks
            // through it.
            if (m_game.Get(() => me.Position.Z < 44) != north)
            {
                Play.WalkTo(m_game, ed, new Vector3(54, 0, north ? 46 : 42), 400);
                Play.WalkTo(m_game, ed, new Vector3(54, 0, north ? 42 : 46), 400);
            }
            // The point is read through a closure because the pickup may move, and the walk ends
            // as soon as the pickup leaves the live list.
            Assert.True(Play.WalkTo(m_game, ed, () => drop.Position, () => !drops.Contains(drop), 400), "reached the pickup at " + drop.Position + " from " + me.Position);
        }
        Assert.Equal(2, m_game.Get(() => me.BlockAmmoAvail(5)));
        m_game.Frames(1);
        Assert.Equal((byte)5, Play.Get<byte>(tools, "m_selectedBlockType"));
        Assert.Equal(new Vector2(-200, 200), m_game.Get(() => Play.Get<List<Renderer.SpriteInstance>>(tools, "m_blocks")[4].Position));

        // LT places the selected block where the aim marker is, one of ammo each.
        Play.WalkTo(m_game, ed, new Vector3(54, 0, 47.5f), 400);
        Play.Aim(m_game, ed, new Vector3(54, 20.5f, 44));
        m_game.Frames(1);
        Assert.Equal(new Vector3(54, 21, 44), Play.Get<Vector3>(tools, "m_nearestPos"));
        // A left trigger value of 1, held for one frame, places one block.
        m_game.Hold(Play.Pad(Vector2.Zero, Vector2.Zero, 1), 1);
        Play.Aim(m_game, ed, new Vector3(54, 21.5f, 44));
        m_game.Hold(Play.Pad(Vector2.Zero, Vector2.Zero, 1), 1);
        Assert.True(m_game.Get(() => ed.Level.BlockType(54, 21, 44) == 5 && ed.Level.BlockType(54, 22, 44) == 5 && me.BlockAmmoAvail(5) == 0));

        // Out of ammo, LB opens an empty picker.
        m_game.Hold(Play.Pad(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.LeftShoulder), 2);
        Assert.Empty(Play.Get<List<Renderer.SpriteInstance>>(tools, "m_blocksUsed"));

        // Back writes the profiler timings.
        m_game.Do(() => File.Delete(Profilehelper.OUTPUT_FILE));
        m_game.Press(Buttons.Back);
        Assert.Contains("Draw:", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, Profilehelper.OUTPUT_FILE)));
    }

    [Fact]
    public void TargetPracticeCountsDownToTheEndMenu()
    {
        // The start time gives an upper bound for the seconds the end message may report.
        DateTime start = DateTime.Now;
        // Item 1 of the practice menu, with a negative levelItem, so no level list is opened.
        QuickEditor ed = Play.Enter(m_game, 1, -1);
        Assert.True(m_game.Get(() => ed.IsTargetPractice && !ed.IsObstacleCourse && Math.Abs(ed.Camera.Yaw - Math.PI) < 1e-4));
        Assert.Equal("8 Targets Left", Play.Get<string>(ed, "m_progressStatus"));

        // A post under a target stands.
        Play.Fire(m_game, ed, new Vector3(59, 21, 50));
        Assert.True(m_game.Get(() => ed.Level.IsBlock(59, 21, 50) && ed.Level.NumTargets == 8));
        Assert.Empty(Play.Pickups());

        Vector3[] targets =
        {
            new Vector3(64, 21, 46), new Vector3(59, 22, 50), new Vector3(69, 22, 50), new Vector3(67, 21, 56),
            new Vector3(61, 23, 56), new Vector3(56, 22, 62), new Vector3(72, 23, 62), new Vector3(64, 24, 66),
        };
        for (int i = 0; i < targets.Length; i++)
        {
            // The pause menu must still be closed before each shot, so the end menu can only open
            // after the last target.
            Assert.Null(Play.Get<PauseMenu>(ed, "m_pause"));
            Play.Fire(m_game, ed, targets[i]);
            Assert.False(m_game.Get(() => ed.Level.IsBlock((int)targets[i].X, (int)targets[i].Y, (int)targets[i].Z)), "target " + i);
            if (i < targets.Length - 1)
            {
                // After shot i, 7 minus i targets are left: 7 after the first shot, 1 after the
                // seventh.
                Assert.Equal((7 - i) + " Targets Left", Play.Get<string>(ed, "m_progressStatus"));
            }
        }

        PauseMenu end = Play.Get<PauseMenu>(ed, "m_pause");
        Assert.NotNull(end);
        string status = Play.Get<string>(ed, "m_progressStatus");
        Assert.Matches("^You got all the targets in [0-9]+ seconds$", status);
        // Split on spaces, word 6 of "You got all the targets in N seconds" is N.
        Assert.InRange(int.Parse(status.Split(' ')[6]), 0, (int)(DateTime.Now - start).TotalSeconds);
        Assert.Equal(new List<string> { "Purchase", "Exit to Main Menu" }, m_game.Get(() => Play.Labels(Play.Get<Screens.MenuContainer>(end, "m_menu"))));

        // The end menu stays through Start, B and Back; Exit to Main Menu leaves.
        m_game.Press(Buttons.Start, Buttons.B, Buttons.Back);
        Assert.Same(end, Play.Get<PauseMenu>(ed, "m_pause"));
        // From Purchase, one DPadDown reaches Exit to Main Menu.
        m_game.Press(Buttons.DPadDown, Buttons.A);
        Assert.IsType<StartScreen>(m_game.Top);
    }

    [Fact]
    public void ObstacleCourseJumpsAndOnlyItsTargetBreaks()
    {
        // Item 2 of the practice menu opens the obstacle course, which also counts as target
        // practice.
        QuickEditor ed = Play.Enter(m_game, 2, -1);
        NetworkablePlayer me = Play.Me(ed);
        Assert.True(m_game.Get(() => ed.IsObstacleCourse && ed.IsTargetPractice && Math.Abs(ed.Camera.Yaw - MathHelper.WrapAngle(MathHelper.Pi + 0.8f)) < 1e-4));
        Assert.Equal("1 Targets Left", Play.Get<string>(ed, "m_progressStatus"));
        Vector3 at = m_game.Get(() => me.Position);
        Assert.True(Math.Abs(at.X - 32) < 0.01f && Math.Abs(at.Z - 32) < 0.01f, "spawned at " + at);

        // Along the start yaw, run to the edge of the start pad and jump onto the stones.
        GamePadState run = Play.Pad(new Vector2(0, 1), Vector2.Zero);
        // The run starts at x 32 and jumps once x passes 34.6, the pad's edge.
        Assert.True(Play.HoldUntil(m_game, () => run, () => me.Position.X > 34.6f, 200), "ran to " + me.Position);
        Assert.True(Play.HoldUntil(m_game, () => Play.Pad(new Vector2(0, 1), Vector2.Zero, 0, 0, Buttons.A), () => me.Position.Y > 22, 100), "jumped from " + me.Position);
        Assert.True(Play.HoldUntil(m_game, () => run, () => me.OnGround, 300), "flew to " + me.Position);
        Assert.True(m_game.Get(() => me.Position.Y > 21 && me.Position.X > 37.5f), "landed at " + me.Position);

        // A stone stands; the target on the end pad breaks and ends the course.
        Play.Fire(m_game, ed, new Vector3(39, 20, 38));
        Assert.True(m_game.Get(() => ed.Level.IsBlock(39, 20, 38)));
        // Puts the player on the end pad, skipping the rest of the course.
        m_game.Do(() => me.Position = new Vector3(93, 26.4f, 93));
        m_game.Frames(2);
        Play.Fire(m_game, ed, new Vector3(90, 27, 90));
        Assert.True(m_game.Get(() => !ed.Level.IsBlock(90, 27, 90) && ed.Level.NumTargets == 0));
        // The pause menu that opens at the end of the course is the kind that stays open.
        Assert.True(Play.Get<bool>(Play.Get<PauseMenu>(ed, "m_pause"), "m_bStayOpen"));
        Assert.Empty(Play.Pickups());
    }

    [Fact]
    public void PauseControlsApplyAndPersist()
    {
        QuickEditor ed = Play.Enter(m_game, 0, 0);
        // Kept so the finally block can restore the player's own invert setting.
        bool invert = SaveManager.InvertYAxis;
        try
        {
            m_game.Press(Buttons.Start);
            PauseMenu pause = Play.Get<PauseMenu>(ed, "m_pause");
            Assert.Equal(new List<string> { "Unpause", "Purchase", "Controls", "Exit to Main Menu" },
                m_game.Get(() => Play.Labels(Play.Get<Screens.MenuContainer>(pause, "m_menu"))));
            m_game.Press(Buttons.A);
            Assert.Null(Play.Get<PauseMenu>(ed, "m_pause"));

            // An account that may message gets Share with Friends.
            m_game.Do(() => Gamer.SignedInGamers[0].IsSignedInToLive = true);
            m_game.Press(Buttons.Start);
            pause = Play.Get<PauseMenu>(ed, "m_pause");
            m_game.Do(() => Gamer.SignedInGamers[0].IsSignedInToLive = false);
            Assert.Contains("Share with Friends", m_game.Get(() => Play.Labels(Play.Get<Screens.MenuContainer>(pause, "m_menu"))));

            m_game.Press(Buttons.DPadDown, Buttons.DPadDown, Buttons.A);
            Screens.MenuContainer controls = Play.Get<Screens.MenuContainer>(pause, "m_controlsMenu");
            // A on the first controls row flips invert in SaveManager, in the camera and in the
            // row's label.
            m_game.Press(Buttons.A);
            Assert.Equal(!invert, SaveManager.InvertYAxis);
            Assert.Equal(!invert, m_game.Get(() => ed.Camera.InvertPitch));
            Assert.Equal("Invert Y: " + !invert, m_game.Get(() => Play.Labels(controls)[0]));

            // The sensitivity row follows the stick and stops at 2.
            m_game.Press(Buttons.DPadDown);
            float before = SaveManager.CamSensitivity;
            GamePadState right = Play.Pad(new Vector2(1, 0), Vector2.Zero);
            Assert.True(Play.HoldUntil(m_game, () => right, () => SaveManager.CamSensitivity > before + 0.01f, 60));
            Assert.InRange(SaveManager.CamSensitivity, before, before + 0.1f);
            m_game.Do(() => SaveManager.CamSensitivity = 1.99f);
            // Starting from 1.99, exact equality with 2 can only be reached if the value stops at
            // 2 rather than passing it.
            Assert.True(Play.HoldUntil(m_game, () => right, () => SaveManager.CamSensitivity == 2f, 60));
            Assert.Equal(2f, m_game.Get(() => ed.Camera.Sensitivity));
            Assert.Equal("Sensitivity: 2", m_game.Get(() => Play.Labels(controls)[1]));

            // B leaves the controls and saves them; the next start reads them back.
            m_game.Press(Buttons.B);
            Assert.False(Play.Get<bool>(pause, "m_bControlsOpen"));
            // Scrambles the values in memory before InitLoad, so the asserts can only pass on what
            // B saved.
            m_game.Do(() => { SaveManager.InvertYAxis = invert; SaveManager.CamSensitivity = 0; SaveManager.InitLoad(); });
            Assert.Equal(!invert, SaveManager.InvertYAxis);
            Assert.Equal(2f, SaveManager.CamSensitivity);

            // Unpaused, the stick pitches the camera the other way than before.
            m_game.Press(Buttons.Start);
            m_game.Do(() => ed.Camera.Pitch = 0);
            m_game.Hold(Play.Pad(Vector2.Zero, new Vector2(0, 1)), 2);
            // Pushing the right stick up gives a negative pitch exactly when invert is now on.
            Assert.Equal(!invert, m_game.Get(() => ed.Camera.Pitch) < 0);

            // Purchase keeps the trial check: this account may not buy.
            m_game.Press(Buttons.Start, Buttons.DPadDown, Buttons.A);
            Assert.IsType<GenericErrScreen>(m_game.Top);
            m_game.Frames(1);
            Assert.Contains(m_game.Get(() => Renderer.SceneRenderer.LastFrameText), s => s.StartsWith("The controller you are trying"));
        }
        finally
        {
            // Writes back the player's invert setting and a sensitivity of 0.5, saves them, and
            // applies them to the game camera, so later tests start the same way.
            m_game.Do(() =>
            {
                SaveManager.InvertYAxis = invert;
                SaveManager.CamSensitivity = 0.5f;
                SaveManager.SaveSetting();
                m_game.Game.Camera.InvertPitch = invert;
                m_game.Game.Camera.Sensitivity = 0.5f;
            });
        }
    }

    [Fact]
    public void PlayerBodyFallsJumpsTintsAndRunsOrIdles()
    {
        QuickEditor ed = Play.Enter(m_game, 0, 0);
        m_game.Do(() =>
        {
            // A single update of 16 milliseconds.
            TimeTracker frame = Play.Time(16);
            Player body = new Player(ed, true);
            AnimatedAvatarHandler avatar = Play.Get<AnimatedAvatarHandler>(body, "m_avatar");
            body.Update(frame);
            Assert.True(body.Velocity.Y < 0 && body.Position.Y < 20, "gravity pulls");
            Assert.Equal(AnimationType.Stand_Idle, avatar.AnimType);

            body.Jump();
            // Jump sets the vertical speed to exactly 5, whatever the speed was before.
            Assert.Equal(5f, body.Velocity.Y);
            body.Update(frame);
            Assert.Equal(AnimationType.RBRun_Loop, avatar.AnimType);

            body.Damage(1, body);
            Assert.Equal(Color.Red, Play.Get<Color>(body, "m_color"));
        });
    }
}

/// <summary>
/// Steps the play tests share: reaching a level through the menus, aiming, firing, walking.
/// </summary>
static class Play
{
    /// <summary>
    /// A field of the object, or of the class when o is a Type, wherever in its classes it is
    /// declared.
    /// </summary>
    public static T Get<T>(object o, string name)
    {
        // A Type argument means a static field; anything else means an instance field of the
        // object's runtime type.
        Type t = o as Type ?? o.GetType();
        BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;
        // GetField does not return private fields declared in base classes, so each base type is
        // searched in turn up to object.
        for (; t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, flags);
            if (f != null)
            {
                // Static fields are read with a null target.
                return (T)f.GetValue(o is Type ? null : o);
            }
        }
        throw new MissingFieldException(name);
    }

    public static Type GameType(string name)
    {
        // Looks the type up by its full name in the game's assembly and returns null if none
        // matches.
        return typeof(Game1).Assembly.GetType(name);
    }

    public static List<ItemPickup> Pickups()
    {
        // Returns the pool's list itself, so a caller that keeps it sees pickups leave as the game
        // removes them.
        return Get<List<ItemPickup>>(GameType("MapTools.ItemPickupPool"), "m_usedItems");
    }

    public static GamePadState Pad(Vector2 left, Vector2 right, float lt = 0, float rt = 0, params Buttons[] buttons)
    {
        return new GamePadState(left, right, lt, rt, buttons);
    }

    public static TimeTracker Time(int ms)
    {
        TimeTracker t = new TimeTracker();
        t.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(ms)));
        return t;
    }

    public static List<string> Labels(Screens.MenuContainer menu)
    {
        List<string> labels = new List<string>();
        for (int i = 0; i < menu.NumItems; i++)
        {
            // Every item is cast to BasicTextMenuItem; an item of any other type throws.
            labels.Add(((BasicTextMenuItem)menu.GetItem(i)).Text);
        }
        return labels;
    }

    public static NetworkablePlayer Me(QuickEditor ed)
    {
        return Get<NetworkablePlayer>(ed, "m_player");
    }

    /// <summary>
    /// From a fresh main menu: Practice, the practice menu's item, and for Level Exploration the
    /// list's item; checks the loading frame shows before the level replaces the menu.
    /// </summary>
    public static QuickEditor Enter(GameDriver game, int practiceItem, int levelItem)
    {
        game.ToMainMenu();
        game.Press(Buttons.A);
        for (int i = 0; i < practiceItem; i++)
        {
            game.Press(Buttons.DPadDown);
        }
        // A negative levelItem stops at the practice menu's item and opens no level list.
        if (levelItem >= 0)
        {
            game.Press(Buttons.A);
            for (int i = 0; i < levelItem; i++)
            {
                game.Press(Buttons.DPadDown);
            }
        }
        // A is pressed by hand for one frame, so that after this single frame the loading state
        // can be checked before the level replaces the menu.
        GamePadStandIn.SetState(PlayerIndex.One, Pad(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A));
        game.Frames(1);
        GamePadStandIn.SetState(PlayerIndex.One, new GamePadState());
        Screen menu = game.Top;
        Assert.True(menu is PracticeMenu && Get<bool>(menu, "m_bNowCanLoad"), "the loading frame is drawn first");
        // Two more frames let the level take the top of the screen stack; the cast throws if it
        // has not.
        game.Frames(2);
        return (QuickEditor)game.Top;
    }

    /// <summary>
    /// Checks before each frame and once more after the last. With maxFrames 0 it checks only once
    /// and runs no frames.
    /// </summary>
    public static bool Until(GameDriver game, Func<bool> done, int maxFrames)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (game.Get(done))
            {
                return true;
            }
            game.Frames(1);
        }
        return game.Get(done);
    }

    /// <summary>
    /// Holds the pad in the state given each frame until done, then lets go for one frame.
    /// </summary>
    public static bool HoldUntil(GameDriver game, Func<GamePadState> state, Func<bool> done, int maxFrames)
    {
        bool reached = false;
        for (int i = 0; i < maxFrames && !reached; i++)
        {
            // The state is asked for again each frame, so WalkTo can steer as the player moves.
            GamePadState s = game.Get(state);
            GamePadStandIn.SetState(PlayerIndex.One, s);
            game.Frames(1);
            reached = game.Get(done);
        }
        // Releasing and running one more frame leaves the pad neutral for whatever comes next; the
        // result is still whether done was reached while holding.
        GamePadStandIn.SetState(PlayerIndex.One, new GamePadState());
        game.Frames(1);
        return reached;
    }

    /// <summary>
    /// Turns the camera straight at the point, as a steady hand on the right stick would.
    /// </summary>
    public static void Aim(GameDriver game, QuickEditor ed, Vector3 point)
    {
        game.Do(() =>
        {
            // The eye sits 0.6 above the player's position.
            Vector3 eye = Me(ed).Position + new Vector3(0, .6f, 0);
            Vector3 d = Vector3.Normalize(point - eye);
            // Yaw 0 looks down minus Z: a point straight ahead gives d of (0, 0, -1) and atan2(0,
            // 1), which is 0.
            ed.Camera.Yaw = (float)Math.Atan2(-d.X, -d.Z);
            // d is a unit vector, so its Y is the sine of the pitch.
            ed.Camera.Pitch = (float)Math.Asin(d.Y);
            ed.Camera.Position = eye;
            ed.Camera.SetMatrices();
        });
    }

    /// <summary>
    /// Aims at the point and holds RT until the gun fires, then lets the hit land. Returns how many
    /// muzzle particles flew as it fired.
    /// </summary>
    public static int Fire(GameDriver game, QuickEditor ed, Vector3 point)
    {
        Aim(game, ed, point);
        object gun = Get<object>(Get<PlayerTools>(ed, "m_playerTools"), "m_gun");
        // The fire timer drops when the gun fires; the value is read before RT is held.
        int waited = game.Get(() => Get<int>(gun, "m_iFireTimer"));
        int particles = 0;
        Assert.True(HoldUntil(game, () => Pad(Vector2.Zero, Vector2.Zero, 0, 1), () =>
        {
            int t = Get<int>(gun, "m_iFireTimer");
            // Each frame compares the timer with the previous frame and then stores the new value,
            // so only a drop counts as a shot, not a timer that is rising or standing still.
            bool fired = t < waited;
            waited = t;
            // Counted in every frame, so the value returned is the count from the frame that
            // fired.
            particles = Get<List<int>>(GameType("MapTools.ParticlePool"), "m_timers").Count;
            return fired;
        }, 200), "the gun fires");
        game.Frames(1);
        return particles;
    }

    public static bool WalkTo(GameDriver game, QuickEditor ed, Vector3 point, int maxFrames)
    {
        // The point is fixed and done never ends the walk early, so only distance or the frame
        // limit stops it.
        return WalkTo(game, ed, () => point, () => false, maxFrames);
    }

    /// <summary>
    /// Steers the left stick at the point (height aside) until the player stands within 0.2 of it
    /// or done says so.
    /// </summary>
    public static bool WalkTo(GameDriver game, QuickEditor ed, Func<Vector3> point, Func<bool> done, int maxFrames)
    {
        NetworkablePlayer me = Me(ed);
        // Height is dropped, so slopes and jumps don't keep the player from arriving.
        Func<Vector3> offset = () => { Vector3 d = point() - me.Position; d.Y = 0; return d; };
        return HoldUntil(game, () =>
        {
            Vector3 d = Vector3.Normalize(offset());
            float yaw = ed.Camera.Yaw;
            // Same convention as Aim: forward is minus Z at yaw 0, and right is plus X.
            Vector3 forward = new Vector3(-(float)Math.Sin(yaw), 0, -(float)Math.Cos(yaw));
            Vector3 right = new Vector3((float)Math.Cos(yaw), 0, -(float)Math.Sin(yaw));
            // The stick is at full tilt until the player is within one unit, then scales down with
            // distance. For example, 0.5 ahead at yaw 0 gives a stick of (0, 0.5).
            float speed = Math.Min(1, offset().Length());
            return Pad(new Vector2(Vector3.Dot(d, right), Vector3.Dot(d, forward)) * speed, Vector2.Zero);
        }, () => done() || offset().Length() < 0.2f, maxFrames);
    }
}
