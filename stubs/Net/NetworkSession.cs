// Stands in for XNA's networking (Microsoft.Xna.Framework.Net: Xbox LIVE / System Link) over
// loopback sockets. A host listens on an ephemeral TCP port of MINENSHOOT_NET_ADDRESS
// (127.0.0.1 by default) and registers it as an empty file <pid>-<port>.session in
// MINENSHOOT_NET_DIR (default <temp>/MineNShootSessions); Find asks each registered host for
// its details and times the answer. Gamers form a star: clients talk only to the host, which
// gives out the ids (its own is 0) and relays packets. Frames are length-prefixed with a
// kind, sender id and recipient id. Socket threads only queue what arrives; packets are
// delivered and events raised on the game thread, in Update.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Host and client sides share one class: the host keeps its listener, one serving thread per
    /// client and its slot counts under m_lock, and a client keeps a single link that one thread
    /// reads. Each side turns what it learns into messages on m_incoming, which only Update drains
    /// on the game thread. A session comes from Create, Join or JoinInvited, should have Update
    /// called every frame, and ends with Dispose.
    /// </summary>
    public sealed class NetworkSession : IDisposable
    {
        const byte HostId = 0;
        const byte Everyone = 255;

        enum Kind : byte
        {
            Ping, Info, Hello, Welcome, Joined, Left, Data, Started, Ended, Closed
        }

        class Message
        {
            public Kind Kind;
            public byte Sender;
            public byte[] Data;

            public Message(Kind kind, byte sender, byte[] data)
            {
                Kind = kind;
                Sender = sender;
                Data = data;
            }
        }

        /// <summary>
        /// One TCP link; on the host also the gamer at its other end.
        /// </summary>
        class Connection
        {
            TcpClient m_client;
            NetworkStream m_stream;
            object m_writeLock = new object();

            public byte Id;
            public string Gamertag;
            public bool Private;

            public Connection(TcpClient client)
            {
                m_client = client;
                m_client.NoDelay = true;
                m_stream = client.GetStream();
            }

            public int ReceiveTimeout
            {
                set { m_client.ReceiveTimeout = value; }
            }

            public void Send(Kind kind, byte sender, byte recipient, byte[] payload)
            {
                byte[] frame = new byte[7 + payload.Length];
                BitConverter.GetBytes(3 + payload.Length).CopyTo(frame, 0);
                frame[4] = (byte)kind;
                frame[5] = sender;
                frame[6] = recipient;
                payload.CopyTo(frame, 7);
                lock (m_writeLock)
                {
                    try
                    {
                        m_stream.Write(frame, 0, frame.Length);
                    }
                    catch (Exception)
                    {
                        // A broken link is noticed by its reading thread.
                    }
                }
            }

            /// <summary>
            /// The next frame's payload, or null once the link is closed or broken.
            /// </summary>
            public byte[] Read(out Kind kind, out byte sender, out byte recipient)
            {
                kind = Kind.Closed;
                sender = 0;
                recipient = 0;
                try
                {
                    byte[] length = new byte[4];
                    m_stream.ReadExactly(length, 0, 4);
                    byte[] frame = new byte[BitConverter.ToInt32(length, 0)];
                    m_stream.ReadExactly(frame, 0, frame.Length);
                    kind = (Kind)frame[0];
                    sender = frame[1];
                    recipient = frame[2];
                    byte[] payload = new byte[frame.Length - 3];
                    Array.Copy(frame, 3, payload, 0, payload.Length);
                    return payload;
                }
                catch (Exception)
                {
                    return null;
                }
            }

            public void Close()
            {
                m_client.Close();
            }
        }

        static readonly IPAddress Address = IPAddress.Parse(
            Environment.GetEnvironmentVariable("MINENSHOOT_NET_ADDRESS") ?? "127.0.0.1");
        static readonly string RegistrationFolder =
            Environment.GetEnvironmentVariable("MINENSHOOT_NET_DIR") ??
            Path.Combine(Path.GetTempPath(), "MineNShootSessions");

        static AvailableNetworkSession m_invite;

        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<GameStartedEventArgs> GameStarted;
        public event EventHandler<GameEndedEventArgs> GameEnded;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        NetworkSessionType m_type;
        int m_maxGamers;
        int m_privateSlots;
        NetworkSessionState m_state;
        bool m_allowJoinInProgress;
        volatile bool m_disposed;

        List<NetworkGamer> m_allGamers = new List<NetworkGamer>();
        List<NetworkGamer> m_remoteGamers = new List<NetworkGamer>();
        List<LocalNetworkGamer> m_localGamers = new List<LocalNetworkGamer>();
        ConcurrentQueue<Message> m_incoming = new ConcurrentQueue<Message>();

        // Host only, guarded by m_lock: the listener, its registration and the joined clients.
        object m_lock = new object();
        TcpListener m_listener;
        string m_registration;
        List<Connection> m_peers = new List<Connection>();
        byte m_nextId = 1;
        int m_publicUsed = 1;
        int m_privateUsed;

        // Client only: the link to the host.
        Connection m_host;

        NetworkSession()
        {
            AllGamers = new GamerCollection<NetworkGamer>(m_allGamers);
            RemoteGamers = new GamerCollection<NetworkGamer>(m_remoteGamers);
            LocalGamers = new GamerCollection<LocalNetworkGamer>(m_localGamers);
        }

        public GamerCollection<NetworkGamer> AllGamers { get; private set; }
        public GamerCollection<NetworkGamer> RemoteGamers { get; private set; }
        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }
        public NetworkSessionProperties SessionProperties { get; private set; }
        /// <summary>
        /// This stub stores the flag but never reads it, so when the host leaves, the session
        /// always ends for everyone; XNA uses this flag to hand hosting to another gamer.
        /// </summary>
        public bool AllowHostMigration { get; set; }

        public bool IsHost
        {
            get { return m_listener != null; }
        }

        public NetworkSessionState SessionState
        {
            get { return m_state; }
        }

        /// <summary>
        /// While false a game in play is hidden from Find and refuses joins.
        /// </summary>
        public bool AllowJoinInProgress
        {
            get { return m_allowJoinInProgress; }
            set
            {
                lock (m_lock)
                {
                    m_allowJoinInProgress = value;
                }
            }
        }

        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            NetworkSession session = new NetworkSession();
            session.m_type = sessionType;
            session.m_maxGamers = maxGamers;
            session.m_privateSlots = privateGamerSlots;
            session.SessionProperties = new NetworkSessionProperties();
            for (int i = 0; i < session.SessionProperties.Count; i++)
            {
                session.SessionProperties[i] = sessionProperties[i];
            }
            // Only the first non-null signed-in gamer joins, so a session here has one local
            // gamer; XNA adds every signed-in gamer passed in. Update relies on this when it hands
            // all data to m_localGamers[0].
            session.AddGamer(HostId, LocalGamertag(localGamers), true);
            session.AnnounceAll();

            session.m_listener = new TcpListener(Address, 0);
            session.m_listener.Start();
            int port = ((IPEndPoint)session.m_listener.LocalEndpoint).Port;
            Directory.CreateDirectory(RegistrationFolder);
            session.m_registration = Path.Combine(RegistrationFolder, Environment.ProcessId + "-" + port + ".session");
            File.WriteAllBytes(session.m_registration, new byte[0]);

            Thread accept = new Thread(session.AcceptLoop);
            accept.IsBackground = true;
            accept.Start();
            return session;
        }

        /// <summary>
        /// The open sessions on this machine of this type whose properties match every property
        /// set in searchProperties.
        /// </summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType,
            IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties)
        {
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            foreach (AvailableNetworkSession session in QueryAll())
            {
                bool matches = session.SessionType == sessionType && session.OpenPublicGamerSlots > 0 &&
                    (session.SessionState == NetworkSessionState.Lobby || session.AllowJoinInProgress);
                for (int i = 0; i < searchProperties.Count; i++)
                {
                    if (searchProperties[i] != null && searchProperties[i] != session.SessionProperties[i])
                    {
                        matches = false;
                    }
                }
                session.LocalGamers = localGamers;
                if (matches)
                {
                    found.Add(session);
                }
            }
            return new AvailableNetworkSessionCollection(found);
        }

        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            return Connect(availableSession.Port, false, LocalGamertag(availableSession.LocalGamers));
        }

        /// <summary>
        /// Joins the session of the last accepted invite, into a private slot when one is free.
        /// </summary>
        public static NetworkSession JoinInvited(IEnumerable<SignedInGamer> localGamers)
        {
            if (m_invite == null)
            {
                throw new InvalidOperationException("No invite has been accepted.");
            }
            return Connect(m_invite.Port, true, LocalGamertag(localGamers));
        }

        /// <summary>
        /// Test hook standing in for the Guide: accepts an invite to the session on this machine
        /// hosted by hostGamertag (any session when null), then raises InviteAccepted for the
        /// first signed-in gamer. Call it from the game thread. False when no such session.
        /// </summary>
        public static bool AcceptInvite(string hostGamertag)
        {
            foreach (AvailableNetworkSession session in QueryAll())
            {
                if (hostGamertag == null || session.HostGamertag == hostGamertag)
                {
                    m_invite = session;
                    if (InviteAccepted != null)
                    {
                        InviteAccepted(null, new InviteAcceptedEventArgs(Gamer.SignedInGamers[0]));
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike XNA, which throws InvalidOperationException when a non-host calls this or the
        /// session is not in the lobby, this stub checks neither and broadcasts Started anyway.
        /// </summary>
        public void StartGame()
        {
            SetHostState(NetworkSessionState.Playing, Kind.Started);
        }

        /// <summary>
        /// Unlike XNA, which throws InvalidOperationException when a non-host calls this or no game
        /// is in play, this stub checks neither and broadcasts Ended anyway.
        /// </summary>
        public void EndGame()
        {
            SetHostState(NetworkSessionState.Lobby, Kind.Ended);
        }

        /// <summary>
        /// Delivers what has arrived to the local gamers and raises the session's events.
        /// </summary>
        public void Update()
        {
            Message message;
            while (!m_disposed && m_incoming.TryDequeue(out message))
            {
                NetworkGamer gamer = FindGamer(message.Sender);
                switch (message.Kind)
                {
                    case Kind.Joined:
                        if (gamer == null)
                        {
                            gamer = AddGamer(message.Sender, Encoding.UTF8.GetString(message.Data), false);
                        }
                        if (GamerJoined != null)
                        {
                            GamerJoined(this, new GamerJoinedEventArgs(gamer));
                        }
                        break;
                    case Kind.Left:
                        if (gamer != null)
                        {
                            m_allGamers.Remove(gamer);
                            m_remoteGamers.Remove(gamer);
                            if (GamerLeft != null)
                            {
                                GamerLeft(this, new GamerLeftEventArgs(gamer));
                            }
                        }
                        break;
                    case Kind.Data:
                        if (gamer != null)
                        {
                            m_localGamers[0].Deliver(message.Data, gamer);
                        }
                        break;
                    case Kind.Started:
                        if (!IsHost)
                        {
                            m_state = NetworkSessionState.Playing;
                        }
                        if (GameStarted != null)
                        {
                            GameStarted(this, new GameStartedEventArgs());
                        }
                        break;
                    case Kind.Ended:
                        if (!IsHost)
                        {
                            m_state = NetworkSessionState.Lobby;
                        }
                        if (GameEnded != null)
                        {
                            GameEnded(this, new GameEndedEventArgs());
                        }
                        break;
                    case Kind.Closed:
                        m_state = NetworkSessionState.Ended;
                        if (SessionEnded != null)
                        {
                            SessionEnded(this, new NetworkSessionEndedEventArgs());
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Leaves the session; a host leaving ends it for everyone.
        /// </summary>
        public void Dispose()
        {
            if (m_disposed)
            {
                return;
            }
            m_disposed = true;
            m_state = NetworkSessionState.Ended;
            if (IsHost)
            {
                lock (m_lock)
                {
                    m_listener.Stop();
                    File.Delete(m_registration);
                    foreach (Connection peer in m_peers)
                    {
                        peer.Close();
                    }
                    m_peers.Clear();
                }
            }
            else
            {
                m_host.Close();
            }
        }

        internal void Send(LocalNetworkGamer sender, byte[] data, NetworkGamer recipient)
        {
            if (recipient == null || recipient == sender)
            {
                m_incoming.Enqueue(new Message(Kind.Data, sender.Id, data));
            }
            if (recipient == sender)
            {
                return;
            }
            byte to = recipient == null ? Everyone : recipient.Id;
            if (IsHost)
            {
                Relay(sender.Id, to, data, null);
            }
            else
            {
                m_host.Send(Kind.Data, sender.Id, to, data);
            }
        }

        NetworkGamer FindGamer(byte id)
        {
            foreach (NetworkGamer gamer in m_allGamers)
            {
                if (gamer.Id == id)
                {
                    return gamer;
                }
            }
            return null;
        }

        NetworkGamer AddGamer(byte id, string gamertag, bool isLocal)
        {
            NetworkGamer gamer;
            if (isLocal)
            {
                LocalNetworkGamer local = new LocalNetworkGamer(this, id, gamertag, id == HostId);
                m_localGamers.Add(local);
                gamer = local;
            }
            else
            {
                gamer = new NetworkGamer(this, id, gamertag, id == HostId);
                m_remoteGamers.Add(gamer);
            }
            m_allGamers.Add(gamer);
            return gamer;
        }

        /// <summary>
        /// XNA announces every gamer, the local ones and those already there, on the first Update.
        /// </summary>
        void AnnounceAll()
        {
            foreach (NetworkGamer gamer in m_allGamers)
            {
                m_incoming.Enqueue(new Message(Kind.Joined, gamer.Id, null));
            }
        }

        static string LocalGamertag(IEnumerable<SignedInGamer> localGamers)
        {
            foreach (SignedInGamer gamer in localGamers)
            {
                if (gamer != null)
                {
                    return gamer.Gamertag;
                }
            }
            throw new ArgumentException("A session needs a signed-in gamer.");
        }

        static byte[] Build(Action<BinaryWriter> write)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            write(writer);
            writer.Flush();
            return stream.ToArray();
        }

        void SetHostState(NetworkSessionState state, Kind kind)
        {
            lock (m_lock)
            {
                m_state = state;
                foreach (Connection peer in m_peers)
                {
                    peer.Send(kind, HostId, Everyone, new byte[0]);
                }
            }
            m_incoming.Enqueue(new Message(kind, HostId, null));
        }

        // ---- Host side ----

        void Describe(BinaryWriter writer)
        {
            writer.Write((int)m_type);
            writer.Write((int)m_state);
            writer.Write(m_allowJoinInProgress);
            writer.Write(1 + m_peers.Count);
            writer.Write(m_maxGamers - m_privateSlots - m_publicUsed);
            writer.Write(m_localGamers[0].Gamertag);
            for (int i = 0; i < SessionProperties.Count; i++)
            {
                writer.Write(SessionProperties[i].HasValue);
                writer.Write(SessionProperties[i] ?? 0);
            }
        }

        void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = m_listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                Thread serve = new Thread(ServeClient);
                serve.IsBackground = true;
                serve.Start(client);
            }
        }

        void ServeClient(object client)
        {
            Serve(new Connection((TcpClient)client));
        }

        /// <summary>
        /// Answers a Find's ping, or admits a joining gamer and relays its packets until it leaves.
        /// </summary>
        void Serve(Connection peer)
        {
            Kind kind;
            byte sender, recipient;
            byte[] payload = peer.Read(out kind, out sender, out recipient);
            if (kind == Kind.Ping)
            {
                byte[] info;
                lock (m_lock)
                {
                    info = Build(Describe);
                }
                peer.Send(Kind.Info, HostId, 0, info);
            }
            if (kind != Kind.Hello || !Admit(peer, new BinaryReader(new MemoryStream(payload))))
            {
                peer.Close();
                return;
            }

            while ((payload = peer.Read(out kind, out sender, out recipient)) != null)
            {
                if (kind == Kind.Data)
                {
                    if (recipient == Everyone || recipient == HostId)
                    {
                        m_incoming.Enqueue(new Message(Kind.Data, peer.Id, payload));
                    }
                    if (recipient != HostId)
                    {
                        Relay(peer.Id, recipient, payload, peer);
                    }
                }
            }

            lock (m_lock)
            {
                if (m_peers.Remove(peer))
                {
                    if (peer.Private)
                    {
                        m_privateUsed--;
                    }
                    else
                    {
                        m_publicUsed--;
                    }
                    foreach (Connection other in m_peers)
                    {
                        other.Send(Kind.Left, peer.Id, Everyone, new byte[0]);
                    }
                    m_incoming.Enqueue(new Message(Kind.Left, peer.Id, null));
                }
            }
            peer.Close();
        }

        bool Admit(Connection peer, BinaryReader hello)
        {
            bool invited = hello.ReadBoolean();
            peer.Gamertag = hello.ReadString();
            lock (m_lock)
            {
                if (m_disposed || (!invited && m_state == NetworkSessionState.Playing && !m_allowJoinInProgress))
                {
                    return false;
                }
                if (invited && m_privateUsed < m_privateSlots)
                {
                    peer.Private = true;
                }
                else if (m_publicUsed >= m_maxGamers - m_privateSlots)
                {
                    return false;
                }
                if (peer.Private)
                {
                    m_privateUsed++;
                }
                else
                {
                    m_publicUsed++;
                }

                while (m_nextId == HostId || m_nextId == Everyone || IsPeerId(m_nextId))
                {
                    m_nextId++;
                }
                peer.Id = m_nextId++;
                m_peers.Add(peer);

                peer.Send(Kind.Welcome, HostId, peer.Id, Build(DescribeWithGamers));
                byte[] tag = Encoding.UTF8.GetBytes(peer.Gamertag);
                foreach (Connection other in m_peers)
                {
                    if (other != peer)
                    {
                        other.Send(Kind.Joined, peer.Id, Everyone, tag);
                    }
                }
                m_incoming.Enqueue(new Message(Kind.Joined, peer.Id, tag));
            }
            return true;
        }

        bool IsPeerId(byte id)
        {
            foreach (Connection peer in m_peers)
            {
                if (peer.Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        void DescribeWithGamers(BinaryWriter writer)
        {
            Describe(writer);
            writer.Write(m_peers.Count + 1);
            writer.Write(HostId);
            writer.Write(m_localGamers[0].Gamertag);
            foreach (Connection p in m_peers)
            {
                writer.Write(p.Id);
                writer.Write(p.Gamertag);
            }
        }

        /// <summary>
        /// Passes a packet on to one client, or to every client except the one it came from.
        /// </summary>
        void Relay(byte sender, byte recipient, byte[] data, Connection from)
        {
            lock (m_lock)
            {
                foreach (Connection peer in m_peers)
                {
                    if (peer != from && (recipient == Everyone || recipient == peer.Id))
                    {
                        peer.Send(Kind.Data, sender, recipient, data);
                    }
                }
            }
        }

        // ---- Client side and discovery ----

        static AvailableNetworkSession ReadDescription(BinaryReader reader, int port)
        {
            AvailableNetworkSession session = new AvailableNetworkSession();
            session.Port = port;
            session.SessionType = (NetworkSessionType)reader.ReadInt32();
            session.SessionState = (NetworkSessionState)reader.ReadInt32();
            session.AllowJoinInProgress = reader.ReadBoolean();
            session.CurrentGamerCount = reader.ReadInt32();
            session.OpenPublicGamerSlots = reader.ReadInt32();
            session.HostGamertag = reader.ReadString();
            session.SessionProperties = new NetworkSessionProperties();
            for (int i = 0; i < session.SessionProperties.Count; i++)
            {
                bool hasValue = reader.ReadBoolean();
                int value = reader.ReadInt32();
                if (hasValue)
                {
                    session.SessionProperties[i] = value;
                }
            }
            return session;
        }

        /// <summary>
        /// The address is on this machine, so a plain connect answers at once (refused when no
        /// host listens); it waits on no thread pool, which a busy process may keep waiting.
        /// </summary>
        static Connection Open(int port)
        {
            TcpClient client = new TcpClient(Address.AddressFamily);
            try
            {
                client.Connect(Address, port);
            }
            catch (SocketException)
            {
                client.Close();
                throw;
            }
            Connection connection = new Connection(client);
            connection.ReceiveTimeout = 5000;
            return connection;
        }

        /// <summary>
        /// Pings every registered host; forgets registrations whose process is gone.
        /// </summary>
        static List<AvailableNetworkSession> QueryAll()
        {
            List<AvailableNetworkSession> sessions = new List<AvailableNetworkSession>();
            if (!Directory.Exists(RegistrationFolder))
            {
                return sessions;
            }
            foreach (string file in Directory.GetFiles(RegistrationFolder, "*.session"))
            {
                string[] parts = Path.GetFileNameWithoutExtension(file).Split('-');
                int pid = int.Parse(parts[0]);
                int port = int.Parse(parts[1]);
                try
                {
                    Connection connection = Open(port);
                    Stopwatch watch = Stopwatch.StartNew();
                    connection.Send(Kind.Ping, 0, 0, new byte[0]);
                    Kind kind;
                    byte sender, recipient;
                    byte[] info = connection.Read(out kind, out sender, out recipient);
                    watch.Stop();
                    connection.Close();
                    if (kind == Kind.Info)
                    {
                        AvailableNetworkSession session = ReadDescription(new BinaryReader(new MemoryStream(info)), port);
                        session.QualityOfService = new QualityOfService(watch.Elapsed);
                        sessions.Add(session);
                    }
                }
                catch (Exception)
                {
                    if (!IsRunning(pid))
                    {
                        File.Delete(file);
                    }
                }
            }
            return sessions;
        }

        static bool IsRunning(int pid)
        {
            try
            {
                return !Process.GetProcessById(pid).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        static NetworkSession Connect(int port, bool invited, string gamertag)
        {
            Connection host = Open(port);
            MemoryStream hello = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(hello);
            writer.Write(invited);
            writer.Write(gamertag);
            writer.Flush();
            host.Send(Kind.Hello, 0, 0, hello.ToArray());
            Kind kind;
            byte sender, myId;
            byte[] welcome = host.Read(out kind, out sender, out myId);
            if (kind != Kind.Welcome)
            {
                host.Close();
                throw new InvalidOperationException("The session could not be joined.");
            }
            host.ReceiveTimeout = 0;

            BinaryReader reader = new BinaryReader(new MemoryStream(welcome));
            AvailableNetworkSession description = ReadDescription(reader, port);
            NetworkSession session = new NetworkSession();
            session.m_host = host;
            session.m_type = description.SessionType;
            session.m_state = description.SessionState;
            session.m_allowJoinInProgress = description.AllowJoinInProgress;
            session.SessionProperties = description.SessionProperties;
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                byte id = reader.ReadByte();
                session.AddGamer(id, reader.ReadString(), id == myId);
            }
            session.AnnounceAll();

            Thread read = new Thread(session.ReadLoop);
            read.IsBackground = true;
            read.Start();
            return session;
        }

        void ReadLoop()
        {
            Kind k;
            byte from, to;
            byte[] payload;
            while ((payload = m_host.Read(out k, out from, out to)) != null)
            {
                m_incoming.Enqueue(new Message(k, from, payload));
            }
            if (!m_disposed)
            {
                m_incoming.Enqueue(new Message(Kind.Closed, 0, null));
            }
        }
    }
}
