using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Networking;
using Screens;
using Xunit;
using static Microsoft.Xna.Framework.Input.Buttons;

/// <summary>
/// Online play between this test process's game and one peer process (Peer.cs, gamertag "Peer")
/// over loopback, both behind the trial check through the test switch.
/// </summary>
public class OnlineTests : IDisposable
{
    GameDriver m_game = GameDriver.Shared;
    string m_tag = Gamer.SignedInGamers[0].Gamertag;

    public void Dispose()
    {
        m_game.Do(() =>
        {
            if (NetworkHandler.IsNetworked)
            {
                NetworkHandler.Disconnect();
            }
            Guide.SimulateTrialMode = true;
            Gamer.SignedInGamers[0].IsSignedInToLive = false;
            Screen(1280, 720, true);
        });
        m_game.ToTitle();
    }

    /// <summary>
    /// Drawing is the slow part of a frame here (software GL): the online tests draw small.
    /// </summary>
    void Screen(int width, int height, bool vsync)
    {
        m_game.Game.Graphics.PreferredBackBufferWidth = width;
        m_game.Game.Graphics.PreferredBackBufferHeight = height;
        m_game.Game.Graphics.SynchronizeWithVerticalRetrace = vsync;
        m_game.Game.Graphics.ApplyChanges();
    }

    string Get(string path)
    {
        return m_game.Get(() => Peer.Show(Peer.Read(ScreenStorage.TopScreen(), path)));
    }

    string Top
    {
        get { return m_game.Top.GetType().Name; }
    }

    /// <summary>
    /// Behind the trial check, at the main menu, with "Online Arena" saved: a flat 32-block floor
    /// with one spawn tile in its middle.
    /// </summary>
    void Unlock()
    {
        m_game.Do(() =>
        {
            Screen(320, 180, false);
            Peer.Unlock();
            SaveManager.GenerateFolder("userlevels");
            using (BinaryWriter w = SaveManager.GetBinaryWriter("userlevels/Online Arena"))
            {
                w.Write(32);
                w.Write(32);
                w.Write(32);
                for (int z = 0; z < 32; z++)
                {
                    Run(w, 0, 20 * 32);
                    Run(w, 1, z == 16 ? 16 : 32);
                    Run(w, 2, z == 16 ? 1 : 0);
                    Run(w, 1, z == 16 ? 15 : 0);
                    Run(w, 0, 11 * 32);
                }
            }
        });
        m_game.ToMainMenu();
    }

    static void Run(BinaryWriter w, byte type, int count)
    {
        w.Write(type);
        w.Write(count);
    }

    /// <summary>
    /// Moves down the menu at path until the item is selected, then presses A.
    /// </summary>
    void Pick(string path, string item)
    {
        for (int i = 0; Get(path).Split('|')[int.Parse(Get(path + ".m_iSelected"))] != item; i++)
        {
            Assert.True(i < 20, item + " not in " + Get(path));
            m_game.Press(DPadDown);
        }
        m_game.Press(A);
    }

    /// <summary>
    /// The lobby ignores input for its first second and a start for a second after a join (its
    /// timers count whole milliseconds of each frame).
    /// </summary>
    void LobbyReady()
    {
        m_game.Until(() => (int)Peer.Read(ScreenStorage.TopScreen(), "m_iTimer") > 1000 &&
            (int)Peer.Read(ScreenStorage.TopScreen(), "m_iTimeSinceLastJoin") > 1000, 5000);
    }

    /// <summary>
    /// Main menu → Play Online → Create Server; the lobby takes input after its first second.
    /// </summary>
    void CreateServer()
    {
        m_game.Press(DPadDown, DPadDown, A, A);
        Assert.Equal("LobbyScreen", Top);
        LobbyReady();
    }

    /// <summary>
    /// (Main menu → Play Online →) Find Server: the list's items.
    /// </summary>
    string FindServer()
    {
        if (Top == "StartScreen")
        {
            m_game.Press(DPadDown, DPadDown, A);
        }
        m_game.Press(DPadDown, A);
        Assert.Equal("ServerFinder", Top);
        return Get("m_menu");
    }

    /// <summary>
    /// The peer from its main menu (claiming it first at boot) to Play Online's menu.
    /// </summary>
    static void PeerOnline(Peer peer, bool claim)
    {
        if (claim)
        {
            peer.Send("press A");
        }
        peer.Send("press DPadDown DPadDown A");
        Assert.Equal("OnlineMenu", peer.Send("wait OnlineMenu"));
    }

