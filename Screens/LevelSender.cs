/*
 * Sends one level to one receiver in fixed-size chunks, one chunk per SendPacket call. The first
 * call saves the area to a store file named after the receiver id. The first chunk also carries
 * the file's total length as an Int64, which LevelReceiver reads to know how many bytes follow.
 * Later calls read the next chunk from that file until DoneSending becomes true; the reader is
 * then closed and further calls send nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Networking;
using Microsoft.Xna.Framework.Graphics;

namespace Screens
{
    public class LevelSender
    {
        public const int PACKET_LEN = 2000;

        private System.IO.BinaryReader m_reader;
        private byte m_receiverID;
        private long m_dataToRead;
        private byte[] m_buffer;
        private int m_sentPackets;
        private string m_fileName;
        private int m_iStartwait;
        private Renderer3D.ChunkedShapeHoldingBigBox m_area;

        public LevelSender(byte receieverID, Renderer3D.ChunkedShapeHoldingBigBox area)
        {
            m_receiverID = receieverID;
            m_buffer = new byte[PACKET_LEN];
            // A non-zero placeholder keeps DoneSending false before the real length is read.
            m_dataToRead = 100;
            m_iStartwait = 0;
            m_area = area;
        }

        public byte Id
        {
            get { return m_receiverID; }
        }


        public void SendPacket(LocalNetworkGamer sender, NetworkGamer gamer)
        {
            m_iStartwait++;
            if (m_iStartwait>=1)
            {
                if (m_iStartwait == 1)
                {
                    // The area is serialized only on the first call, when the counter is exactly
                    // 1.
                    m_fileName = "levelBuffer" + m_receiverID.ToString();
                    System.IO.BinaryWriter writer = SaveManager.GetBinaryWriter(m_fileName);
                    m_area.Save(writer);
                    writer.Close();
                }
                
                if (!DoneSending)
                {
                    var writer = NetworkHandler.Writer;
                    // Each packet starts with two zero bytes and ends with an Int32 zero after the
                    // chunk; the length is added only on the first packet.
                    writer.Write((byte)0);
                    writer.Write((byte)0);
                    
                    if (m_sentPackets == 0)
                    {
                        m_reader = SaveManager.GetBinaryReader(m_fileName);
                        m_dataToRead = m_reader.BaseStream.Length;
                        writer.Write(m_reader.BaseStream.Length);
                    }
                    m_sentPackets++;
                    // A 4500-byte file goes out as 2000, 2000 and 500 bytes, and the reader is
                    // closed in the same call that sends the last chunk.
                    int len = m_reader.Read(m_buffer, 0, PACKET_LEN);
                    writer.Write(m_buffer, 0, len);
                    m_dataToRead -= len;
                    if (DoneSending)
                    {
                        m_reader.Close();
                    }
                    writer.Write(0);
                    sender.SendData(writer, SendDataOptions.ReliableInOrder, gamer);
                }
            }
        }

        public bool DoneSending
        {
            get { return m_dataToRead == 0; }
        }
    }
}
