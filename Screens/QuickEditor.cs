/*
 * Runs a first-person block-building and tagging screen that can be played locally or over a
 * network session, with the host as the sole sender of block edits. A client that joins without a
 * level starts in a loading phase, in which a LevelReceiver gathers the host's level; Update, Draw
 * and HandleInput all branch on that receiver until it completes and Init builds the world from
 * it. During play, Update moves the local player, sends its state plus any queued block edits,
 * receives remote state, and then moves and collides every remote player. Block changes go through
 * AddBlock and ClearBlock, which on the host also append to five index-aligned queues that
 * SendModificationData serialises and ReceieveModificationData rebuilds on clients. The host also
 * runs the match timer and score limit and ends the session, and every peer returns to the lobby
 * when the session state goes back to Lobby.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Primitives3D;
using System.IO;
using Microsoft.Xna.Framework.Net;
using Networking;
using LevelPhysics;
using Renderer;
using Renderer3D;
using LevelEditor;
using MapTools;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace Screens
{
    /// <summary>
    /// Screen that owns the level, the local player, the remote players and the per-session
    /// networking state for one round of play or editing.
    /// </summary>
    public class QuickEditor : Screen
    {

        GraphicsDevice device;
        Matrix world;
        Matrix view;
        Matrix proj;
        /// <summary>
        /// Copied from the camera each frame in Draw and passed to the level and effect draws as
        /// the eye position.
        /// </summary>
        Vector3 camPos;
        Vector3 lookVec;

        /// <summary>
        /// The level being played; Init sets it, and the loading constructor leaves it unset until
        /// the LevelReceiver completes.
        /// </summary>
        ChunkedShapeHoldingBigBox m_area;
        NetworkablePlayer m_player;
        LevelManager m_levelManager;

        SpriteInstance m_spr;
        
        /// <summary>
        /// One entry per remote gamer, kept in step with the session by AddNeededGamers; indexes
        /// here match the order used by the score lists.
        /// </summary>
        List<NetworkablePlayer> m_PlayerTargets;
        PlayerTools m_playerTools;

        Camera m_Cam;
        public Game1 Game;

        public bool IsHost;

        /// <summary>
        /// Pending block edits, index-aligned with m_createXPos, m_createYPos, m_createZPos and
        /// m_spawnIndex; entry i of all five lists describes one edit, and a type of 0 means a
        /// removal.
        /// </summary>
        List<Renderer3D.blockdata> m_createData;
        List<int> m_createXPos;
        List<int> m_createYPos;
        List<int> m_createZPos;
        /// <summary>
        /// Pickup spawn index carried with each removal so clients spawn matching pickups;
        /// additions queue 0.
        /// </summary>
        List<short> m_spawnIndex;

        /// <summary>
        /// Advances in Draw at 7 per second of frame time while the player's squared speed is above
        /// 1.
        /// </summary>
        float m_fMoveTimer;
        public bool IsLevelBuilder;
        PauseMenu m_pause;
        /// <summary>
        /// Non-null while this client is still receiving the level from the host; Draw, HandleInput
        /// and Update all treat that as the loading phase.
        /// </summary>
        LevelReceiver m_levelReceiever;
        /// <summary>
        /// Host-only list with one sender per gamer who joined after Init, each streaming the level
        /// until DoneSending.
        /// </summary>
        List<LevelSender> m_levelSenders;

        /// <summary>
        /// Match time left in milliseconds; the default 100000 gives 100 seconds, and the game is
        /// ended once it falls below -10000.
        /// </summary>
        int m_iPlayTimer;
        int m_iScoreLimit;
        bool m_bIsOnline;
        bool m_bDone;
        bool m_bWaitingStart;

        //eyecandy

        List<String> m_stateText;
        /// <summary>
        /// Milliseconds left for the message at the same index in m_stateText; messages start at
        /// 6000 and fade over their last 3000.
        /// </summary>
        List<int> m_stateTimers;
        SoundEffect m_blockPlaceSound;

        string m_progressStatus;
        /// <summary>
        /// Milliseconds of local play, summed in Update and shown as whole seconds by UpdateStatus.
        /// </summary>
        int m_iTimePlayed;

        SpriteInstance m_bg;

        SoundEffect m_destroyBlock;

        bool m_bShowFinalScores;
        ScoreDisplay m_scoreDisplay;

        public bool IsTargetPractice { get; set; }
        public bool IsObstacleCourse { get; set; }


        private List<byte> m_ModificationDataBlockTypes;

        /// <summary>
        /// Builds the play state around an already loaded area; it runs after InitOtherPlayers,
        /// because AddNeededGamers here reads m_PlayerTargets, and it runs again when a level
        /// download completes.
        /// </summary>
        public void Init(Game1 game, ChunkedShapeHoldingBigBox area, bool isLocal, bool levelBuilder)
        {
            GC.Collect();

            m_destroyBlock = SoundManager.GetSoundEffect("sounds/selected");

            m_bDone = false;
            m_iPlayTimer = 100000;
            m_iScoreLimit = 30;

            // Recomputed here so a client that finishes loading takes its host flag from the live
            // session.
            IsHost = isLocal || NetworkHandler.IsHost;
            m_area = area;
            m_pause = null;
            IsLevelBuilder = levelBuilder;
            m_fMoveTimer = 0;

            GunBulletPool.Init();
            ItemPickupPool.Init();
            ParticlePool.Init();

            Game = game;
            m_Cam = game.Camera;


            m_spr = TextureContainer.GetSprite("images/crosshairs", new Vector2(), 100);
            m_spr.Alpha = .5f;
            m_spr.FlatColor = true;


            device = SceneRenderer.GetGraphicsDevice();

            camPos = new Vector3();
            lookVec = new Vector3(0, 0, 10);

            LoadDefaultVis();

            blockdata bd = new blockdata();
            bd.type = 1;

            // A networked player takes its id and gamertag from the first local gamer of the
            // session; a local one uses id 0 and an empty name.
            if (!isLocal)
                m_player = new NetworkablePlayer(this, true, NetworkHandler.Session.LocalGamers[0].Id, NetworkHandler.Session.LocalGamers[0].Gamertag, false);
            else
                m_player = new NetworkablePlayer(this, true, 0, "", false);

            m_player.DrawSelf = false;
            m_levelManager = new LevelManager(m_area);


            m_playerTools = new PlayerTools(this, m_player);
            Profilehelper.Init();
            Profilehelper.Enabled = true;
            Profilehelper.StartTimer(ProfileTypes.Total);
            // m_levelSenders and m_stateText are still null at this point on a first Init, so
            // gamers already in the session get no join message and no LevelSender.
            AddNeededGamers();
            m_levelSenders = new List<LevelSender>();


            // Needs m_area set, since the respawn point comes from the level.
            m_player.Position = GetRespawnPoint();

            m_stateText = new List<string>();
            m_stateTimers = new List<int>();
            m_blockPlaceSound = SoundManager.GetSoundEffect("sounds/Body_Hit_29");
            m_progressStatus = "";
        }

        /// <summary>
        /// Creates the edit queues and the remote player list, adding one player per remote gamer
        /// at a random X and Z between 10 and 100 and a height of 10.
        /// </summary>
        public void InitOtherPlayers(bool preLoad)
        {
            m_createData = new List<blockdata>();
            m_createXPos = new List<int>();
            m_createYPos = new List<int>();
            m_createZPos = new List<int>();
            m_spawnIndex = new List<short>();
            m_PlayerTargets = new List<NetworkablePlayer>();
            if (NetworkHandler.IsNetworked)
            {
                for (int i = 0; i < NetworkHandler.Session.RemoteGamers.Count; i++)
                {
                    NetworkGamer gamer = NetworkHandler.Session.RemoteGamers[i];
                    m_PlayerTargets.Add(new NetworkablePlayer(this, false, gamer.Id, gamer.Gamertag, preLoad));

                    m_PlayerTargets.Last().Position = new Vector3(RandomGen.GetRandInt(10, 100), 10, RandomGen.GetRandInt(10, 100));
                    m_PlayerTargets.Last().DrawSelf = true;
                }
            }

        }

        /// <summary>
        /// Joining constructor: no level is loaded; a LevelReceiver is created and Init is deferred
        /// until Update sees the download complete.
        /// </summary>
        public QuickEditor(Game1 game, bool isLevelBuilder, bool isOnline)
            : base(false, false, false)
        {
            m_bIsOnline = isOnline;
            Game = game;
            m_levelReceiever = new LevelReceiver();

            IsLevelBuilder = isLevelBuilder;


            m_bg = TextureContainer.GetSprite("images/backdrop", new Vector2(0, 0), 9);
            m_bg.FlatColor = true;
            // Scales the backdrop's 1280-wide design width to the screen height, for example a
            // 1080-pixel-high screen gives 1280 * 1080 / 720 = 1920.
            m_bg.WidthScale = 1280 * SceneRenderer.GetScreenDim().Y / 720;
            InitOtherPlayers(true);
        }

        /// <summary>
        /// Builds a round from an existing area, then replaces Init's defaults (100000 ms, 30
        /// kills) with the given time and score limits.
        /// </summary>
        public QuickEditor(Game1 game, ChunkedShapeHoldingBigBox area, bool isLocal, bool levelBuilder, bool isOnline, int timeLimit, int scoreLimit) :
            base(false, false, false)
        {
            m_bIsOnline = isOnline;


            Game = game;

            InitOtherPlayers(false);
            Init(game, area, isLocal, levelBuilder);

            m_iScoreLimit = scoreLimit;
            m_iPlayTimer = timeLimit;

        }

        /// <summary>
        /// Builds or joins a session if not local, then loads the level from a file or generates a
        /// size-cubed area before running Init.
        /// </summary>
        public QuickEditor(Game1 game, bool isUserLevel, string filename, bool hosting, bool isLocal, bool levelBuilder, bool isPrivateServer, int sessionNum, bool isOnline, int size, bool isBox) :
            base(false, false, false)
        {
            m_bIsOnline = isOnline;
            // Equivalent to hosting || isLocal; Init later recomputes the flag from the session.
            IsHost = hosting ? true : isLocal;

            GC.Collect();

            if (!isLocal)
            {

                NetworkHandler.Init();
                if (IsHost)
                {
                    if (isPrivateServer)
                        NetworkHandler.CreatePrivateSession(levelBuilder);
                    else
                        NetworkHandler.CreateSession(levelBuilder);

                    // Cleared in Update once the session reports Playing, so the Lobby check there
                    // does not fire before the game starts.
                    m_bWaitingStart = true;

                    NetworkHandler.Session.StartGame();

                }

                else
                    NetworkHandler.JoinSession(sessionNum);




            }
            if (filename != null)
            {
                BinaryReader reader;
                // User levels open through SaveManager; other filenames are opened as a plain file
                // stream.
                if (isUserLevel)
                    reader = SaveManager.GetBinaryReader(filename);
                else
                {
                    StreamReader sr = new StreamReader(filename);
                    reader = new BinaryReader(sr.BaseStream);
                }

                m_area = new ChunkedShapeHoldingBigBox(reader, true);

            }
            else
            {
                m_area = new ChunkedShapeHoldingBigBox(size, size, size);
                // A generated area is loaded synchronously by pumping UpdateLoad until IsLoaded
                // before any block is placed.
                while(!m_area.IsLoaded)
                    m_area.UpdateLoad();

                blockdata data = new blockdata();
                data.type = 1;

                for (int x = 0; x < size; x++)
                {
                    for (int z = 0; z < size; z++)
                    {
                        // Box mode fills rows y = 0..19 with type 5 and caps them with type 1 at y
                        // = 20; otherwise only the y = 20 floor of type 1 is laid.
                        if (isBox)
                        {
                            for (int y = 0; y <= 20; y++)
                            {
                                if (y == 20)
                                    data.type = 1;
                                else
                                    data.type = 5;

                                m_area.AddBlock(x, y, z, data);
                            }
                        }
                        else
                            m_area.AddBlock(x, 20, z, data);
                    }
                }

                data.type = (byte)IndexedBlocktype.Spawn;
                // Marks the centre of the floor as a spawn block, for example (32, 20, 32) for
                // size 64.
                m_area.AddBlock(size / 2, 20, size / 2, data);
            }
            Game = game;

            InitOtherPlayers(false);

            Init(game, m_area, isLocal, levelBuilder);
        }

        /// <summary>
        /// Latches: once set to true it can never be cleared, and only the first true creates the
        /// final ScoreDisplay; writing false has no effect.
        /// </summary>
        public bool ShowFinalScores
        {
            get { return m_bShowFinalScores; }
            set
            {
                if (m_bShowFinalScores == false)
                {
                    if (value == true)
                    {
                        m_bShowFinalScores = value;
                        m_scoreDisplay = new ScoreDisplay(true, this, false);
                    }
                }
            }
        }

        public Vector3 GetRespawnPoint()
        {
            return m_area.GetRespawnPoint();
        }

        /// <summary>
        /// Returns the local player's gamertag first, then one per remote player in m_PlayerTargets
        /// order, the same order as GetPlayerKills and GetPlayerDeaths; a player with no matching
        /// gamer in AllGamers is skipped, so this list can then be shorter than the other two.
        /// </summary>
        public List<String> GetPlayerNames()
        {
            List<string> names = new List<string>();

            foreach (var item in NetworkHandler.AllGamers)
            {
                if (item.Id == m_player.ID)
                {
                    names.Add(item.Gamertag);
                    break;
                }
            }

            for (int i = 0; i < m_PlayerTargets.Count; i++)
            {
                foreach (var item in NetworkHandler.AllGamers)
                {
                    if (item.Id == m_PlayerTargets[i].ID)
                    {
                        names.Add(item.Gamertag);
                        break;
                    }
                }
            }

            return names;
        }
        public List<int> GetPlayerKills()
        {
            List<int> kills = new List<int>();

            kills.Add(m_player.Kills);

            for (int i = 0; i < m_PlayerTargets.Count; i++)
            {
                kills.Add(m_PlayerTargets[i].Kills);
            }

            return kills;
        }

        public List<int> GetPlayerDeaths()
        {
            List<int> deaths = new List<int>();

            deaths.Add(m_player.Deaths);

            for (int i = 0; i < m_PlayerTargets.Count; i++)
            {
                deaths.Add(m_PlayerTargets[i].Deaths);
            }

            return deaths;
        }

        /// <summary>
        /// Brings m_PlayerTargets in line with the session's remote gamers: adds players for new
        /// ids and removes players whose ids have gone; does nothing when not networked.
        /// </summary>
        public void AddNeededGamers()
        {
            if (NetworkHandler.IsNetworked)
            {
                for (int i = 0; i < NetworkHandler.Session.RemoteGamers.Count; i++)
                {
                    bool isHere = false;
                    for (int j = 0; j < m_PlayerTargets.Count; j++)
                    {
                        if (m_PlayerTargets[j].ID == NetworkHandler.Session.RemoteGamers[i].Id)
                        {
                            isHere = true;
                            break;
                        }
                    }

                    if (!isHere)
                    {
                        NetworkGamer gamer = NetworkHandler.Session.RemoteGamers[i];
                        m_PlayerTargets.Add(new NetworkablePlayer(this, false, gamer.Id, gamer.Gamertag, false));

                        m_PlayerTargets.Last().Position = new Vector3(RandomGen.GetRandInt(10, 100), 10, RandomGen.GetRandInt(10, 100));
                        m_PlayerTargets.Last().DrawSelf = true;

                        // m_stateText is null before Init, so no join message is queued during the
                        // loading phase.
                        if (m_stateText != null)
                        {
                            m_stateText.Add(gamer.Gamertag + " has joined");
                            m_stateTimers.Add(6000);
                        }

                        // Only a host that has finished Init streams the level to the newcomer.
                        if (IsHost && m_levelSenders!=null)
                        {
                            m_levelSenders.Add(new LevelSender(gamer.Id, m_area));
                        }

                    }
                }

                // Walks backwards so RemoveAt does not shift entries that are still to be checked.
                for (int i = m_PlayerTargets.Count - 1; i >= 0; i--)
                {
                    bool isStillHere = false;
                    for (int j = 0; j < NetworkHandler.Session.RemoteGamers.Count; j++)
                    {
                        if (NetworkHandler.Session.RemoteGamers[j].Id == m_PlayerTargets[i].ID)
                        {
                            isStillHere = true;
                            break;
                        }
                    }
                    if (!isStillHere)
                    {
                        if (m_stateText != null)
                        {
                            m_stateText.Add(m_PlayerTargets[i].PlayerName + " has left");
                            m_stateTimers.Add(6000);
                        }

                        m_PlayerTargets.RemoveAt(i);
                    }
                }
            }
        }

        public Camera Camera { get { return m_Cam; } }

        public ChunkedShapeHoldingBigBox Level { get { return m_area; } }

        public List<NetworkablePlayer> Players { get { return m_PlayerTargets; } }

        /// <summary>
        /// Sets the sky colour and the shared lighting values used by GeometricPrimitive; the light
        /// colour is the mean of white and white, so it stays white.
        /// </summary>
        public void LoadDefaultVis()
        {
            SceneRenderer.ClearColor = Color.SkyBlue;

            GeometricPrimitive.AmbientColor = Color.Gray;
            GeometricPrimitive.DiffusePower = 7;
            GeometricPrimitive.SpecularPow = 6;
            GeometricPrimitive.SpecularIntensity = 6;
            GeometricPrimitive.RenderStyle = 9;
            GeometricPrimitive.LightColor = new Color((Color.White.ToVector3() + Color.White.ToVector3()) / 2);

        }







        public override void Draw(TimeTracker gameTime)
        {
            // During the loading phase only the backdrop and a loading message are drawn.
            if (m_levelReceiever != null)
            {
                m_bg.Draw(gameTime);
                SceneRenderer.DrawStringCentered(fonts.Menu, "Loading, Please Wait", new Vector2(), Color.Black, 1000);
            }
            else
            {
                if (m_scoreDisplay != null)
                    m_scoreDisplay.Draw(gameTime);
                if (m_pause != null)
                    m_pause.Draw(gameTime);
                if (m_player.Velocity.LengthSquared() > 1)
                    m_fMoveTimer += gameTime.FractionOfSecond * 7;
                // The camera sits 0.6 units above the player's position.
                m_Cam.Position = m_player.Position + new Vector3(0, .6f, 0);

                m_Cam.SetMatrices();

                camPos = m_Cam.Position;
                lookVec = m_Cam.Forward * 10;
                Vector3 targetPos = camPos + lookVec;

                view = m_Cam.ViewMatrix;
                proj = m_Cam.ProjectionMatrix;
                world = Matrix.Identity;
                for (int i = 0; i < m_PlayerTargets.Count; i++)
                    m_PlayerTargets[i].Draw(gameTime);
                m_spr.Draw(gameTime);

                
                // Resets to opaque blending and default depth testing before the 3D level draw.
                device.BlendState = BlendState.Opaque;
                device.DepthStencilState = DepthStencilState.Default;

                Profilehelper.StartTimer(ProfileTypes.Draw);
                m_area.Draw(gameTime, world, view, proj, camPos);
                Profilehelper.EndTimer(ProfileTypes.Draw);

                GunBulletPool.Draw(gameTime, view, proj, camPos);
                ItemPickupPool.Draw(gameTime, m_Cam);
                CharacterModelsContainer.Draw(view, proj, camPos);
                ParticlePool.Draw(gameTime, m_Cam);
                m_player.Draw(gameTime);

                m_playerTools.Draw(gameTime);

                SceneRenderer.DrawStringCentered(fonts.Menu, m_progressStatus, new Vector2(0, -260), Color.White, new Vector2(1, 1), 1100);

                // Walks backwards so expired messages can be removed from both parallel lists in
                // the same pass.
                for (int i = m_stateText.Count - 1; i >= 0; i--)
                {

                    m_stateTimers[i] -= gameTime.ElapsedMilli;
                    if (m_stateTimers[i] < 0)
                    {

                        m_stateTimers.RemoveAt(i);
                        m_stateText.RemoveAt(i);
                    }
                    else
                    {
                        Color c = Color.Black;

                        // Fades over the last 3000 ms; for example 1500 ms left gives alpha 255 *
                        // 0.5 = 127.
                        if (m_stateTimers[i] < 3000)
                            c.A = (byte)(255 * (m_stateTimers[i] / (float)(3000)));

                        // Messages are shown only online and only while neither the scoreboard nor
                        // the pause menu is open, though their timers still run.
                        if (m_bIsOnline && m_scoreDisplay == null && m_pause==null)
                            SceneRenderer.DrawString(fonts.Font, m_stateText[i], new Vector2(-200, -200 + i * 30), c, 2000);
                    }
                }
            }
        }



        /// <summary>
        /// Input is ignored while loading; otherwise it routes to the scoreboard, the pause menu or
        /// the player tools.
        /// </summary>
        public override void HandleInput(TimeTracker gameTime)
        {
            if (m_levelReceiever != null)
                return;

            // Holding Back in a networked game opens a non-final scoreboard, and releasing Back
            // closes it; a final scoreboard stays open.
            if (m_scoreDisplay != null)
            {
                if (m_scoreDisplay.IsFinal == false)
                {
                    if (!ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.Back))
                        m_scoreDisplay = null;
                }
            }
            else
            {
                if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.Back) && NetworkHandler.IsNetworked)
                {
                    m_scoreDisplay = new ScoreDisplay(false, this, IsLevelBuilder);
                }
            }


            if (m_pause != null)
            {
                // While paused the player keeps receiving camera look input but no movement input.
                m_player.SetLeftStick(new Vector2());
                m_player.SetRightStick(m_Cam.ProcessedRightStick());
                m_pause.HandleInput(gameTime);
                return;
            }
            else
            {
                m_playerTools.HandleInput(gameTime);

                if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.Back))
                {
                    Profilehelper.GenerateOutput();
                }
            }

            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.Start))
            {
                if (m_scoreDisplay == null)
                    m_pause = new PauseMenu(this, false);
            }

        }

        /// <summary>
        /// Leaves this screen for a new StartScreen and drops any network session.
        /// </summary>
        public void Exit()
        {
            ScreenStorage.PopScreen("");
            new StartScreen(SceneRenderer.GetGraphicsDevice(), Game.Camera, Game);
            if (NetworkHandler.IsNetworked)
                NetworkHandler.Disconnect();

        }

        /// <summary>
        /// Hands a level packet to the receiver, which exists only during the loading phase.
        /// </summary>
        public void LoadLevelPacket(PacketReader reader)
        {
            m_levelReceiever.GetPacket(reader);
        }

        /// <summary>
        /// Drains every packet for every local gamer; each packet from a known remote gamer updates
        /// that player, and one from the host also carries a block-edit block.
        /// </summary>
        public void ReceieveData()
        {
            NetworkSession session = NetworkHandler.Session;

            // A missing session is shown as a lost connection instead of reading packets.
            if (session == null)
            {
                new GenericErrScreen(ControlManager.ActiveMenuIndex, "Lost Connection To Server");
                return;
            }

            PacketReader reader = NetworkHandler.Reader;
            NetworkGamer gamer;

            foreach (LocalNetworkGamer localPlayer in session.LocalGamers)
            {
                while (localPlayer.IsDataAvailable)
                {
                    localPlayer.ReceiveData(reader, out gamer);

                    
                    // Packets a local gamer sent itself are skipped.
                    if (gamer != localPlayer)
                    {

                        for (int i = 0; i < m_PlayerTargets.Count; i++)
                        {
                            if (gamer.Id == m_PlayerTargets[i].ID)
                            {
                                m_PlayerTargets[i].ReadData(reader);

                                // The host's packets end with modification data that must be read
                                // even while loading, so the reader stays aligned; the edits stay
                                // queued and are applied on a later host packet once loading is
                                // done.
                                if (gamer.IsHost)
                                {
                                    ReceieveModificationData(reader);
                                    if (m_levelReceiever == null)
                                        ProcessModificationData();
                                }
                            }
                        }
                    }
                }
            }

        }


        /// <summary>
        /// Per-frame simulation and networking, in this order: local movement, sending, pool
        /// updates, receiving, remote movement, match rules, and session state checks.
        /// </summary>
        public override void Update(TimeTracker gameTime)
        {
            // While loading, only session traffic, gamer tracking and the receiver run; on
            // completion, remote players finish their setup and Init runs on the received area.
            if (m_levelReceiever!=null)
            {
                // With the connection lost there is no session; ReceieveData reports it.
                if (NetworkHandler.IsNetworked)
                {
                    NetworkHandler.Session.Update();
                }
                ReceieveData();
                AddNeededGamers();
                m_levelReceiever.Update();
                if (m_levelReceiever.IsCompleted)
                {
                    for (int i = 0; i < m_PlayerTargets.Count; i++)
                        m_PlayerTargets[i].FinishLoadInit();
                    Init(Game, m_levelReceiever.Area, false, IsLevelBuilder);
                    m_levelReceiever = null;
                }


                return;
            }

            if (m_scoreDisplay != null)
                m_scoreDisplay.Update(gameTime);
            if (m_pause != null)
                m_pause.Update(gameTime);
            m_area.Update(gameTime, device);

            m_player.ProcessCommands(gameTime);


            // Position before this frame's movement, passed to UpdateChangedPos after collision.
            Vector3 pos = m_player.Position;

            m_player.Update(gameTime);
            ResolvePlayerLocation(m_player);

            m_playerTools.Update(gameTime);

            m_player.UpdateChangedPos(pos);
            m_player.SetLocalCommands();


            //track how long it's been played
            m_iTimePlayed += gameTime.ElapsedMilli;

            // An online game whose network has dropped shows an error screen and stops the frame.
            if (m_bIsOnline && NetworkHandler.IsNetworked == false)
            {
                new GenericErrScreen(ControlManager.ActiveMenuIndex, "Lost Connection To Server");
                return;
            }


            if (NetworkHandler.IsNetworked)
            {
                NetworkSession session = NetworkHandler.Session;

                PacketWriter writer = NetworkHandler.Writer;

                foreach (LocalNetworkGamer localPlayer in session.LocalGamers)
                {
                    // WriteData reports whether this frame's player state may go unreliable.
                    bool isUnreliable = m_player.WriteData(writer);

                    if (IsHost)
                    {
                        // Pending block edits force reliable in-order delivery, since the queue is
                        // cleared once written.
                        if (m_createData.Count > 0)
                            isUnreliable = false;

                        SendModificationData(writer);
                    }

                    if (isUnreliable)
                        localPlayer.SendData(writer, SendDataOptions.None);
                    else
                        localPlayer.SendData(writer, SendDataOptions.ReliableInOrder);

                    if (IsHost)
                    {

                        // Walks backwards so a finished sender can be removed; the break stops the
                        // inner loop because index i no longer refers to that sender.
                        for (int i = m_levelSenders.Count - 1; i >= 0; i--)
                        {
                            for (int j = 0; j < session.AllGamers.Count; j++)
                            {
                                if (session.AllGamers[j].Id == m_levelSenders[i].Id)
                                {
                                    m_levelSenders[i].SendPacket(localPlayer, session.AllGamers[j]);
                                    if (m_levelSenders[i].DoneSending)
                                    {
                                        m_levelSenders.RemoveAt(i);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                }

                // Session.Update can drop the connection, so the lost-connection check is repeated
                // below.
                session.Update();
            }

            if (m_bIsOnline && NetworkHandler.IsNetworked == false)
            {
                new GenericErrScreen(ControlManager.ActiveMenuIndex, "Lost Connection To Server");
                return;
            }


            m_player.ClearLocalCommands();



            GunBulletPool.Update(gameTime, m_levelManager.ChunkedLevel, m_PlayerTargets);
            ItemPickupPool.Update(gameTime, m_player, this);
            MapTools.ParticlePool.Update(gameTime);

            if (NetworkHandler.IsNetworked)
            {
                ReceieveData();
                AddNeededGamers();
            }


            // Each remote player gets the same command, move, collide and changed-position steps
            // as the local player.
            for (int i = 0; i < m_PlayerTargets.Count; i++)
            {
                m_PlayerTargets[i].ProcessCommands(gameTime);
                pos = m_PlayerTargets[i].Position;
                m_PlayerTargets[i].Update(gameTime);
                ResolvePlayerLocation(m_PlayerTargets[i]);
                m_PlayerTargets[i].UpdateChangedPos(pos);

            }

            // Match rules are run only by the host of a networked game that is not in
            // level-builder mode.
            if (NetworkHandler.IsNetworked && IsLevelBuilder == false && IsHost)
            {
                //track how long it's been played
                m_iPlayTimer -= gameTime.ElapsedMilli;

                if (m_iPlayTimer < 0)
                    ShowFinalScores=true;//final scores

                // Reaching the score limit shows final scores and clamps the timer to 0, so the
                // game ends about 10 seconds later, when it passes -10000.
                if (m_player.Kills >= m_iScoreLimit)
                {
                    ShowFinalScores=true;//final scores

                    if (m_iPlayTimer > 0)
                        m_iPlayTimer = 0;
                }


                for (int i = 0; i < m_PlayerTargets.Count; i++)
                {
                    if (m_PlayerTargets[i].Kills >= m_iScoreLimit)
                    {
                        ShowFinalScores = true;
                        if (m_iPlayTimer > 0)
                            m_iPlayTimer = 0;
                    }
                }


                if (m_bDone == false)
                {
                    if (IsHost == true)
                    {
                        // After about 10 seconds of final scores the host ends the game once,
                        // guarded by m_bDone.
                        if (m_iPlayTimer < -10000)
                        {
                            m_bDone = true;
                            NetworkHandler.Session.EndGame();
                            return;
                        }
                    }

                }
            }


            if (NetworkHandler.IsNetworked)
            {
                // The host waits for the session to reach Playing; after that, a session back in
                // Lobby sends every peer to a new LobbyScreen.
                if (m_bWaitingStart)
                {
                    if (NetworkHandler.Session.SessionState == NetworkSessionState.Playing)
                    {
                        m_bWaitingStart = false;
                        return;
                    }
                }
                else
                {
                    if (NetworkHandler.Session.SessionState == NetworkSessionState.Lobby)
                    {
                        ScreenStorage.PopScreen("");
                        new LobbyScreen(Game, 8);
                    }

                }

            }

        }

        /// <summary>
        /// Moves a level object to the spot the level manager finds valid for its box and velocity,
        /// and takes the returned velocity.
        /// </summary>
        public void ResolvePlayerLocation(LevelObject p)
        {
            BoundingBox shape = p.Shape;

            Vector3 vel, adjustPosition;


            m_levelManager.FindValidObjectSpot(shape, p.Velocity, out adjustPosition, out vel, 0);
            // Being pushed upward is taken as landing; OnGround is only ever set to true here.
            if (adjustPosition.Y > p.Position.Y)
            {
                p.OnGround = true;
            }

            p.Position = adjustPosition;
            p.Velocity = vel;
        }

        public void Unpause()
        {
            m_pause = null;
        }

        /// <summary>
        /// An "ErrorOccured" tag on regaining focus leaves the game through Exit.
        /// </summary>
        public override void OnRegainFocus(string applicatorInfo)
        {
            if (applicatorInfo.Equals("ErrorOccured"))
            {
                Exit();
            }
        }

        /// <summary>
        /// Routes a hit by player id: hitting oneself makes the attacker suicide, otherwise the
        /// matching local or remote player is damaged if alive and damageable, and a message is
        /// queued.
        /// </summary>
        public void DamagePlayer(float dmg, byte player, NetworkablePlayer attacker)
        {
            if (player == attacker.ID)
            {
                if(attacker.CanDamage()==true)
                {
                    m_stateText.Add(attacker.PlayerName + " went somewhere bad");
                    m_stateTimers.Add(6000);

                    attacker.SuicideInternal();
                }
            }
            else if (m_player.ID == player)
            {

                if (m_player.Dead == false && m_player.CanDamage() == true)
                {
                    m_player.Damage(dmg, attacker);
                    m_stateText.Add(attacker.PlayerName + " tagged " + m_player.PlayerName);
                    m_stateTimers.Add(6000);
                }
            }
            else
            {
                for (int i = 0; i < m_PlayerTargets.Count; i++)
                {
                    if (m_PlayerTargets[i].ID == player)
                    {
                        if (m_PlayerTargets[i].Dead == false && m_PlayerTargets[i].CanDamage() == true)
                        {
                            m_PlayerTargets[i].Damage(dmg, attacker);
                            m_stateText.Add(attacker.PlayerName + " tagged " + m_PlayerTargets[i].PlayerName);
                            m_stateTimers.Add(6000);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads a count, then per edit a type byte, three Int32 coordinates and an Int16 spawn
        /// index, the exact order SendModificationData writes, and appends them to the queues.
        /// </summary>
        public void ReceieveModificationData(PacketReader reader)
        {
            int numBlocks = reader.ReadInt32();

            for (int i = 0; i < numBlocks; i++)
            {
                byte type = reader.ReadByte();
                m_createData.Add(new blockdata(type));
                m_createXPos.Add(reader.ReadInt32());
                m_createYPos.Add(reader.ReadInt32());
                m_createZPos.Add(reader.ReadInt32());
                m_spawnIndex.Add(reader.ReadInt16());
            }
        }
        /// <summary>
        /// Applies every queued edit in order, with type 0 as a removal using its spawn index, then
        /// empties all five queues.
        /// </summary>
        public void ProcessModificationData()
        {
            // Runs on clients, where IsHost is false, so AddBlock and ClearBlock do not queue the
            // edits again during this loop.
            for (int i = 0; i < m_createData.Count; i++)
            {
                byte type = m_createData[i].type;
                if (type == 0)
                    ClearBlock(m_createXPos[i], m_createYPos[i], m_createZPos[i], m_spawnIndex[i]);
                else
                    AddBlock(m_createXPos[i], m_createYPos[i], m_createZPos[i], m_createData[i]);
            }
            m_createData.Clear();
            m_createXPos.Clear();
            m_createYPos.Clear();
            m_createZPos.Clear();
            m_spawnIndex.Clear();
        }
        /// <summary>
        /// Writes the edit count and each queued edit, then empties the queues; a count of 0 is
        /// written when nothing is pending, so the receiver always finds the count.
        /// </summary>
        public void SendModificationData(PacketWriter writer)
        {
            writer.Write(m_createData.Count);
            for (int i = 0; i < m_createData.Count; i++)
            {
                writer.Write(m_createData[i].type);
                writer.Write(m_createXPos[i]);
                writer.Write(m_createYPos[i]);
                writer.Write(m_createZPos[i]);
                writer.Write(m_spawnIndex[i]);

            }
            m_createData.Clear();
            m_createXPos.Clear();
            m_createYPos.Clear();
            m_createZPos.Clear();
            m_spawnIndex.Clear();
        }
        /// <summary>
        /// Attempts to add a block
        /// </summary>
        /// <param name="x">The x coord</param>
        /// <param name="y">The y coord</param>
        /// <param name="z">The z coord</param>
        public void AddBlock(int x, int y, int z, blockdata data)
        {
            if (Level.IsBlock(x, y, z) == false)
            {
                if (IsHost)
                {
                    m_createData.Add(data);
                    m_createXPos.Add(x);
                    m_createYPos.Add(y);
                    m_createZPos.Add(z);
                    m_spawnIndex.Add(0);
                }
                Level.AddBlock(x, y, z, data);

                float dist = (new Vector3(x, y, z) - Camera.Position).Length();
                if (dist < 100)
                {
                    // Volume falls with the square of distance, for example 50 units gives (1 -
                    // 0.5)^2 = 0.25; at 100 units or more no sound plays.
                    SoundManager.AddSoundToPlay(m_blockPlaceSound, (1 - dist / 100) * (1 - dist / 100), 0, 0);
                }
            }
        }


        /// <summary>
        /// Removes an existing block; the host queues a type-0 edit with the pickup spawn index for
        /// clients.
        /// </summary>
        public void ClearBlock(int x, int y, int z, short pickupSpawn)
        {
            if (Level.IsBlock(x, y, z) == true)
            {
                // The type is read before clearing, since the pickup spawned below depends on it.
                byte type = Level.BlockType(x, y, z);

                if (IsHost)
                {
                    blockdata data = new blockdata();
                    data.type = 0;
                    m_createData.Add(data);
                    m_createXPos.Add(x);
                    m_createYPos.Add(y);
                    m_createZPos.Add(z);
                    m_spawnIndex.Add(pickupSpawn);
                }

                // In target practice only target blocks are removed; each one lowers NumTargets,
                // and reaching 0 opens the PauseMenu with true.
                if (IsTargetPractice && Level.BlockType(x, y, z) == (int)IndexedBlocktype.Target)
                {
                    SoundManager.AddSoundToPlay(m_destroyBlock, 1, RandomGen.GetRand(0, .3f), 100);

                    Level.ClearBlock(x, y, z, IsLevelBuilder);
                    Level.NumTargets--;
                    if (Level.NumTargets == 0)
                    {
                        m_pause = new PauseMenu(this, true);
                    }
                    UpdateStatus();
                }
                else if (!IsTargetPractice && !IsObstacleCourse)
                {
                    // In normal play the level reports whether the removal yields a pickup, which
                    // is spawned only outside level-builder mode; in obstacle courses neither
                    // branch runs, so nothing is removed.
                    bool spawnItem = Level.ClearBlock(x, y, z, IsLevelBuilder);

                    if (!IsLevelBuilder)
                        if (spawnItem)
                            ItemPickupPool.Spawn(new Vector3(x, y, z), type, pickupSpawn);
                }
            }
        }

        public void UpdateStatus()
        {
            if (Level.NumTargets > 0)
            {
                m_progressStatus = Level.NumTargets + " Targets Left";
            }
            else
            {
                // Whole seconds by integer division, for example 45300 ms gives 45.
                m_progressStatus = "You got all the targets in " + m_iTimePlayed / 1000 + " seconds";
            }
        }

        public GraphicsDevice GraphicsDevice { get { return device; } }




        /// <summary>
        /// Writes the level through SaveManager, closes the writer, then calls IterateScenes.
        /// </summary>
        public void SaveLevel(string fileName)
        {
            BinaryWriter writer = SaveManager.GetBinaryWriter(fileName);

            m_levelManager.ChunkedLevel.Save(writer);

            writer.Close();
            SaveManager.IterateScenes();

        }
        /// <summary>
        /// Forwards a pickup index removal to the shared ItemPickupPool.
        /// </summary>
        public void RemoveBlockIndex(short i)
        {
            ItemPickupPool.RemoveIndex(i);
        }
    }
}
