/*
 * Rebuilds a level sent by LevelSender. GetPacket is fed each incoming packet, writes its bytes to
 * the store file "BufferLevel", and counts down the length announced in the first packet. Update
 * does nothing until that count reaches zero, then closes the buffer, reopens it for reading,
 * builds the area from it and steps its loading on each call; IsCompleted reports when loading has
 * finished.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace Screens
{
    public class LevelReceiver
    {
        private Renderer3D.ChunkedShapeHoldingBigBox m_area;
        private long m_fileLen;
        private string m_fileName;
        private System.IO.BinaryWriter m_fileWriter;
        private int m_receivedPackets;
        private byte[] m_buffer;
        private System.IO.BinaryReader m_reader;

        public LevelReceiver()
        {
            m_area = null;
            m_buffer = new byte[LevelSender.PACKET_LEN];
            // A non-zero start value keeps Update idle until the first packet sets the real
            // length.
            m_fileLen = 100;
        }



        public Renderer3D.ChunkedShapeHoldingBigBox Area
        {
            get { return m_area; }
        }

        public void GetPacket(PacketReader reader)
        {
            if (m_receivedPackets == 0)
            {
                m_fileLen = reader.ReadInt64();
                m_fileName = "BufferLevel";
                m_fileWriter = SaveManager.GetBinaryWriter(m_fileName);
            }
            m_receivedPackets++;
            // Reads at most the remaining byte count, so a 4500-byte level arrives as 2000, 2000
            // and 500 bytes, after which m_fileLen is 0.
            int len = reader.Read(m_buffer, 0, (int)Math.Min(LevelSender.PACKET_LEN, m_fileLen));
            m_fileWriter.Write(m_buffer, 0, len);
            m_fileLen -= Math.Min(LevelSender.PACKET_LEN, m_fileLen);
        }

        public void Update()
        {
            if (m_fileLen == 0)
            {
                if (m_area == null)
                {
                    m_fileWriter.Close();
                    m_reader = SaveManager.GetBinaryReader(m_fileName);
                    m_area = new Renderer3D.ChunkedShapeHoldingBigBox(m_reader, false);
                }

                if (!m_area.IsLoaded)
                    m_area.UpdateLoad();
            }
        }

        public bool IsCompleted
        {
            get
            {
                return m_area != null && m_area.IsLoaded;
            }
        }
    }
}
