/*
 * Runs the pre-match lobby of a networked session and carries the level file to every machine. The
 * host picks a level, a time limit and a score limit from nested menus, and StartGame moves the
 * session to Playing. From then on the host sends the next chunk of the level file each frame, and
 * clients write the chunks into a local buffer file. When m_dataToRead reaches zero, each machine
 * builds the level area over several frames and announces LOAD_READY. Once every gamer's id is
 * recorded, the lobby pops itself and opens QuickEditor with the chosen limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Net;
using Networking;

namespace Screens
{
    public class LobbyScreen : Screen
    {
        #region Data Members
        /// <summary>
        /// Largest number of level-file bytes sent in one packet.
        /// </summary>
        private const int PACKET_LEN = 2000;
        private System.IO.BinaryReader m_fileReader;
        private System.IO.BinaryWriter m_fileWriter;
        private byte[] m_buffer;
        /// <summary>
        /// Counts level packets sent by the host or received by a client; zero marks the first
        /// packet, which carries the file length.
        /// </summary>
        private int m_sentPackets;
        /// <summary>
        /// Bytes of the level file still to send or receive. It starts nonzero so the load branch
        /// in Update cannot run before the first packet sets the real length.
        /// </summary>
        private long m_dataToRead;
        private string m_fileName;
        private string m_playersString="Players:";
        private string m_openSlot="- Open Slot -";

        private Game1 m_game;
        private Renderer3D.ChunkedShapeHoldingBigBox m_area;
        private bool m_bLoading;
        /// <summary>
        /// Ids of gamers that reported LOAD_READY, local gamers included; the list may hold
        /// duplicates.
        /// </summary>
        private List<Byte> m_loadedIDs;
        private BackdropCubes m_back;

        private bool m_bStarted;
        
        /// <summary>
        /// Parallel to m_joinedPlayerNames: index i in both lists is the same gamer.
        /// </summary>
        private List<Byte> m_joinedPlayer;
        private List<string> m_joinedPlayerNames;
        private string m_CurrentStatus;

        private int m_iMaxSlots;
        private MenuContainer m_hostMenu;
        private MenuContainer m_levelsAvailable;
        private MenuContainer m_timeLimit;
        private MenuContainer m_scoreLimit;
        private MenuContainer m_failMenu;
        private bool m_bfailed;
        private bool m_bSelectingLevelMenu;
        private string m_currentLevel;
        private string m_activeLevel;
        /// <summary>
        /// Milliseconds since the screen opened; input is ignored for the first 1000.
        /// </summary>
        private int m_iTimer;
        private bool m_bSelectingTimeMenu;
        private bool m_bSelectingScoreMenu;
        /// <summary>
        /// The time limit in milliseconds; 600000 is 10 minutes.
        /// </summary>
        private int m_iCurTimeLimit;
        private int m_iCurScoreLimit;
        /// <summary>
        /// Chooses how level files are opened: through SaveManager when true, otherwise as a plain
        /// file path.
        /// </summary>
        private bool m_bUserLevel;

        /// <summary>
        /// Starting above 1000 lets StartGame work at once; LoadPlayers resets it to 0 on each
        /// join.
        /// </summary>
        private int m_iTimeSinceLastJoin;
        #endregion

        public LobbyScreen(Game1 game, int maxSlots)
            :base(false, false, false)
        {
            m_iTimeSinceLastJoin = 2000;
            m_bUserLevel = false;
            m_iCurScoreLimit=20;
            m_iCurTimeLimit = 600000;
            m_iTimer = 0;
            m_iMaxSlots = maxSlots;
            m_joinedPlayer = new List<byte>();
            m_joinedPlayerNames = new List<string>();
            m_back = Game1.GetBackdropCubes();

            m_buffer = new byte[PACKET_LEN];
            m_dataToRead=100;
            m_game=game;
            m_fileName = "Levels/Deux";
            m_area = null;
            m_bStarted = false;
            m_bLoading = false;
            m_loadedIDs = new List<byte>();
            m_CurrentStatus = "Waiting for Host";

            m_bSelectingLevelMenu = false;
            m_bSelectingScoreMenu = false;
            m_bSelectingTimeMenu = false;
            m_bfailed = false;

            // Only the host builds menus. On clients these fields stay null, and every menu use
            // below is behind an IsHost check.
            if (NetworkHandler.IsHost)
            {
                m_hostMenu = new MenuContainer();
                m_hostMenu.AddItem(new BasicTextMenuItem("Select Level", new MenuAction(SelLevel)));
                m_hostMenu.AddItem(new BasicTextMenuItem("Set Time Limit", new MenuAction(SelectTime)));
                m_hostMenu.AddItem(new BasicTextMenuItem("Set Score Limit", new MenuAction(SelectKills)));
                m_hostMenu.AddItem(new BasicTextMenuItem("Start Game", new MenuAction(StartGame)));
                m_hostMenu.AddItem(new BasicTextMenuItem("Exit", new MenuAction(ExitServer)));
                m_hostMenu.Offset = new Microsoft.Xna.Framework.Vector2(200f, -100f);

                m_failMenu = new MenuContainer();
                m_failMenu.AddItem(new BasicTextMenuItem("Need 2 players to start", new MenuAction(Cancel)));
                m_failMenu.Offset = new Microsoft.Xna.Framework.Vector2(200f, -100f);


                m_levelsAvailable = new MenuContainer();
                m_levelsAvailable.AddItem(new BasicTextMenuItem("LevelCastle", new MenuAction(ExploreConfirm)));
                m_levelsAvailable.AddItem(new BasicTextMenuItem("Maze Level", new MenuAction(ExploreConfirm)));
                // User levels sit between the two built-in levels and Back. They use
                // ExploreConfirmUserLevel, so they are read through SaveManager.
                string[] userLevs=SaveManager.GetAvailableLevels();
                for (int i = 0; i < userLevs.Length; i++)
                {
                    m_levelsAvailable.AddItem(new BasicTextMenuItem(userLevs[i], new MenuAction(ExploreConfirmUserLevel)));
                }
                m_levelsAvailable.AddItem(new BasicTextMenuItem("Back", new MenuAction(Cancel)));

                m_levelsAvailable.Offset = new Microsoft.Xna.Framework.Vector2(200f, -100f);
                // The first built-in level is the default, so m_fileName is "Levels/LevelCastle"
                // until another level is picked.
                m_currentLevel = ((BasicTextMenuItem)m_levelsAvailable.GetItem(0)).Text;
                m_fileName = "Levels/" + m_currentLevel;
                UpdateActiveText();

                m_timeLimit = new MenuContainer();
                // Items 0 to 5 read 5 to 30 minutes. SetTime derives the limit from the active
                // index, so this order must match it.
                for (int i = 1; i <= 6; i++)
                {
                    m_timeLimit.AddItem(new BasicTextMenuItem((i*5)+" minutes", new MenuAction(SetTime)));
                }
                m_timeLimit.AddItem(new BasicTextMenuItem("Back", new MenuAction(Cancel)));
                m_timeLimit.Offset = new Microsoft.Xna.Framework.Vector2(200f, -100f);
 
                m_scoreLimit = new MenuContainer();
                // Items 0 to 8 read Score: 10 to 90, which matches SetScoreLimit's (index + 1) ·
                // 10.
                for (int i = 1; i < 10; i++)
                {
                    m_scoreLimit.AddItem(new BasicTextMenuItem("Score: " + (i*10), new MenuAction(SetScoreLimit)));
                }
                m_scoreLimit.AddItem(new BasicTextMenuItem("Back", new MenuAction(Cancel)));
                m_scoreLimit.Offset = new Microsoft.Xna.Framework.Vector2(200f, -100f);
            }
        }

        /// <summary>
        /// Closes whichever sub-menu or failure notice is showing, which hands input and drawing
        /// back to the host menu.
        /// </summary>
        public void Cancel()
        {
            m_bSelectingLevelMenu = false;
            m_bSelectingTimeMenu = false;
            m_bSelectingScoreMenu = false;
            m_bfailed = false;
        }

        public void UpdateActiveText()
        {
            // Integer division turns milliseconds into whole minutes: 600000 / 60000 shows 10.
            m_activeLevel= "Level: " + m_currentLevel + "\nTime Limit: " + m_iCurTimeLimit/(60*1000)+"\nScore Limit: "+m_iCurScoreLimit;
        }

        public void ExploreConfirm()
        {
           
            // The chosen item's label becomes the level name, so a label must match a file name
            // under Levels/.
            m_currentLevel = ((BasicTextMenuItem)m_levelsAvailable.GetItem(m_levelsAvailable.ActiveIndex)).Text;
            m_bUserLevel = false;
            m_fileName = "Levels/" + m_currentLevel;
            UpdateActiveText();
            m_bSelectingLevelMenu = false;            
        }

        public void ExploreConfirmUserLevel()
        {

            m_currentLevel = ((BasicTextMenuItem)m_levelsAvailable.GetItem(m_levelsAvailable.ActiveIndex)).Text;
            m_bUserLevel = true;
            m_fileName = "userlevels/" + m_currentLevel;
            UpdateActiveText();
            m_bSelectingLevelMenu = false;
        }

        public void SetTime()
        {
            // Index 0 gives 5 · 60 · 1000 = 300000 ms, and index 5 gives 1800000 ms, or 30
            // minutes. The Back item calls Cancel, so its index never reaches here.
            m_iCurTimeLimit = (m_timeLimit.ActiveIndex + 1) * 5 *60* 1000;
            UpdateActiveText();
            m_bSelectingTimeMenu = false;
        }

        public void SetScoreLimit()
        {
            m_iCurScoreLimit = (m_scoreLimit.ActiveIndex + 1) * 10;
            UpdateActiveText();
            m_bSelectingScoreMenu = false;
        }

        public void SelLevel()
        {
            
            m_bSelectingLevelMenu = true;
            // Each time a sub-menu opens, its cursor starts at the first item.
            m_levelsAvailable.ActiveIndex = 0;
            
        }

        public void SelectTime()
        {
            m_bSelectingTimeMenu = true;
            m_timeLimit.ActiveIndex = 0;
        }
        public void FailStart()
        {
            m_bfailed = true;
            m_failMenu.ActiveIndex = 0;
        }
        public void SelectKills()
        {
            m_bSelectingScoreMenu = true;
            m_scoreLimit.ActiveIndex = 0;
        }
        #region Accessors/Mutators
        #endregion
        #region Methods
        public override void Draw(TimeTracker gameTime)
        {

            m_back.Draw(gameTime);

            Renderer.SceneRenderer.DrawString(
                    Renderer.fonts.Gamefont, m_playersString, new Microsoft.Xna.Framework.Vector2(-250, -260),
                    Microsoft.Xna.Framework.Color.Black, 1000);
            // Status text shows on clients always and on the host only after the game starts, at a
            // different position for each.
            if (!NetworkHandler.IsHost || m_bStarted)
            {
                if (NetworkHandler.IsHost)
                {
                    Renderer.SceneRenderer.DrawStringCentered(
                     Renderer.fonts.Gamefont, m_CurrentStatus, new Microsoft.Xna.Framework.Vector2(200, 100),
                     Microsoft.Xna.Framework.Color.Black, 1000);
                }

                else
                {
                    Renderer.SceneRenderer.DrawStringCentered(
                     Renderer.fonts.Gamefont, m_CurrentStatus, new Microsoft.Xna.Framework.Vector2(0, 200),
                     Microsoft.Xna.Framework.Color.Black, 1000);
                }
            }
            for (int i = 0; i < m_joinedPlayerNames.Count; i++)
            {
                Renderer.SceneRenderer.DrawString(
                    Renderer.fonts.Gamefont, m_joinedPlayerNames[i], new Microsoft.Xna.Framework.Vector2(-250, -210+i*40),
                    Microsoft.Xna.Framework.Color.Black, 1000);
            }
            // Open slots fill from the player count up to m_iMaxSlots, so none are drawn once the
            // count reaches that number.
            for (int i = m_joinedPlayerNames.Count; i < m_iMaxSlots; i++)
            {
                Renderer.SceneRenderer.DrawString(
                    Renderer.fonts.Gamefont, m_openSlot, new Microsoft.Xna.Framework.Vector2(-250, -210+i*40),
                    Microsoft.Xna.Framework.Color.Black, 1000);
            }
            if (NetworkHandler.IsHost)
            {
                Renderer.SceneRenderer.DrawString(
                   Renderer.fonts.Gamefont, m_activeLevel, new Microsoft.Xna.Framework.Vector2(-250, 120),
                   Microsoft.Xna.Framework.Color.Black, 1000);               
               
                // Draw, Update and HandleInput check the flags in the same order to pick the one
                // active menu, so only the menu shown gets input.
                if (m_bSelectingLevelMenu)
                {
                    m_levelsAvailable.MaxDraw = 8;
                    m_levelsAvailable.ScrollStartIndex = 3;
                    m_levelsAvailable.Draw(gameTime);
                }
                else if (m_bSelectingTimeMenu)
                {
                    m_timeLimit.Draw(gameTime);
                }
                else if (m_bSelectingScoreMenu)
                {
                    m_scoreLimit.Draw(gameTime);
                }
                else if (m_bfailed)
                {
                    m_failMenu.Draw(gameTime);
                }
                else
                {
                    m_hostMenu.Draw(gameTime);
                }
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            m_iTimeSinceLastJoin+=gameTime.ElapsedMilli;
            m_back.Update(gameTime);

            NetworkSession session = NetworkHandler.Session;
            PacketReader reader = NetworkHandler.Reader;
            PacketWriter writer = NetworkHandler.Writer;

            //if host, and has to send data
            if (m_dataToRead > 0 && NetworkHandler.Session.SessionState == NetworkSessionState.Playing && NetworkHandler.IsHost)
            {
                // The host sends one chunk per frame while bytes remain, through the hosting gamer,
                // since clients take level packets only from the host.
                foreach (LocalNetworkGamer gamer in session.LocalGamers)
                {
                    if (gamer.IsHost)
                    {
                        FillLevelPacket(writer);
                        gamer.SendData(writer, SendDataOptions.ReliableInOrder);
                    }
                }
            }
           // Each packet starts with a message code byte, and the rest is read according to that
           // code.
           foreach (LocalNetworkGamer gamer in session.LocalGamers)
            {
                while (gamer.IsDataAvailable)
                {
                    NetworkGamer sender;

                    // Read a single network packet.
                    gamer.ReceiveData(reader, out sender);

                    // Discard packets sent by local gamers: we already know their state!
                    if (sender != gamer)
                    {
                        byte code=reader.ReadByte();
                        //get level packet
                        if (code == (byte)InterscreenMessageTypes.SEND_LEVEL_PACKET)
                        {
                            // only the host streams the level file; each local gamer gets a copy,
                            // and the first one's is written
                            if (sender != null && sender.IsHost && !NetworkHandler.IsHost && gamer == session.LocalGamers[0])
                            {
                                LoadLevelPacket(reader);
                            }
                        }
                        else if (code == (byte)InterscreenMessageTypes.LOAD_READY && sender != null)
                        {
                            // The sender can be added more than once; AllPlayersLoaded only checks
                            // that it is present. A sender who has left is null.
                            m_loadedIDs.Add(sender.Id);
                        }
                    }
                }
            }      
            // The transfer is finished and the area is not yet built. The file handles are closed
            // first, which on a client flushes the buffer file before it is reopened for reading.
            if (m_dataToRead == 0 && !m_bLoading)
            {
                if (m_fileWriter != null)
                {
                    m_fileWriter.Close();
                }
                if (m_fileReader != null)
                {
                    m_fileReader.Close();
                }
                System.IO.BinaryReader levelReader;
                // On a client, the first packet set m_bUserLevel, so the received buffer is read
                // back through SaveManager.
                if(m_bUserLevel)
                    levelReader = SaveManager.GetBinaryReader(m_fileName);
                else
                {
                    System.IO.StreamReader fileStream = new System.IO.StreamReader(m_fileName);
                    levelReader = new System.IO.BinaryReader(fileStream.BaseStream);
                }
                m_area = new Renderer3D.ChunkedShapeHoldingBigBox(levelReader, false);
                // Setting this flag means construction happens once; later frames take the branch
                // below.
                m_bLoading = true;
            }
            else if (m_dataToRead == 0)//done with file
            { 
                    // m_area is built in the branch above before m_bLoading is set, so it is not
                    // null here.
                    if (m_area.IsLoaded)
                    {
                        if (AllPlayersLoaded())
                        {
                            // The lobby pops before the game screen is created. The host then
                            // reopens the session to joins, which StartGame had closed.
                            ScreenStorage.PopScreen("");
                            new QuickEditor(m_game, m_area, false, false,true,m_iCurTimeLimit,m_iCurScoreLimit);
                            if (NetworkHandler.IsHost)
                            {
                                NetworkHandler.Session.AllowJoinInProgress = true;
                            }
                        } 
                    }
                    else
                    {
                        // Loading goes on one step per frame. SetLoadReady runs only on the frame
                        // IsLoaded turns true, because later frames take the branch above.
                        m_area.UpdateLoad();
                        if (m_area.IsLoaded)
                        {
                            SetLoadReady();
                        }

                    }

            }

            if (NetworkHandler.IsHost)
            {
                if (m_bSelectingLevelMenu)
                {
                    m_levelsAvailable.Update(gameTime);
                }
                else if (m_bSelectingTimeMenu)
                {
                    m_timeLimit.Update(gameTime);
                }
                else if (m_bSelectingScoreMenu)
                {
                    m_scoreLimit.Update(gameTime);
                }
                else if (m_bfailed)
                {
                    m_failMenu.Update(gameTime);
                }
                else
                {
                    m_hostMenu.Update(gameTime);
                }
            }
            LoadPlayers();            
            // NetworkSession.Update must be called each frame for the session to send and receive
            // data.
            NetworkHandler.Session.Update();           

            if (!NetworkHandler.IsNetworked)
            {
                new GenericErrScreen(ControlManager.ActiveMenuIndex, "Disconnected from server");
            }
        }
        /// <summary>
        /// Checks presence only, so duplicate ids do no harm; an empty gamer list returns true.
        /// </summary>
        public bool AllPlayersLoaded()
        {
            foreach (NetworkGamer ng in NetworkHandler.AllGamers)
            {
                if (!m_loadedIDs.Contains(ng.Id))
                {
                    return false;
                }
            }
            return true;
        }

        public void LoadPlayers()
        {
            // Adds gamers not yet listed, keeping ids and names at the same index, and resets the
            // join timer so StartGame waits another second.
            foreach (NetworkGamer ng in NetworkHandler.AllGamers)
            {
                if (!m_joinedPlayer.Contains(ng.Id))
                {
                    m_joinedPlayer.Add(ng.Id);
                    m_joinedPlayerNames.Add(ng.Gamertag);
                    m_iTimeSinceLastJoin = 0;
                }
            }

            //remove players not part of the session
            for (int i = m_joinedPlayer.Count - 1; i >= 0; i--)
            {
                bool bFound = false;
                for (int j = 0; j < NetworkHandler.AllGamers.Count; j++)
                {
                    if (NetworkHandler.AllGamers[j].Id == m_joinedPlayer[i])
                    {
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    // Removing from both lists at i keeps them parallel, and walking backwards
                    // keeps RemoveAt from skipping the next entry.
                    m_joinedPlayer.RemoveAt(i);
                    m_joinedPlayerNames.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Local gamers are marked loaded directly, because Update discards packets a gamer
        /// receives from itself. LOAD_READY is then sent from each local gamer so remote machines
        /// record them.
        /// </summary>
        public void SetLoadReady()
        {
            foreach (LocalNetworkGamer lng in NetworkHandler.Session.LocalGamers)
            {
                m_loadedIDs.Add(lng.Id);                
                    PacketWriter pw = NetworkHandler.Writer;
                   
                    pw.Write((byte)InterscreenMessageTypes.LOAD_READY);
                    lng.SendData(pw, SendDataOptions.ReliableInOrder);

            }
        }
        /// <summary>
        /// The first call opens the level file, sets m_dataToRead to its length and writes that
        /// length as a 64-bit value after the code byte. Every call then appends up to PACKET_LEN
        /// bytes. A 4500-byte file goes out as 2000, 2000 and 500 bytes, with m_dataToRead falling
        /// 4500, 2500, 500, 0.
        /// </summary>
        public void FillLevelPacket(PacketWriter writer)
        {
            writer.Write((byte)InterscreenMessageTypes.SEND_LEVEL_PACKET);
            if (m_sentPackets == 0)
            {
                if (m_bUserLevel)
                {
                    m_fileReader = SaveManager.GetBinaryReader(m_fileName);
                }
                else
                {
                    System.IO.StreamReader reader = new System.IO.StreamReader(m_fileName);
                    m_fileReader = new System.IO.BinaryReader(reader.BaseStream);
                }
                m_dataToRead = m_fileReader.BaseStream.Length;
                writer.Write(m_fileReader.BaseStream.Length);
            }
            m_sentPackets++;
          
            int readBytes = m_fileReader.Read(m_buffer, 0, PACKET_LEN);
            writer.Write(m_buffer, 0, readBytes);
            m_dataToRead -= readBytes;
        }


        /// <summary>
        /// Mirrors FillLevelPacket. The first packet supplies the length, switches m_fileName to
        /// the local buffer file and sets m_bUserLevel, so Update later reads the received copy
        /// through SaveManager.
        /// </summary>
        public void LoadLevelPacket(PacketReader reader)
        {
            if (m_sentPackets == 0)
            {
                m_dataToRead = reader.ReadInt64();
                m_fileName = "BufferLevel";
                m_bUserLevel = true;
                m_fileWriter = SaveManager.GetBinaryWriter(m_fileName);
                m_CurrentStatus = "Loading Level";
            }
            m_sentPackets++;

            // Reading at most the remaining byte count keeps the last, shorter chunk within the
            // file; the counter drops by that same bound.
            int readBytes = reader.Read(m_buffer, 0, (int)Math.Min(PACKET_LEN, m_dataToRead));
            m_fileWriter.Write(m_buffer, 0, readBytes);
            m_dataToRead -= Math.Min(PACKET_LEN, m_dataToRead);
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            m_iTimer += gameTime.ElapsedMilli;


            if (m_iTimer > 1000)
            {
                // Before the game starts, the host drives the menus; a client can only leave, with
                // Back or B.
                if (NetworkHandler.IsHost && !m_bStarted)
                {
                    if (m_bSelectingLevelMenu)
                    {
                        m_levelsAvailable.HandleInput(gameTime);
                    }
                    else if (m_bSelectingTimeMenu)
                    {
                        m_timeLimit.HandleInput(gameTime);
                    }
                    else if (m_bSelectingScoreMenu)
                    {
                        m_scoreLimit.HandleInput(gameTime);
                    }
                    else if (m_bfailed)
                    {
                        m_failMenu.HandleInput(gameTime);
                    }
                    else
                    {
                        m_hostMenu.HandleInput(gameTime);
                    }
                }
                else if ((!m_bStarted) && (!NetworkHandler.IsHost))
                {
                    if (ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex) || ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Microsoft.Xna.Framework.Input.Buttons.B))
                    {
                        ExitServer();
                    }
                }
            }
        }
        /// <summary>
        /// Requires a second since the last join, a game not yet started, the host, and at least
        /// two players. With one player, the failure notice is shown instead.
        /// </summary>
        public void StartGame()
        {
            if (m_iTimeSinceLastJoin > 1000)
            {
                if (!m_bStarted)
                {
                    if (NetworkHandler.IsHost)
                    {
                        if (NetworkHandler.PlayerCount > 1)
                        {
                            m_bStarted = true;
                            // Closing joins and starting the game moves the session to Playing,
                            // which lets Update begin sending level packets.
                            NetworkHandler.Session.AllowJoinInProgress = false;
                            NetworkHandler.Session.StartGame();
                            m_CurrentStatus = "Loading Level";
                        }
                        else
                        {
                            FailStart();

                        }
                    }
                }
            }
        }

        public void ExitServer()
        {                     
                ScreenStorage.PopScreen("");
                if (NetworkHandler.IsNetworked)
                {
                    NetworkHandler.Disconnect();
                }
                new StartScreen(Renderer.SceneRenderer.GetGraphicsDevice(), m_game.Camera,m_game);
            
        }

        /// <summary>
        /// Any return of focus to the lobby leaves the session and goes back to the start screen.
        /// </summary>
        public override void OnRegainFocus(string applicatorInfo)
        {
            ExitServer();
        }

        
        #endregion
    }
}
