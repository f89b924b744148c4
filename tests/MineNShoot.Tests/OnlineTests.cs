using System;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Networking;
using Screens;
using Xunit;
using static Microsoft.Xna.Framework.Input.Buttons;

/// <summary>
/// Online play between this test process's game and one peer process (Peer.cs) over loopback,
/// both behind the trial check through the test switch.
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
        });
        m_game.ToTitle();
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
    /// Behind the trial check, at the main menu.
    /// </summary>
    void Unlock()
    {
        m_game.Do(Peer.Unlock);
        m_game.ToMainMenu();
    }

    /// <summary>
    /// Main menu → Play Online → Create Server; the lobby takes input after its first second.
    /// </summary>
    void CreateServer()
    {
        m_game.Press(DPadDown, DPadDown, A, A);
        Assert.Equal("LobbyScreen", Top);
        m_game.Wait(1100);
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

    static void PeerFindServer(Peer peer)
    {
        peer.Send("press A");
        peer.Send("press DPadDown DPadDown A DPadDown A");
        Assert.Equal("ServerFinder", peer.Send("wait ServerFinder"));
    }

    [Fact]
    public void HostLobbySetsTheMatchAndNeedsTwoPlayers()
    {
        // In a normal start Play Online leads to Purchase (an account that may not purchase).
        m_game.ToMainMenu();
        m_game.Press(DPadDown, DPadDown, A);
        Assert.Equal("GenericErrScreen", Top);
        Assert.Contains("purchase", Get("Message"));

        m_game.Do(() =>
        {
            SaveManager.GenerateFolder("userlevels");
            using (System.IO.BinaryWriter w = SaveManager.GetBinaryWriter("userlevels/Online Arena"))
            {
                w.Write(System.IO.File.ReadAllBytes("Levels/Maze Level"));
            }
        });
        Unlock();
        CreateServer();
        Assert.Equal(m_tag, Get("m_joinedPlayerNames"));
        Assert.Equal("Select Level|Set Time Limit|Set Score Limit|Start Game|Exit", Get("m_hostMenu"));

        Pick("m_hostMenu", "Select Level");
        Assert.StartsWith("LevelCastle|Maze Level|", Get("m_levelsAvailable"));
        Assert.Contains("Online Arena", Get("m_levelsAvailable"));
        Pick("m_levelsAvailable", "Online Arena");
        Pick("m_hostMenu", "Set Time Limit");
        Pick("m_timeLimit", "15 minutes");
        Pick("m_hostMenu", "Set Score Limit");
        Pick("m_scoreLimit", "Score: 90");
        Assert.Equal("Level: Online Arena\nTime Limit: 15\nScore Limit: 90", Get("m_activeLevel"));

        Pick("m_hostMenu", "Start Game");
        Assert.Equal("Need 2 players to start", Get("m_failMenu"));
        Assert.Equal("True", Get("m_bfailed"));
        m_game.Press(A);

        using (Peer peer = Peer.Start("Peer"))
        {
            PeerFindServer(peer);
            peer.Send("press A");
            Assert.Equal("LobbyScreen", peer.Send("wait LobbyScreen"));
            m_game.Until(() => ScreenStorage.TopScreen() is LobbyScreen && NetworkHandler.PlayerCount == 2, 5000);
            m_game.Frames(1);
            Assert.Equal(m_tag + "|Peer", Get("m_joinedPlayerNames"));
            Assert.Equal(m_tag + "|Peer", peer.Send("get m_joinedPlayerNames"));
        }
    }
}
