/*
 * Holds the game's single XNA network session and the player slots that mirror its gamers. Callers
 * search with PollAvailableSessions, read the cached results by index, and then either join one or
 * create a public or private session. Join and create both hook the session events and fill the
 * eight PlayerGameData slots; joining an invite hooks the events and then switches screens. After
 * that, the gamer-joined and gamer-left events keep the slots in step. Disconnect disposes the
 * session and resets every slot. Session property 0 is 0 for edit mode and 1 otherwise.
 */
using System;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Linq;
using Screens;
using Renderer;
using Avatar;

namespace Networking
{
    /// <summary>
    /// Static wrapper around one XNA NetworkSession; Init must run once before use because it
    /// creates the player slots and subscribes to invites.
    /// </summary>
    public static class NetworkHandler
    {
        /// <summary>
        /// Session type used for every search and every creation; CanPlayOnline skips the Live
        /// checks when it is SystemLink.
        /// </summary>
        public static NetworkSessionType AVAILTYPE = NetworkSessionType.PlayerMatch;
        static NetworkSession m_networkSession;
        static PacketReader m_packetReader;
        static PacketWriter m_packetWriter;
        static List<PlayerGameData> m_playerData;
        static AvailableNetworkSessionCollection m_availableSessions;

        public static void Init()
        {
            // Removing the handler before adding it stops a repeated Init from subscribing it
            // twice.
            NetworkSession.InviteAccepted -= InviteAcceptedEventHandler;
            NetworkSession.InviteAccepted += InviteAcceptedEventHandler;
            
            // Init replaces the slot list, so anything the old slots held is dropped.
            m_playerData = new List<PlayerGameData>();
            // One slot for each of the 8 player slots sessions are created with.
            for (int i = 0; i < 8; i++)
                m_playerData.Add(new PlayerGameData());

            m_packetReader = new PacketReader();
            m_packetWriter = new PacketWriter();
        }

        public static bool IsInvited { get; set; }

        /// <summary>
        /// PlayerCount and AllGamers use the session without a null check, so callers need
        /// IsNetworked to be true first.
        /// </summary>
        public static bool IsNetworked
        {
            get { return m_networkSession != null; }
        }

        public static int PlayerCount
        {
            get { return m_networkSession.AllGamers.Count; }
        }

        public static GamerCollection<NetworkGamer> AllGamers
        {
            get { return m_networkSession.AllGamers; }
        }

        public static PacketWriter Writer
        {
            get { return m_packetWriter; }
        }

        public static PacketReader Reader
        {
            get { return m_packetReader; }
        }

        public static NetworkSession Session
        {
            get { return m_networkSession; }
        }

        /// <summary>
        /// Finds the signed-in gamer on the controller that drives the menu and wraps it in a
        /// one-item list, the form that Find, Create and JoinInvited take. If no gamer matches that
        /// controller, the single entry is null.
        /// </summary>
        static List<SignedInGamer> GetGamers()
        {
            PlayerIndex index = ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex);

            SignedInGamer foundGamer = null;
            foreach (SignedInGamer g in Gamer.SignedInGamers)
            {
                if (g.PlayerIndex == index)
                    foundGamer = g;
            }
            
            List<SignedInGamer> ret = new List<SignedInGamer>();
            ret.Add(foundGamer);
            return ret;
        }



        public static void PollAvailableSessions(bool isEditMode)
        {
            try
            {
                // Make a query against the network session type...
                NetworkSessionProperties properties = new NetworkSessionProperties();
                // Searches filter on property 0, matching the value that CreateSession and
                // CreatePrivateSession write, so edit-mode sessions and play sessions are found
                // separately.
                properties[0] = isEditMode ? 0 : 1; 
                m_availableSessions = NetworkSession.Find(NetworkHandler.AVAILTYPE, GetGamers(), properties);
            }
            catch (Exception e)
            {
                // No list rather than the last search's.
                m_availableSessions = null;
            }
        }

