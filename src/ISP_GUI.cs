using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ExploreISP
{
    /// <summary>
    /// The updater's window: loads a firmware file and runs the jobs of ISPUpdate on a worker thread
    /// </summary>
    public partial class ISP_GUI : Form
    {
        /// <summary>
        /// Name at the head of a TX firmware file and of Rollback_TX.bin
        /// </summary>
        public const string TX_FILE_HEAD = "AT-HDR-EX-70-2PS-TX";

        /// <summary>
        /// Name at the head of an RX firmware file and of Rollback_RX.bin
        /// </summary>
        public const string RX_FILE_HEAD = "AT-HDR-EX-70-2PS-RX";

        /// <summary>
        /// The port the jobs use
        /// </summary>
        public ComPort m_Port = new ComPort();

        /// <summary>
        /// The port chosen in the COM port box, handed to m_Port again after a lost connection
        /// </summary>
        public SerialPort m_Port_Copy = new SerialPort();

        /// <summary>
        /// Length of m_pBuf_Analysis: whole 512-byte blocks
        /// </summary>
        public long m_Len;

        /// <summary>
        /// The image to program or verify, without its head
        /// </summary>
        public byte[] m_pBuf_Analysis;

        /// <summary>
        /// True for a TX firmware file, false for RX
        /// </summary>
        public bool FirmwareFIleType;

        /// <summary>
        /// "Skip backup": Excute reads no rollback firmware from the chip
        /// </summary>
        public bool PassRollbackModeFlag;

        /// <summary>
        /// Set by the Abort button: the running job stops
        /// </summary>
        public volatile bool AbortFlag;

        /// <summary>
        /// Excute reads no rollback firmware from the chip while set
        /// </summary>
        public bool ROLLBACK_Flag;

        /// <summary>
        /// Set once Excute has read the rollback firmware
        /// </summary>
        public bool GetRollbackIsDone;

        /// <summary>
        /// The rollback firmware read by Excute, with its head
        /// </summary>
        public byte[] RollbackFirmwareBuffer;

        /// <summary>
        /// Length of RollbackFirmwareBuffer
        /// </summary>
        public int RollbackFileLength;

        /// <summary>
        /// Name of the last rollback file written
        /// </summary>
        public string Rollback_FileName;

        /// <summary>
        /// Where the COM port connection was lost: 1 reading the rollback firmware, 2 programming
        /// </summary>
        public int ErrorOccur_Index;

        private ISPUpdate m_Update = new ISPUpdate();

        /// <summary>
        /// Builds the window and lists the COM ports
        /// </summary>
        public ISP_GUI()
        {
            InitializeComponent();
            m_Update.p = this;
            m_ComPortBox.Items.AddRange(SerialPort.GetPortNames());
        }

        /// <summary>
        /// Loads a firmware or rollback file whose head names a TX or RX unit. The image after the
        /// head is padded with 0xFF to whole 512-byte blocks. False, with the status saying why,
        /// where nothing is loaded.
        /// </summary>
        public bool LoadFirmwareFile(string fileName)
        {
            if (!File.Exists(fileName))
            {
                SetStatusInfo(Path.GetFileName(fileName) + " not found");
                return false;
            }

            byte[] file = File.ReadAllBytes(fileName);
            string head = Encoding.ASCII.GetString(file, 0, Math.Min(file.Length, TX_FILE_HEAD.Length));
            if (head != TX_FILE_HEAD && head != RX_FILE_HEAD)
            {
                SetStatusInfo(Path.GetFileName(fileName) + " is no firmware file");
                return false;
            }

            int imageLength = file.Length - head.Length;
            FirmwareFIleType = head == TX_FILE_HEAD;
            m_Len = (imageLength + 511) / 512 * 512;
            m_pBuf_Analysis = new byte[m_Len];
            for (int i = imageLength; i < m_Len; i++)
            {
                m_pBuf_Analysis[i] = 0xFF;
            }
            Array.Copy(file, head.Length, m_pBuf_Analysis, 0, imageLength);

            m_FileLabel.Text = Path.GetFileName(fileName) + (FirmwareFIleType ? " (TX)" : " (RX)");
            m_StartBn.Enabled = true;
            m_VerifyBn.Enabled = true;
            SetStatusInfo("Firmware loaded");
            return true;
        }

        /// <summary>
        /// Enables or disables the Verify button
        /// </summary>
        public void SetVerifyBn(bool enable)
        {
            OnUiThread(delegate { m_VerifyBn.Enabled = enable; });
        }

        /// <summary>
        /// Enables or disables the Start button
        /// </summary>
        public void SetStartBn(bool enable)
        {
            OnUiThread(delegate { m_StartBn.Enabled = enable; });
        }

        /// <summary>
        /// Enables or disables the Rollback (TX) button
        /// </summary>
        public void SetRollbackBn(bool enable)
        {
            OnUiThread(delegate { m_RollbackBn.Enabled = enable; });
        }

        /// <summary>
        /// Enables or disables the Rollback RX button
        /// </summary>
        public void SetRollbackBn_RX(bool enable)
        {
            OnUiThread(delegate { m_RollbackBn_RX.Enabled = enable; });
        }

        /// <summary>
        /// Enables or disables the Abort button
        /// </summary>
        public void SetAbortBn(bool enable)
        {
            OnUiThread(delegate { m_AbortBn.Enabled = enable; });
        }

        /// <summary>
        /// Shows a status message
        /// </summary>
        public void SetStatusInfo(string info)
        {
            OnUiThread(delegate { m_StatusLabel.Text = info; });
        }

        /// <summary>
        /// Shows the bootloader's version
        /// </summary>
        public void SetVersionInfo(string version)
        {
            OnUiThread(delegate { m_VersionLabel.Text = version; });
        }

        /// <summary>
        /// Sets the progress bar's maximum, in blocks
        /// </summary>
        public void SetProgressBarMaxNum(int max)
        {
            OnUiThread(delegate { m_ProgressBar.Maximum = max; });
        }

        /// <summary>
        /// Sets the progress bar's value, in blocks
        /// </summary>
        public void SetBarValue(int value)
        {
            OnUiThread(delegate { m_ProgressBar.Value = value; });
        }

        private void OnUiThread(MethodInvoker action)
        {
            if (InvokeRequired)
            {
                Invoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Hands the chosen port to m_Port, sets the buttons for a running job and runs it on a
        /// worker thread
        /// </summary>
        private void StartJob(ThreadStart job, bool disableRollback)
        {
            try
            {
                m_Port_Copy.PortName = m_ComPortBox.Text;
            }
            catch (ArgumentException)
            {
                SetStatusInfo("Fail to open COM port!");
                return;
            }
            m_Port.SetSerialItem(m_Port_Copy);
            AbortFlag = false;

            m_StartBn.Enabled = false;
            m_VerifyBn.Enabled = false;
            if (disableRollback)
            {
                m_RollbackBn.Enabled = false;
                m_RollbackBn_RX.Enabled = false;
            }
            m_AbortBn.Enabled = true;

            Thread worker = new Thread(job);
            worker.IsBackground = true;
            worker.Start();
        }

        private void m_OpenFileBn_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    LoadFirmwareFile(dialog.FileName);
                }
            }
        }

        private void m_StartBn_Click(object sender, EventArgs e)
        {
            PassRollbackModeFlag = m_PassRollbackCheck.Checked;
            StartJob(m_Update.Excute, true);
        }

        private void m_VerifyBn_Click(object sender, EventArgs e)
        {
            StartJob(m_Update.Verify, false);
        }

        private void m_RollbackBn_Click(object sender, EventArgs e)
        {
            StartRollback("Rollback_TX.bin");
        }

        private void m_RollbackBn_RX_Click(object sender, EventArgs e)
        {
            StartRollback("Rollback_RX.bin");
        }

        /// <summary>
        /// Loads the rollback file that Excute wrote into the current directory, and restores it
        /// </summary>
        private void StartRollback(string fileName)
        {
            if (LoadFirmwareFile(Path.Combine(Environment.CurrentDirectory, fileName)))
            {
                StartJob(m_Update.Rollback, true);
            }
        }

        private void m_AbortBn_Click(object sender, EventArgs e)
        {
            AbortFlag = true;
        }
    }
}
