using System;
using System.IO.Ports;

namespace ExploreISP
{
    /// <summary>
    /// The COM port that ISPUpdate talks to the 51 chip's bootloader through
    /// </summary>
    public class ComPort
    {
        // Baud rate of the bootloader's UART
        private const int BAUD_RATE = 115200;

        // How long ReadData waits for the bytes it asks for, in ms
        private const int READ_TIMEOUT = 300;

        private SerialPort m_SerialItem;

        /// <summary>
        /// Bytes received and not read yet
        /// </summary>
        public int GetReadBufferNum
        {
            get { return m_SerialItem.BytesToRead; }
        }

        /// <summary>
        /// Uses the given port from now on
        /// </summary>
        public void SetSerialItem(SerialPort item)
        {
            m_SerialItem = item;
        }

        /// <summary>
        /// Drops a lost port: it is closed where it can be, and IsOpen throws until SetSerialItem
        /// </summary>
        public void ClearSerialItem()
        {
            ClosePort();
            m_SerialItem = null;
        }

        /// <summary>
        /// True while the port is open
        /// </summary>
        public bool IsOpen()
        {
            return m_SerialItem.IsOpen;
        }

        /// <summary>
        /// Opens the port at BAUD_RATE. False where it can't be opened.
        /// </summary>
        public bool OpenPort()
        {
            try
            {
                m_SerialItem.BaudRate = BAUD_RATE;
                m_SerialItem.ReadTimeout = READ_TIMEOUT;
                m_SerialItem.Open();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Closes the port, if there is one open. Never throws.
        /// </summary>
        public void ClosePort()
        {
            try
            {
                if (m_SerialItem != null && m_SerialItem.IsOpen)
                {
                    m_SerialItem.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Drops the bytes received and not read yet
        /// </summary>
        public void ClearReadBuf()
        {
            m_SerialItem.DiscardInBuffer();
        }

        /// <summary>
        /// Sends count bytes of buffer from offset
        /// </summary>
        public void SendData(byte[] buffer, int offset, int count)
        {
            m_SerialItem.Write(buffer, offset, count);
        }

        /// <summary>
        /// Reads count bytes into buffer from offset, waiting up to READ_TIMEOUT for more.
        /// Returns how many came.
        /// </summary>
        public int ReadData(byte[] buffer, int offset, int count)
        {
            int got = 0;
            try
            {
                while (got < count)
                {
                    got += m_SerialItem.Read(buffer, offset + got, count - got);
                }
            }
            catch (TimeoutException)
            {
            }
            return got;
        }
    }
}
