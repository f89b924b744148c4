/*
 * Drives the one shared game through GameDriver with pad presses, walking the menus to open the
 * level builder, placing and shooting blocks, and saving, loading and overwriting levels, then
 * checks SaveManager's stores across a simulated start. Every read or change of game state goes
 * through m_game.Do or m_game.Get so it runs on the game thread, while pad input goes through
 * GamePadStandIn and frames are stepped explicitly. Menu paths are built from Pick, which presses
 * down some number of times and then A, so each path depends on the order of the items in each
 * menu. Names of levels a test may write go into m_levels, and Dispose deletes those files and
 * resets the keyboard answer and the pad, so no level or input carries over to the next test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Renderer;
using Renderer3D;
using Screens;
using Xunit;

/// <summary>
/// Edit Levels: new and loaded levels in the local builder, saving them and the store they go to.
/// </summary>
public class EditTests : IDisposable
{
    /// <summary>
    /// One game for the whole process, so screens and the store carry over between tests; most
    /// tests first reset the screens through ToMainMenu or LocalBuilder.
    /// </summary>
    GameDriver m_game = GameDriver.Shared;
    /// <summary>
    /// Level files to delete after the test. A name is added before the save that makes it, so it
    /// is removed even when an assert fails midway, and a name never written is skipped by the
    /// existence check in Dispose.
    /// </summary>
    List<string> m_levels = new List<string>();

    /// <summary>
    /// xUnit makes a new instance for each test and calls this after it; clearing KeyboardInputText
    /// and the pad keeps a typed name or a held button from reaching the next test.
    /// </summary>
    public void Dispose()
    {
        Guide.KeyboardInputText = null;
        GamePadStandIn.ClearState(PlayerIndex.One);
        m_game.Do(() =>
        {
            foreach (string name in m_levels)
            {
                // IsolatedStorageFile.DeleteFile throws on a missing file, and a rejected save
                // such as "bad/name" leaves none.
                if (SaveManager.DoesFileExist("userlevels/" + name))
                {
                    IsolatedStorageFile.GetUserStoreForApplication().DeleteFile("userlevels/" + name);
                }
            }
        });
    }

    // Edit Levels → New → size/island → Local.
    [Fact]
    public void NewIslandOpensInTheBuilderWhereLtPlacesPickedBlocksAndShotsClearThem()
    {
        QuickEditor editor = OpenNewIsland(0);
        ChunkedShapeHoldingBigBox level = editor.Level;
        m_game.Frames(3);
        m_game.Do(() =>
        {
            Assert.True(editor.IsLevelBuilder);
            // A 128-wide island: the spawn block sits at the centre (64, 20, 64), type 1 is at the
            // corner of the top layer y 20, type 5 is at the bottom y 0, and nothing lies above y
            // 20. The respawn point is 1.5 above the spawn block, and the camera is 0.6 above the
            // feet.
            Assert.Equal(128, level.XDim);
            Assert.Equal((byte)LevelEditor.IndexedBlocktype.Spawn, level.BlockType(64, 20, 64));
            Assert.Equal(1, level.BlockType(0, 20, 0));
            Assert.Equal(5, level.BlockType(127, 0, 127));
            Assert.False(level.IsBlock(0, 21, 0));
            Assert.Equal(new Vector3(64, 21.5f, 64), editor.GetRespawnPoint());
            Vector3 feet = editor.Camera.Position - new Vector3(0, 0.6f, 0);
            Assert.True(Vector3.Distance(feet, new Vector3(64, 21.5f, 64)) < 0.2f, "player at " + feet);
        });

        // LT held: a block at once, then one each time 250 ms of game time have passed.
        Aim(editor, 0, -0.6f);
        int before = BlocksAbove(level);
        int placed = 0;
        int msSincePlaced = 0;
        // Left trigger fully down (the third argument), with no buttons.
        GamePadStandIn.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 1, 0, new Buttons[0]));
        // At most 2000 frames, ending as soon as three blocks have come.
        for (int i = 0; i < 2000 && placed < 3; i++)
        {
            m_game.Frames(1);
            int now = BlocksAbove(level);
            // A frame that adds blocks must add exactly one. After the first block, that frame
            // must also come once the summed frame times since the last block reach 250 ms, and a
            // frame that adds none must still be short of 250 ms. So each block comes on the first
            // frame that qualifies: at 16 ms frames the sum runs 16, 32, … and the block comes at
            // 256.
            if (now > before + placed)
            {
                Assert.Equal(before + placed + 1, now);
                Assert.True(placed == 0 || msSincePlaced >= 250, msSincePlaced + " ms");
                placed++;
                msSincePlaced = 0;
            }
            else
            {
                Assert.True(placed == 0 || msSincePlaced < 250, msSincePlaced + " ms");
            }
            // This frame's time is added after the checks, so the next frame is judged on the time
            // up to and including this one.
            msSincePlaced += FrameMilli();
        }
        // Releases LT so no fourth block comes while the picker is in use.
        GamePadStandIn.SetState(PlayerIndex.One, new GamePadState());
        Assert.Equal(3, placed);

        // The picker holds all 18 tiles round the circle: the stick at the last one picks type 18.
        Aim(editor, MathHelper.Pi, -0.6f);
        // Picker index 17 is the last of the 18 tiles and gives block type 18, just as index 1
        // gives type 2 below: the type is the index plus one.
        Vector3 target = PlacePicked(editor, 17);
        Assert.Equal(18, m_game.Get(() => level.BlockType((int)target.X, (int)target.Y, (int)target.Z)));

        // A shot clears the block it hits and drops nothing.
        Shoot(editor, target);
        Assert.False(m_game.Get(() => level.IsBlock((int)target.X, (int)target.Y, (int)target.Z)));
        // Reads the private static list m_usedItems of MapTools.ItemPickupPool by reflection; no
        // entries means the shot left no pickup.
        Assert.Equal(0, m_game.Get(() => ((IList)typeof(QuickEditor).Assembly.GetType("MapTools.ItemPickupPool")
            .GetField("m_usedItems", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Count));

        // A spawn tile placed is a respawn point; shot away, it is one no more.
        Vector3 spawn = PlacePicked(editor, 1);
        // The spawn tile is type 2, and its respawn point lies 1.5 above it, as the island's own
        // point lies above (64, 20, 64).
        Assert.Equal(2, m_game.Get(() => level.BlockType((int)spawn.X, (int)spawn.Y, (int)spawn.Z)));
        Assert.Contains(spawn + new Vector3(0, 1.5f, 0), RespawnPoints(editor));
        Shoot(editor, spawn);
        Assert.False(m_game.Get(() => level.IsBlock((int)spawn.X, (int)spawn.Y, (int)spawn.Z)));
        // With the tile gone, only the island's first point is left.
        Assert.Equal(new[] { new Vector3(64, 21.5f, 64) }, RespawnPoints(editor));
    }

    // Edit Levels → Load → stock or saved level → Local.
    [Fact]
    public void LoadOpensStockAndSavedLevelsInTheBuilder()
    {
        // Copies a stock level into the user store; WriteLevel also registers the name for
        // deletion.
        byte[] maze = File.ReadAllBytes("Levels/Maze Level");
        WriteLevel("EditTest Maze", maze);

        OpenLoadMenu();
        Assert.Contains("EditTest Maze", m_game.Get(() => SceneRenderer.LastFrameText));
        // This extra down plus Pick(1) makes two downs and then A; Pick(0) then takes the Local
        // item.
        m_game.Press(Buttons.DPadDown);
        Pick(1);
        Pick(0);
        m_game.Frames(3);
        // Top is read only after the load's frames, once the editor has become the top screen.
        QuickEditor editor = (QuickEditor)m_game.Top;
        m_game.Frames(3);
        Assert.True(editor.IsLevelBuilder);
        // Saving the loaded level gives back the file's exact bytes, so loading loses nothing.
        Assert.Equal(maze, LevelBytes(editor.Level));
        m_game.Do(() =>
        {
            Vector3 feet = editor.Camera.Position - new Vector3(0, 0.6f, 0);
            // The block 1.5 below the player's feet, rounded to cells, is type 2: the player
            // starts on a spawn tile.
            Assert.Equal(2, editor.Level.BlockType((int)Math.Round(feet.X), (int)Math.Round(feet.Y - 1.5f), (int)Math.Round(feet.Z)));
        });

        OpenLoadMenu();
        // The first entry of the Load list opens the stock castle, which is compared byte for byte
        // with its file.
        Pick(0);
        Pick(0);
        m_game.Frames(3);
        Assert.Equal(File.ReadAllBytes("Levels/LevelCastle"), LevelBytes(((QuickEditor)m_game.Top).Level));
    }

    // Pause → Save Level → New; the level is listed and loads back block for block.
    [Fact]
    public void SavedLevelIsListedEverywhereAndLoadsBackBlockForBlock()
    {
        // Registered before the save, so Dispose removes the file even if a later assert fails.
        m_levels.Add("My Fort");
        QuickEditor editor = OpenNewIsland(1);
        Aim(editor, 0, -0.6f);
        // One frame of LT places a block before the level is saved.
        m_game.Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 1, 0, new Buttons[0]), 1);
        Guide.KeyboardInputText = "My Fort";
        SaveAsNew();
        // The frame has no Unpause text, so the pause menu is no longer drawn after the save.
        Assert.DoesNotContain("Unpause", m_game.Get(() => SceneRenderer.LastFrameText));
        Assert.True(m_game.Get(() => SaveManager.DoesFileExist("userlevels/My Fort")));
        byte[] built = LevelBytes(editor.Level);

        OpenLoadMenu();
        Assert.Contains("My Fort", m_game.Get(() => SceneRenderer.LastFrameText));

        // The host's level list in the lobby, behind the trial and account checks.
        m_game.Do(() =>
        {
            // The lobby sits behind trial mode and the Live sign-in. The finally block puts both
            // back and disconnects the session even when an assert fails, so later tests see the
            // defaults.
            Guide.SimulateTrialMode = false;
            Gamer.SignedInGamers[0].IsSignedInToLive = true;
        });
        try
        {
            m_game.ToMainMenu();
            Pick(2);
            Pick(0);
            Wait(1100);
            Pick(0);
            m_game.Frames(1);
            Assert.Contains("My Fort", m_game.Get(() => SceneRenderer.LastFrameText));
        }
        finally
        {
            m_game.Do(() =>
            {
                Networking.NetworkHandler.Disconnect();
                Guide.SimulateTrialMode = true;
                Gamer.SignedInGamers[0].IsSignedInToLive = false;
            });
        }

        // First main-menu item, then its first entry. Two fixed entries come ahead of the saved
        // levels, which are taken in GetAvailableLevels order, so that index plus 2 picks My Fort.
        m_game.ToMainMenu();
        Pick(0);
        Pick(0);
        m_game.Frames(1);
        Assert.Contains("My Fort", m_game.Get(() => SceneRenderer.LastFrameText));
        Pick(2 + Array.IndexOf(m_game.Get(() => SaveManager.GetAvailableLevels()), "My Fort"));
        m_game.Frames(3);
        QuickEditor played = (QuickEditor)m_game.Top;
        // Played rather than built: this is not the level builder, yet the level is block for
        // block what was saved.
        Assert.False(played.IsLevelBuilder);
        Assert.Equal(built, LevelBytes(played.Level));
    }

    // Every store of SaveManager is read back by the next start.
    [Fact]
    public void SaveManagerKeepsSettingsLevelsPropsAndScenesAcrossAStart()
    {
        // Registered for Dispose, since the file written below is a user level.
        m_levels.Add("EditTest Kept");
        m_game.Do(() =>
        {
            // The user's settings are kept and written back in the finally block. BuildMusic is
            // set to true there rather than to a saved value.
            bool invert = SaveManager.InvertYAxis;
            float sensitivity = SaveManager.CamSensitivity;
            try
            {
                SaveManager.InvertYAxis = !invert;
                SaveManager.CamSensitivity = 1.25f;
                SaveManager.BuildMusic = false;
                SaveManager.SaveSetting();
                WriteFile("userlevels/EditTest Kept", new byte[] { 1, 2, 3 });
                SaveManager.NewFolder("EditTest trees");
                // NewProp's second argument is a folder index; 0 is where the asserts after the
                // start find EditTest trees and its prop.
                SaveManager.NewProp("oak", 0);
                BinaryWriter prop = SaveManager.GetPropWriter("oak", 0);
                prop.Write(42);
                prop.Close();
                SaveManager.NewScene("EditTest arena", 77, true);
                BinaryWriter scene = SaveManager.GetSceneWriter("EditTest arena");
                scene.Write(7);
                scene.Close();
                WriteFile(SaveManager.GenerateDownloadedScenesFilePath("friend", "EditTest hill"), new byte[] { 9 });
                // Counts taken before the start, to show that it reads back exactly as many
                // entries as were written.
                int folders = SaveManager.Folders.Count, scenes = SaveManager.SceneNames.Count;
                int totalScenes = SaveManager.TotalSceneIndexes;

                Start();
                Assert.Equal(!invert, SaveManager.InvertYAxis);
                Assert.Equal(1.25f, SaveManager.CamSensitivity);
                Assert.False(SaveManager.BuildMusic);
                Assert.Contains("EditTest Kept", SaveManager.GetAvailableLevels());
                Assert.Equal(folders, SaveManager.Folders.Count);
                Assert.Equal("EditTest trees", SaveManager.Folders[0]);
                Assert.Equal(new List<string> { "oak" }, SaveManager.PropFiles[0]);
                Assert.Equal(42, SaveManager.GetPropReader("oak", 0).ReadInt32());
                Assert.Equal(scenes, SaveManager.SceneNames.Count);
                Assert.Equal(totalScenes, SaveManager.TotalSceneIndexes);
                Assert.Equal("EditTest arena", SaveManager.SceneNames[0]);
                Assert.Equal(77, SaveManager.SceneRunTime[0]);
                Assert.True(SaveManager.SceneShared[0]);
                Assert.Equal(7, SaveManager.GetSceneReader("EditTest arena").ReadInt32());
                Assert.Contains("Downloaded Scenes/friend/EditTest hill", SaveManager.GetDownloadedScenes());

                // Deletes what this test made, including the downloaded scene.
                SaveManager.DeleteProp("oak", 0);
                SaveManager.DeleteFolder("EditTest trees");
                SaveManager.DeleteScene("EditTest arena");
                SaveManager.RemoveDownloadedScene("friend", "EditTest hill");
            }
            finally
            {
                SaveManager.InvertYAxis = invert;
                SaveManager.CamSensitivity = sensitivity;
                SaveManager.BuildMusic = true;
                SaveManager.SaveSetting();
            }
        });
    }

    // The name rule: 1–18 letters, digits and spaces, not all spaces, not taken.
    [Fact]
    public void SaveNamesFollowTheRuleAndABadOneShowsFailedToSave()
    {
        // Written first so that this name counts as taken.
        m_levels.Add("EditTest Taken");
        WriteLevel("EditTest Taken", new byte[] { 0 });
        QuickEditor editor = LocalBuilder();
        m_game.Do(() =>
        {
            PauseMenu pause = new PauseMenu(editor, false);
            // The limit is 18 characters: "abcdefghijklmno123" has 18 and passes, while the same
            // with "1234" has 19 and fails. Null, empty, a slash, only spaces and a taken name
            // fail too.
            Assert.True(pause.IsValidFileString("My Fort 2"));
            Assert.True(pause.IsValidFileString("abcdefghijklmno123"));
            Assert.False(pause.IsValidFileString(null));
            Assert.False(pause.IsValidFileString(""));
            Assert.False(pause.IsValidFileString("abcdefghijklmno1234"));
            Assert.False(pause.IsValidFileString("bad/name"));
            Assert.False(pause.IsValidFileString("   "));
            Assert.False(pause.IsValidFileString("EditTest Taken"));
        });

        Guide.KeyboardInputText = "bad/name";
        // The keyboard answers "bad/name", which the rule rejects, so the game shows Failed to
        // Save and writes no file.
        SaveAsNew();
        Assert.Contains("Failed to Save", m_game.Get(() => SceneRenderer.LastFrameText));
        Assert.False(m_game.Get(() => SaveManager.DoesFileExist("userlevels/bad/name")));
        // Two presses of B lead back to the pause menu, recognised by its Unpause text.
        m_game.Press(Buttons.B);
        m_game.Press(Buttons.B);
        m_game.Frames(1);
        Assert.Contains("Unpause", m_game.Get(() => SceneRenderer.LastFrameText));
    }

    // New adds a level and counts it; picking a listed one overwrites it and counts again, so
    // the default name (nothing typed) is always the next number.
    [Fact]
    public void OverwritingReplacesTheListedLevelAndNewDefaultsToTheNextNumber()
    {
        m_levels.Add("EditTest Over");
        QuickEditor editor = LocalBuilder();
        Aim(editor, 0, -0.6f);
        // TotalSceneIndexes grows by one on every save, whether new or overwrite.
        int count = m_game.Get(() => SaveManager.TotalSceneIndexes);
        int listed = m_game.Get(() => SaveManager.GetAvailableLevels().Length);
        Guide.KeyboardInputText = "EditTest Over";
        SaveAsNew();
        Assert.Equal(count + 1, m_game.Get(() => SaveManager.TotalSceneIndexes));
        Assert.Equal(listed + 1, m_game.Get(() => SaveManager.GetAvailableLevels().Length));
        byte[] first = ReadFile("userlevels/EditTest Over");

        // Waiting past the 250 ms gap between LT placements lets the one-frame hold place a block,
        // so the level now differs from the saved file.
        Wait(300);
        m_game.Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 1, 0, new Buttons[0]), 1);
        byte[] built = LevelBytes(editor.Level);
        Assert.NotEqual(first, built);
        m_game.Press(Buttons.Start);
        // Save Level, then the saved level. The list starts with New, so each entry sits one below
        // its index in GetAvailableLevels.
        Pick(3);
        Pick(1 + Array.IndexOf(m_game.Get(() => SaveManager.GetAvailableLevels()), "EditTest Over"));
        // Overwriting raises the counter again but lists no new level.
        Assert.Equal(count + 2, m_game.Get(() => SaveManager.TotalSceneIndexes));
        Assert.Equal(listed + 1, m_game.Get(() => SaveManager.GetAvailableLevels().Length));
        Assert.Equal(built, ReadFile("userlevels/EditTest Over"));

        // Two saves raised the counter to count + 2, so an empty answer names the next save with
        // count + 3: with count 5 it is Level8.
        string next = "Level" + (count + 3);
        m_levels.Add(next);
        Guide.KeyboardInputText = null;
        // A shorter keyboard wait with no text set, so the Wait(400) below outlasts it. The old
        // wait is restored in finally.
        double wait = Guide.KeyboardWaitSeconds;
        Guide.KeyboardWaitSeconds = 0.2;
        try
        {
            SaveAsNew();
            Wait(400);
        }
        finally
        {
            Guide.KeyboardWaitSeconds = wait;
        }
        Assert.False(m_game.Get(() => Guide.IsVisible));
        Assert.True(m_game.Get(() => SaveManager.DoesFileExist("userlevels/" + next)));
    }

    // Deleting and moving entries keeps every list of a group at the same index after a reload.
    [Fact]
    public void SaveManagerListsStayInStepAcrossAReload()
    {
        m_game.Do(() =>
        {
            // Each NewProp passes index 0, the folder made just before it. After the deletes and
            // UpdateProp, the asserts expect "two" under index 0 and "one" under index 1.
            SaveManager.NewFolder("EditTest a");
            SaveManager.NewProp("one", 0);
            SaveManager.NewFolder("EditTest b");
            SaveManager.NewProp("two", 0);
            SaveManager.NewProp("three", 0);
            SaveManager.NewFolder("EditTest c");
            SaveManager.NewScene("EditTest s1", 1, false);
            SaveManager.NewScene("EditTest s2", 2, true);
            SaveManager.NewScene("EditTest s3", 3, false);
            SaveManager.GetSceneWriter("EditTest s2").Close();
            SaveManager.GetPropWriter("three", 1).Close();
            SaveManager.DeleteFolder("EditTest c");
            SaveManager.DeleteProp("three", 0);
            SaveManager.UpdateProp("one", 1);
            SaveManager.DeleteScene("EditTest s2");
            SaveManager.UpdateScene("EditTest s1", 10, true);
            SaveManager.IterateScenes();
            // Snapshot of every counter and list, compared with the state after the start below.
            object[] before = Lists();

            Start();
            Assert.Equal(before, Lists());
            Assert.Equal(new List<string> { "two" }, SaveManager.PropFiles[0]);
            Assert.Equal(new List<string> { "one" }, SaveManager.PropFiles[1]);
            Assert.Equal(new List<string> { "EditTest s1", "EditTest s3" }, SaveManager.SceneNames.GetRange(0, 2));
            Assert.Equal(new List<int> { 10, 3 }, SaveManager.SceneRunTime.GetRange(0, 2));
            Assert.Equal(new List<bool> { true, false }, SaveManager.SceneShared.GetRange(0, 2));

            // Removes what this test made so that later runs of the store begin without it.
            SaveManager.DeleteFolder("EditTest b");
            SaveManager.DeleteFolder("EditTest a");
            SaveManager.DeleteScene("EditTest s1");
            SaveManager.DeleteScene("EditTest s3");
        });
    }

    // A settings file older than version 2 clears the whole store at the next start.
    [Fact]
    public void AVersionOneSettingsFileClearsTheStore()
    {
        m_game.Do(() =>
        {
            // A user level, a folder and a scene that the clear must remove; the level needs no
            // entry in m_levels.
            WriteFile("userlevels/EditTest Old", new byte[] { 1 });
            SaveManager.NewFolder("EditTest old");
            SaveManager.NewScene("EditTest old", 1, false);
            // Overwrites the settings file with version number 1 first, followed by two bools and
            // a float.
            BinaryWriter writer = SaveManager.GetBinaryWriter("VoxelShooterSettings");
            writer.Write(1);
            writer.Write(false);
            writer.Write(1.5f);
            writer.Write(false);
            writer.Close();

            Start();
            Assert.Empty(SaveManager.GetAvailableLevels());
            Assert.Empty(SaveManager.Folders);
            Assert.Empty(SaveManager.SceneNames);
            Assert.Equal(0, SaveManager.TotalSceneIndexes);
            // After the clear, the settings are back at inverted Y, sensitivity 0.5 and music on.
            Assert.True(SaveManager.InvertYAxis);
            Assert.Equal(0.5f, SaveManager.CamSensitivity);
            Assert.True(SaveManager.BuildMusic);
        });
    }

    /// <summary>
    /// What Game1.LoadContent does with the store at a start.
    /// </summary>
    static void Start()
    {
        SaveManager.InitLoad();
        SaveManager.InitLoad();
    }

    static object[] Lists()
    {
        // Each list is joined into a string so that Assert.Equal compares contents rather than
        // list instances; the three counters are compared as they are.
        return new object[]
        {
            SaveManager.TotalFolderIndexes, SaveManager.TotalPropIndexes, SaveManager.TotalSceneIndexes,
            string.Join("|", SaveManager.Folders), string.Join("|", SaveManager.FolderCreationTime),
            string.Join("|", SaveManager.PropFiles.ConvertAll(l => string.Join(",", l))),
            string.Join("|", SaveManager.PropFileModTimes.ConvertAll(l => string.Join(",", l))),
            string.Join("|", SaveManager.SceneNames), string.Join("|", SaveManager.SceneModTimers),
            string.Join("|", SaveManager.SceneShared), string.Join("|", SaveManager.SceneRunTime)
        };
    }

    QuickEditor OpenNewIsland(int item)
    {
        // Main menu, then Edit Levels (second item), then New (second), then the island at item,
        // then Local (first). Three frames let the builder become the top screen.
        m_game.ToMainMenu();
        Pick(1);
        Pick(1);
        Pick(item);
        Pick(0);
        m_game.Frames(3);
        return (QuickEditor)m_game.Top;
    }

    /// <summary>
    /// A shallow 128 island in the builder, made as Edit Levels' Local item makes it.
    /// </summary>
    QuickEditor LocalBuilder()
    {
        // The pad is released and the menu given to index 0 before the editor is made directly,
        // without menus. The constructor's result is not kept; the editor is read back as the top
        // screen.
        GamePadStandIn.SetState(PlayerIndex.One, new GamePadState());
        m_game.Do(() =>
        {
            ScreenStorage.ClearScreens();
            ControlManager.ActiveMenuIndex = 0;
            new QuickEditor(m_game.Game, false, null, true, true, true, false, 0, false, 128, false);
        });
        m_game.Frames(2);
        return (QuickEditor)m_game.Top;
    }

    void OpenLoadMenu()
    {
        m_game.ToMainMenu();
        Pick(1);
        Pick(0);
        m_game.Frames(1);
    }

    void Pick(int downs)
    {
        // Each press is one frame held and one released, so Pick(n) steps 2(n + 1) frames.
        for (int i = 0; i < downs; i++)
        {
            m_game.Press(Buttons.DPadDown);
        }
        m_game.Press(Buttons.A);
    }

    /// <summary>
    /// Start → Save Level → New, with the keyboard answering Guide.KeyboardInputText.
    /// </summary>
    void SaveAsNew()
    {
        m_game.Press(Buttons.Start);
        Pick(3);
        Pick(0);
        m_game.Frames(1);
    }

    /// <summary>
    /// Holds LB, turns the stick to the picker's tile at the index, lets go and places that block
    /// with LT where the camera aims; gives the cell.
    /// </summary>
    Vector3 PlacePicked(QuickEditor editor, int index)
    {
        // Tiles sit 20 degrees apart, clockwise from straight up. Index 0 gives the angle π and
        // the stick (0, 1); index 1 gives 200° and (0.34, 0.94), up and to the right; index 17
        // gives 520°, that is 160°, and (-0.34, 0.94), up and to the left.
        float angle = index / 18f * MathHelper.TwoPi + MathHelper.Pi;
        // LB alone for one frame, then LB with the stick for three frames.
        GamePadStandIn.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.LeftShoulder));
        m_game.Frames(1);
        m_game.Hold(new GamePadState(new Vector2(-(float)Math.Sin(angle), -(float)Math.Cos(angle)), Vector2.Zero, 0, 0, Buttons.LeftShoulder), 3);
        // The wait passes the 250 ms LT gap, and the empty cell in front of the aim is where the
        // block will land.
        Wait(300);
        Vector3 target = m_game.Get(() => AimedCell(editor, editor.Level, true));
        m_game.Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 1, 0, new Buttons[0]), 1);
        return target;
    }

    List<Vector3> RespawnPoints(QuickEditor editor)
    {
        return m_game.Get(() =>
        {
            // The distinct results of 100 calls to GetRespawnPoint stand for the set of respawn
            // points.
            List<Vector3> points = new List<Vector3>();
            for (int i = 0; i < 100; i++)
            {
                Vector3 p = editor.GetRespawnPoint();
                if (!points.Contains(p))
                {
                    points.Add(p);
                }
            }
            return points;
        });
    }

    /// <summary>
    /// Fires one shot at the cell and steps frames until it is gone (or 30 frames pass).
    /// </summary>
    void Shoot(QuickEditor editor, Vector3 cell)
    {
        // The right trigger held for one frame fires. Up to 30 more frames run while the block is
        // still there, with no failure if it stays.
        m_game.Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 1, new Buttons[0]), 1);
        for (int i = 0; i < 30 && m_game.Get(() => editor.Level.IsBlock((int)cell.X, (int)cell.Y, (int)cell.Z)); i++)
        {
            m_game.Frames(1);
        }
    }

    void Aim(QuickEditor editor, float yaw, float pitch)
    {
        m_game.Do(() =>
        {
            editor.Camera.Yaw = yaw;
            editor.Camera.Pitch = pitch;
        });
        // Two frames for the new yaw and pitch to take effect before anything aims.
        m_game.Frames(2);
    }

    /// <summary>
    /// The block the camera looks at, or the empty cell in front of it.
    /// </summary>
    static Vector3 AimedCell(QuickEditor editor, ChunkedShapeHoldingBigBox level, bool blank)
    {
        Vector3 forward = Vector3.Normalize(editor.Camera.Forward);
        // Casts a ray of length 30 from the camera along its normalized forward.
        return blank ? level.FindNearestBlankAdjacent(editor.Camera.Position, forward, 30)
            : level.FindNearestBlock(editor.Camera.Position, forward, 30);
    }

    int BlocksAbove(ChunkedShapeHoldingBigBox level)
    {
        return m_game.Get(() =>
        {
            int n = 0;
            // Counts the cells above the island's top layer (y 20): a box of 20 by 9 by 30 around
            // the spawn column at x 64, z 64.
            for (int x = 54; x < 74; x++)
                for (int y = 21; y < 30; y++)
                    for (int z = 44; z < 74; z++)
                        n += level.IsBlock(x, y, z) ? 1 : 0;
            return n;
        });
    }

    /// <summary>
    /// The game time of the last frame, as the game's screens got it.
    /// </summary>
    int FrameMilli()
    {
        return m_game.Get(() => ((TimeTracker)typeof(Game1).GetField("m_updateTime", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(m_game.Game)).ElapsedMilli);
    }

    /// <summary>
    /// Steps frames until the given real (and so game) time has passed.
    /// </summary>
    void Wait(int ms)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (watch.ElapsedMilliseconds < ms)
        {
            m_game.Frames(1);
        }
    }

    byte[] LevelBytes(ChunkedShapeHoldingBigBox level)
    {
        return m_game.Get(() =>
        {
            MemoryStream stream = new MemoryStream();
            // Serialized in memory so that levels and files can be compared byte for byte.
            level.Save(new BinaryWriter(stream));
            return stream.ToArray();
        });
    }

    void WriteLevel(string name, byte[] bytes)
    {
        // Registered before writing, so Dispose deletes the file even if the write or a later step
        // fails.
        m_levels.Add(name);
        m_game.Do(() => WriteFile("userlevels/" + name, bytes));
    }

    static void WriteFile(string path, byte[] bytes)
    {
        // Runs on the calling thread; the callers here call it inside m_game.Do.
        BinaryWriter writer = SaveManager.GetBinaryWriter(path);
        writer.Write(bytes);
        writer.Close();
    }

    byte[] ReadFile(string path)
    {
        return m_game.Get(() =>
        {
            BinaryReader reader = SaveManager.GetBinaryReader(path);
            // Reads the whole file, its length taken from the underlying stream.
            byte[] bytes = reader.ReadBytes((int)reader.BaseStream.Length);
            reader.Close();
            return bytes;
        });
    }
}