    /// <summary>
    /// The peer joins this host's lobby; the host can start a second after the join.
    /// </summary>
    void PeerJoins(Peer peer)
    {
        PeerOnline(peer, true);
        peer.Send("press DPadDown A");
        Assert.Equal(m_tag + "|Refresh List|Back", peer.Send("get m_menu"));
        peer.Send("press A");
        Assert.Equal("LobbyScreen", peer.Send("wait LobbyScreen"));
        m_game.Until(() => NetworkHandler.PlayerCount == 2, 5000);
        m_game.Frames(1);
        LobbyReady();
    }

    /// <summary>
    /// Host and peer in a match on Online Arena, the level streamed to the peer.
    /// </summary>
    QuickEditor StartMatch(Peer peer)
    {
        Unlock();
        CreateServer();
        PeerJoins(peer);
        Pick("m_hostMenu", "Select Level");
        Pick("m_levelsAvailable", "Online Arena");
        Pick("m_hostMenu", "Start Game");
        m_game.Until(() => ScreenStorage.TopScreen() is QuickEditor, 30000);
        Assert.Equal("QuickEditor", peer.Send("wait QuickEditor"));
        return (QuickEditor)m_game.Top;
    }

    static Vector3 Parse(string v)
    {
        string[] p = v.Trim('{', '}').Split(' ');
        return new Vector3(float.Parse(p[0].Substring(2)), float.Parse(p[1].Substring(2)), float.Parse(p[2].Substring(2)));
    }

    /// <summary>
    /// The peer looks about 0.6 down (its pitch setting may be inverted).
    /// </summary>
    static void PeerLooksDown(Peer peer)
    {
        string down = peer.Send("get m_Cam.InvertPitch") == "True" ? "1" : "-1";
        for (int i = 0; i < 50 && float.Parse(peer.Send("get m_Cam.Pitch")) > -0.6f; i++)
        {
            peer.Send("hold 0 0 0 0 " + down + " 0 0 2");
        }
    }