        public static bool JoinSession(int index)
        {
            try
            {
                // With no cached search, or an index past its end, this returns false without any
                // network call.
                if (m_availableSessions == null || m_availableSessions.Count <= index)
                    return false;

                m_networkSession = NetworkSession.Join(m_availableSessions[index]);

                // The events are hooked only after m_networkSession is assigned, because
                // HookSessionEvents subscribes on that field.
                HookSessionEvents();

                FillPlayerList();


                return true;
            }
            catch (Exception e)
            {
                string mesg = e.Message ?? "";
                // A session joined before the failure is left, so none is held.
                if (m_networkSession != null)
                {
                    Disconnect();
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the round trip in milliseconds, built from the seconds and milliseconds parts: 1
        /// s 250 ms gives 1250. It returns -1 for a bad index, an unavailable quality measurement,
        /// or any exception.
        /// </summary>
        public static int SessionSpeed(int index)
        {
            try
            {
            if (m_availableSessions == null || m_availableSessions.Count <= index)
                    return -1;
            
            if( m_availableSessions[index].QualityOfService.IsAvailable)
                return 1000 * m_availableSessions[index].QualityOfService.AverageRoundtripTime.Seconds +
                        m_availableSessions[index].QualityOfService.AverageRoundtripTime.Milliseconds;
            else
                return -1;
            }
            catch (Exception e)
            {

            }
            return -1;

        }

        public static bool JoinInvitedSession()
        {
            // The flag is cleared first, so the invite counts as handled even when the join fails.
            IsInvited = false;
            if (m_networkSession != null)
            {
                // leave all networking sessions
                Disconnect();
            }

            
            try
            {
                m_networkSession = NetworkSession.JoinInvited(GetGamers());
                int? mode = m_networkSession.SessionProperties[0];
                // Edit mode is chosen only when property 0 is set and equals 0.
                bool isEditmode = mode == 0 && mode != null;

                HookSessionEvents();

                ScreenStorage.ClearScreens();
                

                // In the lobby the player goes to an eight-slot LobbyScreen. If the game is
                // already running, they go straight into the editor in the mode read from the
                // session.
                if (Session.SessionState == NetworkSessionState.Lobby)
                {
                    new LobbyScreen(Game1.game, 8);
                }
                else
                {
                    new QuickEditor(Game1.game, isEditmode, true);
                }
                return true;
                
                
            }
            catch (Exception e)
            {
                if (m_networkSession != null)
                {
                    Disconnect();
                }
            }

            return false;
        }

        /// <summary>
        /// Raised when the player accepts an invite. Menu control switches to the accepting gamer's
        /// controller before the join, so GetGamers picks that gamer.
        /// </summary>
        public static void InviteAcceptedEventHandler(object sender,
                                  InviteAcceptedEventArgs e)
        {
            IsInvited = true;
            // Get the index of the controller that accepted the invitation.
            // You may want to get input from this controller from now on.
            
            ControlManager.ActiveMenuIndex = ControlManager.GetControllerIndex( e.Gamer.PlayerIndex);
            ScreenStorage.ClearScreens();

            // A join that fails leaves the title screen in place of the screens cleared.
            if (!JoinInvitedSession())
            {
                new StartScreen(SceneRenderer.GetGraphicsDevice(), Game1.game.Camera, Game1.game);
            }
        }

        /// <summary>
        /// Creates a session with all 8 slots public, hooks its events and fills the slots. On
        /// failure it drops any session it made and returns false.
        /// </summary>
        public static bool CreateSession(bool isEditMode)
        {
            try
            {
                NetworkSessionProperties properties = new NetworkSessionProperties();
                properties[0] = isEditMode ? 0 : 1; 


                m_networkSession = NetworkSession.Create(NetworkHandler.AVAILTYPE,
                    // get the signed in gamer for the player that will be co-ordinating all UI
                    GetGamers(),
                    // 8 player slots
                    8,
                    // no private slots
                    0, properties);

                HookSessionEvents();

                FillPlayerList();

                return true;
            }
            catch (Exception e)
            {
                string mesg = e.Message;
                mesg += " ";
                if (m_networkSession != null)
                {
                    Disconnect();
                }
            }
            return false;
        }

        /// <summary>
        /// Same as CreateSession except that 7 of the 8 slots are private, so they are open only to
        /// invited gamers.
        /// </summary>
        public static bool CreatePrivateSession(bool isEditMode)
        {
            try
            {
                NetworkSessionProperties properties = new NetworkSessionProperties();
                properties[0] = isEditMode ? 0 : 1; 


                m_networkSession = NetworkSession.Create(NetworkHandler.AVAILTYPE,
                    // get the signed in gamer for the player that will be co-ordinating all UI
                    GetGamers(),
                    // 8 player slots
                    8,
                    // 7 private slots
                    7, properties);

                HookSessionEvents();

                FillPlayerList();

                return true;
            }
            catch (Exception e)
            {
                if (m_networkSession != null)
                {
                    Disconnect();
                }
            }
            return false;
        }

        static public void FillPlayerList()
        {
            int i = 0;
            // Indexes m_playerData by gamer count; there is a slot for each of a session's gamers.
            foreach (NetworkGamer g in AllGamers)
            {
                m_playerData[i].Init();
                m_playerData[i].playerID = g;
                m_playerData[i].avatarHandler = new Avatar.AvatarHandler(g);
                i++;
            }

            // Slots past the last gamer are reset so entries from an earlier session do not
            // linger.
            for (int j = i; j < m_playerData.Count; j++)
            {
                m_playerData[j].Init();
            }
        }

        public static int NumAvailableSessions()
        {
            if (m_availableSessions == null)
                return 0;

            return m_availableSessions.Count;
        }

        /// <summary>
        /// The index must be below NumAvailableSessions; there is no range check here.
        /// </summary>
        public static string GetServerHostName(int i)
        {
            return m_availableSessions[i].HostGamertag;
        }

        public static string OpenCounts(int i)
        {
            // Builds "current/total", where the total counts current gamers plus open public
            // slots: 3 gamers and 5 open slots give "3/8".
            int open = m_availableSessions[i].CurrentGamerCount + m_availableSessions[i].OpenPublicGamerSlots;
            return m_availableSessions[i].CurrentGamerCount + "/" + open;
        }

        public static void HookSessionEvents()
        {
            //Write your event hook ups
            m_networkSession.GamerJoined += GamerJoinedEventHandler;
            m_networkSession.SessionEnded += SessionEndedEventHandler;
            m_networkSession.GamerLeft += GamerLeftEventHandler;
            m_networkSession.GameStarted += GameStartedEventHandler;
            m_networkSession.GameEnded += GameEndedEventHandler;
            
            // Host-only settings: the session ends with the host instead of migrating, and gamers
            // may join after the game starts.
            if (IsHost)
            {
                m_networkSession.AllowHostMigration = false;
                m_networkSession.AllowJoinInProgress = true;
            }
        }

        public static void GamerJoinedEventHandler(object sender, GamerJoinedEventArgs e)
        {
            // early exit if we already have this gamer
            for (int i = 0; i < m_playerData.Count; i++)
            {
                if (m_playerData[i].playerID == e.Gamer)
                {
                    return;
                }
            }

            // The gamer takes the first free slot. If all eight are taken, the gamer is not
            // tracked.
            for (int i = 0; i < m_playerData.Count; i++)
            {
                if (m_playerData[i].playerID == null)
                {
                    m_playerData[i].Init();
                    m_playerData[i].playerID = e.Gamer;
                    m_playerData[i].avatarHandler = new Avatar.AvatarHandler(e.Gamer);

                    return;
                }
            }
        }

        public static void GamerLeftEventHandler(object sender, GamerLeftEventArgs e)
        {
            // Every slot holding the leaving gamer is freed. Init already nulls both fields, so
            // the two assignments after it repeat that.
            for (int i = 0; i < m_playerData.Count; i++)
            {
                if (m_playerData[i].playerID == e.Gamer)
                {
                    m_playerData[i].Init();
                    m_playerData[i].playerID = null;
                    m_playerData[i].avatarHandler = null;
                }
            }
        }

        public static void SessionEndedEventHandler(object sender, NetworkSessionEndedEventArgs e)
        {
            Disconnect();

        }

        public static void Disconnect()
        {
            // The field is set to null after Dispose so IsNetworked and IsHost report false.
            m_networkSession.Dispose();
            m_networkSession = null;
            for (int i = 0; i < m_playerData.Count; i++)
            {
                m_playerData[i].Init();
            }

        }

        public static void GameStartedEventHandler(object sender, GameStartedEventArgs e)
        {
           
        }

        public static void GameEndedEventHandler(object sender, GameEndedEventArgs e)
        {
            
        }

        public static bool IsHost
        {
            get { return m_networkSession != null && m_networkSession.IsHost; }
        }
        /// <summary>
        /// Returns the live list itself, so callers see slot changes as they happen.
        /// </summary>
        public static List<PlayerGameData> PlayerData
        {
            get { return m_playerData; }
        }


        /// <summary>
        /// System link needs no Live account. Any other session type needs a gamer on the active
        /// controller who is signed in to Live and allowed online sessions.
        /// </summary>
        public static bool CanPlayOnline()
        {
            if (Networking.NetworkHandler.AVAILTYPE == NetworkSessionType.SystemLink)
                return true;

            PlayerIndex index = ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex);

            SignedInGamer foundGamer = null;
            foreach (SignedInGamer g in Gamer.SignedInGamers)
            {
                if (g.PlayerIndex == index)
                    foundGamer = g;
            }

            if (foundGamer == null || foundGamer.IsSignedInToLive == false ||
                foundGamer.Privileges.AllowOnlineSessions == false)
            {
                return false;
            }
            return true;
        }
    }
}
