// Stands in for XNA's networking (Microsoft.Xna.Framework.Net: Xbox LIVE / System Link) over
// loopback sockets: gamers, session properties, found sessions, enums and event arguments.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// This stub defines only two session types, while XNA also has Local and Ranked, so the number
    /// behind each name differs from XNA's.
    /// </summary>
    public enum NetworkSessionType
    {
        SystemLink,
        PlayerMatch,
    }

    /// <summary>
    /// XNA also has a Creating state, which this stub lacks.
    /// </summary>
    public enum NetworkSessionState
    {
        Lobby,
        Playing,
        Ended,
    }

    /// <summary>
    /// TCP already delivers everything reliably and in order, so the options change nothing.
    /// </summary>
    public enum SendDataOptions
    {
        /// <summary>
        /// XNA also defines Reliable, InOrder and Chat; this stub has only None and
        /// ReliableInOrder.
        /// </summary>
        None = 0,
        ReliableInOrder = 3,
    }

    public class NetworkSessionProperties
    {
        int?[] m_values = new int?[8];

        public int? this[int index]
        {
            get { return m_values[index]; }
            set { m_values[index] = value; }
        }

        public int Count
        {
            get { return m_values.Length; }
        }
    }

    public class QualityOfService
    {
        internal QualityOfService(TimeSpan roundtrip)
        {
            AverageRoundtripTime = roundtrip;
        }

        public bool IsAvailable
        {
            // Always true in this stub, whereas XNA reports false until its round-trip
            // measurements are in.
            get { return true; }
        }

        public TimeSpan AverageRoundtripTime { get; private set; }
    }

    public class AvailableNetworkSession
    {
        internal int Port;
        internal NetworkSessionType SessionType;
        internal NetworkSessionState SessionState;
        internal bool AllowJoinInProgress;
        internal NetworkSessionProperties SessionProperties;
        internal IEnumerable<SignedInGamer> LocalGamers;

        public string HostGamertag { get; internal set; }
        public int CurrentGamerCount { get; internal set; }
        public int OpenPublicGamerSlots { get; internal set; }
        public QualityOfService QualityOfService { get; internal set; }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions)
            : base(sessions)
        {
        }
    }

    public class NetworkGamer : Gamer
    {
        internal NetworkGamer(NetworkSession session, byte id, string gamertag, bool isHost)
        {
            Session = session;
            Id = id;
            Gamertag = gamertag;
            IsHost = isHost;
        }

        internal NetworkSession Session { get; private set; }

        public byte Id { get; private set; }

        public bool IsHost { get; private set; }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        Queue<KeyValuePair<byte[], NetworkGamer>> m_inbox = new Queue<KeyValuePair<byte[], NetworkGamer>>();

        internal LocalNetworkGamer(NetworkSession session, byte id, string gamertag, bool isHost)
            : base(session, id, gamertag, isHost)
        {
        }

        internal void Deliver(byte[] data, NetworkGamer sender)
        {
            m_inbox.Enqueue(new KeyValuePair<byte[], NetworkGamer>(data, sender));
        }

        public bool IsDataAvailable
        {
            get { return m_inbox.Count > 0; }
        }

        /// <summary>
        /// Fills the reader with the next packet delivered by NetworkSession.Update; 0 when none.
        /// </summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            sender = null;
            if (m_inbox.Count == 0)
            {
                return 0;
            }
            KeyValuePair<byte[], NetworkGamer> packet = m_inbox.Dequeue();
            data.Fill(packet.Key);
            sender = packet.Value;
            return packet.Key.Length;
        }

        /// <summary>
        /// Sends to every gamer in the session, this one included, as XNA does.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            Session.Send(this, data.TakeData(), null);
        }

        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            Session.Send(this, data.TakeData(), recipient);
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        internal GamerLeftEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class GameStartedEventArgs : EventArgs
    {
    }

    public class GameEndedEventArgs : EventArgs
    {
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
        internal InviteAcceptedEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }
}