    /// <summary>
    /// Turns this player's view onto the target with the right stick, then shoots (RT) until it
    /// has tagged someone.
    /// </summary>
    void ShootAt(QuickEditor match, NetworkablePlayer target)
    {
        for (int i = 0; i < 300 && m_game.Get(() => match.Players.Count > 0 && match.GetPlayerKills()[0] == 0); i++)
        {
            Vector2 error = m_game.Get(() =>
            {
                Vector3 d = target.Position - match.Camera.Position;
                float yaw = MathHelper.WrapAngle((float)Math.Atan2(-d.X, -d.Z) - match.Camera.Yaw);
                float pitch = (float)Math.Asin(d.Y / d.Length()) - match.Camera.Pitch;
                return new Vector2(yaw, match.Camera.InvertPitch ? -pitch : pitch);
            });
            if (error.Length() < 0.03f)
            {
                m_game.Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 1, 0), 1);
                m_game.Wait(100);
                continue;
            }
            Vector2 stick = new Vector2(-Math.Sign(error.X) * (Math.Abs(error.X) > 0.1f ? 1 : 0.5f),
                Math.Sign(error.Y) * (Math.Abs(error.Y) > 0.1f ? 1 : 0.5f));
            m_game.Hold(new GamePadState(Vector2.Zero, stick, 0, 0, 0), Math.Abs(error.X) > 0.3f ? 5 : 1);
        }
    }

    [Fact]
    public void HostLobbySetsTheMatchAndNeedsTwoPlayers()
    {
        // In a normal start Play Online leads to Purchase (an account that may not purchase).
        m_game.ToMainMenu();
        m_game.Press(DPadDown, DPadDown, A);
        Assert.Equal("GenericErrScreen", Top);
        Assert.Contains("purchase", Get("m_message"));

        Unlock();
        CreateServer();
        Assert.Equal(m_tag, Get("m_joinedPlayerNames"));
        Assert.Equal("Select Level|Set Time Limit|Set Score Limit|Start Game|Exit", Get("m_hostMenu"));
        Pick("m_hostMenu", "Select Level");
        Assert.StartsWith("LevelCastle|Maze Level|", Get("m_levelsAvailable"));
        Assert.Contains("|Online Arena|", Get("m_levelsAvailable"));
        Pick("m_levelsAvailable", "Maze Level");
        Pick("m_hostMenu", "Set Time Limit");
        Assert.Equal("5 minutes|10 minutes|15 minutes|20 minutes|25 minutes|30 minutes|Back", Get("m_timeLimit"));
        Pick("m_timeLimit", "30 minutes");
        Pick("m_hostMenu", "Set Score Limit");
        Pick("m_scoreLimit", "Score: 90");
        Assert.Equal("Level: Maze Level\nTime Limit: 30\nScore Limit: 90", Get("m_activeLevel"));
        Pick("m_hostMenu", "Set Time Limit");
        Pick("m_timeLimit", "5 minutes");
        Pick("m_hostMenu", "Set Score Limit");
        Pick("m_scoreLimit", "Score: 10");
        Assert.Equal("Level: Maze Level\nTime Limit: 5\nScore Limit: 10", Get("m_activeLevel"));

        Pick("m_hostMenu", "Start Game");
        Assert.Equal("True", Get("m_bfailed"));
        Assert.Equal("Need 2 players to start", Get("m_failMenu"));
        m_game.Press(A);
        Assert.Equal("False", Get("m_bfailed"));

        using (Peer peer = Peer.Start("Peer"))
        {
            PeerJoins(peer);
            Assert.Equal(m_tag + "|Peer", Get("m_joinedPlayerNames"));
            Assert.Equal(m_tag + "|Peer", peer.Send("get m_joinedPlayerNames"));
            Assert.Equal("Waiting for Host", peer.Send("get m_CurrentStatus"));
        }
    }

    [Fact]
    public void FindServerListsRefreshesAndJoinsTheLobby()
    {
        Unlock();
        using (Peer peer = Peer.Start("Peer"))
        {
            Assert.Equal("No Servers Found", FindServer());
            m_game.Press(A);
            Assert.Equal("OnlineMenu", Top);

            PeerOnline(peer, true);
            peer.Send("press A");
            Assert.Equal("LobbyScreen", peer.Send("wait LobbyScreen"));
            Assert.Equal("Peer|Refresh List|Back", FindServer());

            // The peer's host leaves its lobby: a refresh finds nothing.
            m_game.Wait(1500);
            peer.Send("press DPadUp A");
            Assert.Equal("StartScreen", peer.Send("wait StartScreen"));
            Pick("m_menu", "Refresh List");
            Assert.Equal("No Servers Found", Get("m_menu"));
            m_game.Press(A);

            PeerOnline(peer, false);
            peer.Send("press A");
            Assert.Equal("LobbyScreen", peer.Send("wait LobbyScreen"));

            // A second player is in the lobby first, so this one is the third.
            using (Peer second = Peer.Start("Second"))
            {
                PeerOnline(second, true);
                second.Send("press DPadDown A");
                second.Send("press A");
                Assert.Equal("LobbyScreen", second.Send("wait LobbyScreen"));
                Assert.Equal("Peer|Refresh List|Back", FindServer());
                m_game.Press(A);
                Assert.Equal("LobbyScreen", Top);
                Assert.Equal("Waiting for Host", Get("m_CurrentStatus"));
                m_game.Frames(2);
                Assert.Equal("Peer|Second|" + m_tag, Get("m_joinedPlayerNames"));
                Assert.Equal(3, m_game.Get(() => NetworkHandler.PlayerData.Count(d => d.playerID != null)));
            }
        }
    }

    [Fact]
    public void MatchStreamsTheLevelTagsAndEndsInTheLobby()
    {
        using (Peer peer = Peer.Start("Peer"))
        {
            QuickEditor match = StartMatch(peer);
            string original = peer.Send("level");
            Assert.Equal(m_game.Get(() => Peer.LevelHash(match.Level)), original);
            NetworkablePlayer other = m_game.Get(() => match.Players[0]);

            // The peer walks and turns; the host sees it where it is, facing where it faces.
            peer.Send("hold 0 0 1 0.6 0 0 0 40");
            m_game.Wait(400);
            peer.Send("hold 0 0 0 0 0 0 0 30");
            m_game.Wait(300);
            Assert.InRange(Vector3.Distance(Parse(peer.Send("get m_player.Position")), m_game.Get(() => other.Position)), 0, 1f);
            Assert.InRange(float.Parse(peer.Send("get m_player.m_yaw")) - float.Parse(Get("m_PlayerTargets.0.m_yaw")), -0.05f, 0.05f);

            // The peer shoots the floor: the host clears the block and sends the edit back.
            PeerLooksDown(peer);
            peer.Send("hold 0 0 0 0 0 0 1 2");
            m_game.Wait(400);
            peer.Send("hold 0 0 0 0 0 0 0 10");
            string edited = m_game.Get(() => Peer.LevelHash(match.Level));
            Assert.NotEqual(original, edited);
            Assert.Equal(edited, peer.Send("level"));

            // The host tags the peer: a tag for the host, a knockout for the peer, on both.
            ShootAt(match, other);
            m_game.Wait(400);
            string tagged = m_tag + " tagged Peer";
            Assert.Contains(tagged, Get("m_stateText"));
            Assert.Contains(tagged, peer.Send("wait m_stateText~" + tagged));
            Assert.Equal("1 1", peer.Send("get m_player.Deaths") + " " + peer.Send("get m_PlayerTargets.0.Kills"));
            m_game.Do(() => GamePadStandIn.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Back)));
            m_game.Frames(2);
            Assert.Equal("Scores", Get("m_scoreDisplay.m_title"));
            Assert.Equal("Tags/Knockouts\n1/0\n0/1\n", Get("m_scoreDisplay.m_scores"));
            m_game.Hold(new GamePadState(), 1);
            Assert.Equal("null", Get("m_scoreDisplay"));

            // The time limit runs out (set to 9 s past it): final scores on both, then the lobby.
            m_game.Do(() => typeof(QuickEditor).GetField("m_iPlayTimer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(match, -9000));
            m_game.Wait(300);
            Assert.Equal("Round Over: Final Scores", Get("m_scoreDisplay.m_title"));
            Assert.Equal("Round Over: Final Scores", peer.Send("wait m_scoreDisplay.m_title=Round Over: Final Scores"));
            m_game.Until(() => ScreenStorage.TopScreen() is LobbyScreen, 5000);
            Assert.Equal("LobbyScreen", peer.Send("wait LobbyScreen"));
            m_game.Frames(2);
            Assert.Equal(m_tag + "|Peer", Get("m_joinedPlayerNames"));
        }
    }

    /// <summary>
    /// This player looks about 0.6 down and shoots (RT): the host clears a floor block.
    /// </summary>
    void ShootTheFloor(QuickEditor match)
    {
        for (int i = 0; i < 100 && m_game.Get(() => match.Camera.Pitch) > -0.6f; i++)
        {
            m_game.Hold(new GamePadState(Vector2.Zero, new Vector2(0, m_game.Get(() => match.Camera.InvertPitch) ? 1 : -1), 0, 0, 0), 2);
        }
        m_game.Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 1, 0), 1);
        m_game.Wait(300);
    }

    [Fact]
    public void JoinInProgressGetsTheRunningLevel()
    {
        using (Peer peer = Peer.Start("Peer"))
        {
            QuickEditor match = StartMatch(peer);
            string original = peer.Send("level");
            peer.Send("press Start DPadUp A");
            Assert.Equal("StartScreen", peer.Send("wait StartScreen"));
            m_game.Until(() => match.Players.Count == 0, 5000);
            Assert.Contains("Peer has left", Get("m_stateText"));
            ShootTheFloor(match);
            string running = m_game.Get(() => Peer.LevelHash(match.Level));
            Assert.NotEqual(original, running);

            // The match in play is listed; joining it loads the running level, then plays it.
            PeerOnline(peer, false);
            peer.Send("press DPadDown A");
            Assert.Equal(m_tag + "|Refresh List|Back", peer.Send("get m_menu"));
            peer.Send("press A");
            Assert.Equal("QuickEditor", peer.Send("wait QuickEditor"));
            Assert.NotEqual("null", peer.Send("get m_levelReceiever"));
            for (int i = 0; i < 200 && peer.Send("get m_levelReceiever") != "null"; i++)
            {
                m_game.Frames(5);
            }
            Assert.Equal(running, peer.Send("level"));
            Assert.Contains("Peer has joined", Get("m_stateText"));
            peer.Send("hold 0 0 1 0 0 0 0 20");
            m_game.Wait(300);
            Assert.InRange(Vector3.Distance(Parse(peer.Send("get m_player.Position")), m_game.Get(() => match.Players[0].Position)), 0, 1f);
        }
    }

    /// <summary>
    /// Main menu → Edit Levels → New → Size 128 Shallow Island → the given hosting item.
    /// </summary>
    const string EditNewIsland = "press DPadDown A DPadDown A DPadDown A";

    [Fact]
    public void EditSessionsAreHostedAndFoundFromTheEditMenu()
    {
        Unlock();
        using (Peer peer = Peer.Start("Peer"))
        {
            foreach (string b in (EditNewIsland + " DPadDown A").Split(' ').AsSpan(1))
            {
                m_game.Press(Enum.Parse<Buttons>(b));
            }
            m_game.Until(() => ScreenStorage.TopScreen() is QuickEditor, 5000);
            QuickEditor editor = (QuickEditor)m_game.Top;
            Assert.True(editor.IsLevelBuilder && NetworkHandler.IsHost);

            // Play Online's Find Server does not list edit sessions; the edit menu's does.
            PeerOnline(peer, true);
            peer.Send("press DPadDown A");
            Assert.Equal("No Servers Found", peer.Send("get m_menu"));
            peer.Send("press A DPadUp A");
            Assert.Equal("StartScreen", peer.Send("wait StartScreen"));
            peer.Send("press DPadDown A DPadDown DPadDown A");
            Assert.Equal(m_tag + "|Refresh List|Back", peer.Send("get m_menu"));
            peer.Send("press A");
            for (int i = 0; i < 200 && peer.Send("get m_levelReceiever") != "null"; i++)
            {
                m_game.Frames(5);
            }
            Assert.Equal("True", peer.Send("get IsLevelBuilder"));
            Assert.Equal(m_game.Get(() => Peer.LevelHash(editor.Level)), peer.Send("level"));

            // A block the host places (LT) reaches the peer's level.
            ShootTheFloor(editor);
            m_game.Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 1, 0, 0), 3);
            m_game.Wait(300);
            Assert.Equal(m_game.Get(() => Peer.LevelHash(editor.Level)), peer.Send("level"));
        }
    }

    [Fact]
    public void AnAcceptedInviteJoinsAPrivateEditSessionOnce()
    {
        Unlock();
        using (Peer peer = Peer.Start("Peer"))
        {
            peer.Send("press A");
            peer.Send(EditNewIsland + " DPadDown DPadDown A");
            Assert.Equal("QuickEditor", peer.Send("wait QuickEditor"));

            // Private slots are not found; Init runs again on each of its callers' paths.
            m_game.Press(DPadDown, A, DPadDown, DPadDown, A);
            Assert.Equal("No Servers Found", Get("m_menu"));
            m_game.Do(() => NetworkHandler.Init());
            Assert.True(m_game.Get(() => Microsoft.Xna.Framework.Net.NetworkSession.AcceptInvite("Peer")));
            Assert.Equal("QuickEditor", Top);
            m_game.Until(() => Peer.Read(ScreenStorage.TopScreen(), "m_levelReceiever") == null, 10000);
            Assert.Equal(1, m_game.Get(() => NetworkHandler.Session.LocalGamers[0].Id));
            peer.Send("wait m_stateText~has joined");
            m_game.Wait(300);
            Assert.Equal(m_tag + " has joined", peer.Send("get m_stateText"));
            Assert.Equal(peer.Send("level"), m_game.Get(() => Peer.LevelHash(((QuickEditor)ScreenStorage.TopScreen()).Level)));
        }
    }

    [Fact]
    public void LostConnectionInAMatchLeavesToTheTitle()
    {
        Unlock();
        Peer peer = Peer.Start("Peer");
        using (peer)
        {
            PeerOnline(peer, true);
            peer.Send("press A");
            Assert.Equal("LobbyScreen", peer.Send("wait LobbyScreen"));
            Assert.Equal("Peer|Refresh List|Back", FindServer());
            m_game.Press(A);
            m_game.Wait(1500);
            peer.Send("press DPadDown DPadDown DPadDown A");
            m_game.Until(() => ScreenStorage.TopScreen() is QuickEditor && Peer.Read(ScreenStorage.TopScreen(), "m_levelReceiever") == null, 30000);
            m_game.Frames(5);
        }
        m_game.Until(() => ScreenStorage.TopScreen() is GenericErrScreen, 5000);
        Assert.Equal("Lost Connection To Server", Get("m_message"));
        m_game.Press(A);
        Assert.Equal("StartScreen", Top);
        Assert.False(m_game.Get(() => NetworkHandler.IsNetworked));
    }

    [Fact]
    public void LobbyDropsAGamerWhoLeavesAndEndsWithItsHost()
    {
        Unlock();
        using (Peer peer = Peer.Start("Peer"))
        {
            PeerOnline(peer, true);
            peer.Send("press A");
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal("Peer|Refresh List|Back", FindServer());
                m_game.Press(A);
                m_game.Until(() => NetworkHandler.PlayerCount == 2, 5000);
                m_game.Frames(1);
                Assert.Equal("Peer|" + m_tag, Get("m_joinedPlayerNames"));
                Assert.Equal("Peer|" + m_tag, peer.Send("wait m_joinedPlayerNames=Peer|" + m_tag));
                if (i == 0)
                {
                    LobbyReady();
                    m_game.Press(B);
                    Assert.Equal("StartScreen", Top);
                    Assert.Equal("Peer", peer.Send("wait m_joinedPlayerNames=Peer"));
                }
            }
            m_game.Wait(1500);
            peer.Send("press DPadUp A");
        }
        m_game.Until(() => ScreenStorage.TopScreen() is GenericErrScreen, 5000);
        m_game.Frames(2);
        Assert.Equal("Disconnected from server", Get("m_message"));
        m_game.Press(A);
        Assert.Equal("StartScreen", Top);
    }

    /// <summary>
    /// One packet (the writer's, when given) sent to this process's own gamer and read back.
    /// </summary>
    static int Loop(PacketWriter w, PacketReader r)
    {
        LocalNetworkGamer me = NetworkHandler.Session.LocalGamers[0];
        if (w != null)
        {
            me.SendData(w, SendDataOptions.ReliableInOrder, me);
        }
        NetworkHandler.Session.Update();
        NetworkGamer sender;
        return me.ReceiveData(r, out sender);
    }

    [Fact]
    public void PacketsCarryTheLayoutsTheOtherSideReads()
    {
        Unlock();
        CreateServer();
        LobbyScreen host = (LobbyScreen)m_game.Top;
        m_game.Do(() =>
        {
            PacketWriter w = new PacketWriter();
            PacketReader r = new PacketReader();

            // Lobby: a code byte, the Int64 length on the first packet only, 2000 bytes a packet.
            LobbyScreen client = new LobbyScreen(m_game.Game, 8);
            string sizes = "";
            do
            {
                host.FillLevelPacket(w);
                sizes += Loop(w, r) + " ";
                Assert.Equal((byte)InterscreenMessageTypes.SEND_LEVEL_PACKET, r.ReadByte());
                client.LoadLevelPacket(r);
            }
            while ((long)Peer.Read(host, "m_dataToRead") > 0);
            Assert.Equal("2009 2001 2001 1283 ", sizes);
            Assert.Equal(0L, (long)Peer.Read(client, "m_dataToRead"));
            ((BinaryWriter)Peer.Read(client, "m_fileWriter")).Close();
            using (BinaryReader buffer = SaveManager.GetBinaryReader("BufferLevel"))
            {
                Assert.Equal(File.ReadAllBytes("Levels/LevelCastle"), buffer.ReadBytes(100000));
            }

            // In play: two zero command bytes, the length first only, the chunk, a modification
            // count of 0; the receiver rebuilds the running level.
            Renderer3D.ChunkedShapeHoldingBigBox area = new Renderer3D.ChunkedShapeHoldingBigBox(new BinaryReader(File.OpenRead("Levels/Maze Level")), true);
            area.ClearBlock(10, 20, 10, true);
            LevelSender sender = new LevelSender(0, area);
            LevelReceiver receiver = new LevelReceiver();
            sizes = "";
            while (!sender.DoneSending)
            {
                sender.SendPacket(NetworkHandler.Session.LocalGamers[0], NetworkHandler.Session.LocalGamers[0]);
                sizes += Loop(null, r) + " ";
                Assert.Equal(0, r.ReadInt16());
                receiver.GetPacket(r);
                Assert.Equal(0, r.ReadInt32());
                Assert.Equal(r.BaseStream.Length, r.BaseStream.Position);
            }
            Assert.Matches("^2014 (2006 )+[0-9]+ $", sizes);
            Assert.False(((BinaryReader)Peer.Read(sender, "m_reader")).BaseStream.CanRead);
            while (!receiver.IsCompleted)
            {
                receiver.Update();
            }
            Assert.Equal(Peer.LevelHash(area), Peer.LevelHash(receiver.Area));

            // Commands: a bit each in two bytes (bit i of the first for command i < 8, bit i - 8 of
            // the second), a count byte for each kind present, then each command's values in
            // command order, whatever the order queued; here two blocks destroyed in one frame.
            QuickEditor match = new QuickEditor(m_game.Game, area, true, false, true, 60000, 10);
            NetworkablePlayer from = new NetworkablePlayer(match, true, 3, "From", false);
            NetworkablePlayer to = new NetworkablePlayer(match, false, 3, "From", false);
            List<NetworkableCommands> sent = new List<NetworkableCommands>();
            for (int i = (int)COMMAND_TYPES.MAX_COMMAND - 1; i >= 0; i--)
            {
                sent.Insert(0, new NetworkableCommands { commandType = (COMMAND_TYPES)i, v3 = new Vector3(i, i + 1, i + 2), v2 = new Vector2(i, -i),
                    xPos = i + 10, yPos = i + 20, zPos = i + 30, b = (byte)(i + 40), s = (short)(i + 50), s2 = (short)(i + 60), f = 1 });
                from.AddLocalCommand(sent[0]);
            }
            sent.Insert(3, new NetworkableCommands { commandType = COMMAND_TYPES.DESTROY_BLOCK, xPos = 5, yPos = 6, zPos = 7 });
            from.AddLocalCommand(sent[3]);
            Assert.False(from.WriteData(w));
            Assert.Equal(109, Loop(w, r));
            Assert.Equal(new byte[] { 0xFF, 0x3F }, r.ReadBytes(2));
            r.BaseStream.Position = 0;
            to.ReadData(r);
            List<NetworkableCommands> read = (List<NetworkableCommands>)Peer.Read(to, "m_commands");
            Assert.Equal(sent.Count, read.Count);
            for (int i = 0; i < sent.Count; i++)
            {
                NetworkableCommands a = sent[i], b = read[i];
                Assert.Equal(a.commandType, b.commandType);
                switch (a.commandType)
                {
                    case COMMAND_TYPES.GRAB_BLOCK: Assert.Equal(a.s, b.s); break;
                    case COMMAND_TYPES.DESTROY_BLOCK: Assert.Equal(new[] { a.xPos, a.yPos, a.zPos }, new[] { b.xPos, b.yPos, b.zPos }); break;
                    case COMMAND_TYPES.PLACE_BLOCK: Assert.Equal(new[] { a.b, a.xPos, a.yPos, a.zPos }, new[] { b.b, b.xPos, b.yPos, b.zPos }); break;
                    case COMMAND_TYPES.MOVE_INPUT:
                    case COMMAND_TYPES.LOOK_INPUT:
                    case COMMAND_TYPES.ORIENTATION: Assert.Equal(a.v2, b.v2); break;
                    case COMMAND_TYPES.EFFECT: Assert.Equal(a.b, b.b); break;
                    case COMMAND_TYPES.DAMAGE_OTHER: Assert.Equal(new[] { a.b, a.f }, new[] { b.b, b.f }); break;
                    case COMMAND_TYPES.SCORE: Assert.Equal(new[] { a.s, a.s2 }, new[] { b.s, b.s2 }); break;
                    case COMMAND_TYPES.LOCATION:
                    case COMMAND_TYPES.VELOCITY: Assert.Equal(a.v3, b.v3); break;
                }
            }
            to.ProcessCommands(null);
            Assert.Equal("62 72 8 {X:4 Y:-4}", to.Kills + " " + to.Deaths + " " + Peer.Read(to, "m_yaw") + " " + Peer.Read(to, "m_leftThumb"));

            // A player's record, with its move, goes reliably; one with only a look may be dropped.
            from.ClearLocalCommands();
            from.SetLocalCommands();
            Assert.False(from.WriteData(new PacketWriter()));
            from.ClearLocalCommands();
            from.AddLocalCommand(new NetworkableCommands { commandType = COMMAND_TYPES.LOOK_INPUT });
            Assert.True(from.WriteData(new PacketWriter()));
        });
    }
}
