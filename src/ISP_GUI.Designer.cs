namespace ExploreISP
{
    partial class ISP_GUI
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_ComPortLabel = new System.Windows.Forms.Label();
            this.m_ComPortBox = new System.Windows.Forms.ComboBox();
            this.m_OpenFileBn = new System.Windows.Forms.Button();
            this.m_FileLabel = new System.Windows.Forms.Label();
            this.m_PassRollbackCheck = new System.Windows.Forms.CheckBox();
            this.m_StartBn = new System.Windows.Forms.Button();
            this.m_VerifyBn = new System.Windows.Forms.Button();
            this.m_RollbackBn = new System.Windows.Forms.Button();
            this.m_RollbackBn_RX = new System.Windows.Forms.Button();
            this.m_AbortBn = new System.Windows.Forms.Button();
            this.m_ProgressBar = new System.Windows.Forms.ProgressBar();
            this.m_StatusLabel = new System.Windows.Forms.Label();
            this.m_VersionLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_ComPortLabel
            // 
            this.m_ComPortLabel.Location = new System.Drawing.Point(12, 15);
            this.m_ComPortLabel.Name = "m_ComPortLabel";
            this.m_ComPortLabel.Size = new System.Drawing.Size(70, 20);
            this.m_ComPortLabel.Text = "COM port:";
            // 
            // m_ComPortBox
            // 
            this.m_ComPortBox.Location = new System.Drawing.Point(88, 12);
            this.m_ComPortBox.Name = "m_ComPortBox";
            this.m_ComPortBox.Size = new System.Drawing.Size(160, 21);
            // 
            // m_OpenFileBn
            // 
            this.m_OpenFileBn.Location = new System.Drawing.Point(12, 45);
            this.m_OpenFileBn.Name = "m_OpenFileBn";
            this.m_OpenFileBn.Size = new System.Drawing.Size(110, 25);
            this.m_OpenFileBn.Text = "Open firmware...";
            this.m_OpenFileBn.Click += new System.EventHandler(this.m_OpenFileBn_Click);
            // 
            // m_FileLabel
            // 
            this.m_FileLabel.Location = new System.Drawing.Point(130, 50);
            this.m_FileLabel.Name = "m_FileLabel";
            this.m_FileLabel.Size = new System.Drawing.Size(300, 20);
            this.m_FileLabel.Text = "No firmware file loaded";
            // 
            // m_PassRollbackCheck
            // 
            this.m_PassRollbackCheck.Location = new System.Drawing.Point(12, 78);
            this.m_PassRollbackCheck.Name = "m_PassRollbackCheck";
            this.m_PassRollbackCheck.Size = new System.Drawing.Size(200, 20);
            this.m_PassRollbackCheck.Text = "Skip backup";
            // 
            // m_StartBn
            // 
            this.m_StartBn.Enabled = false;
            this.m_StartBn.Location = new System.Drawing.Point(12, 106);
            this.m_StartBn.Name = "m_StartBn";
            this.m_StartBn.Size = new System.Drawing.Size(80, 25);
            this.m_StartBn.Text = "Start";
            this.m_StartBn.Click += new System.EventHandler(this.m_StartBn_Click);
            // 
            // m_VerifyBn
            // 
            this.m_VerifyBn.Enabled = false;
            this.m_VerifyBn.Location = new System.Drawing.Point(98, 106);
            this.m_VerifyBn.Name = "m_VerifyBn";
            this.m_VerifyBn.Size = new System.Drawing.Size(80, 25);
            this.m_VerifyBn.Text = "Verify";
            this.m_VerifyBn.Click += new System.EventHandler(this.m_VerifyBn_Click);
            // 
            // m_RollbackBn
            // 
            this.m_RollbackBn.Location = new System.Drawing.Point(184, 106);
            this.m_RollbackBn.Name = "m_RollbackBn";
            this.m_RollbackBn.Size = new System.Drawing.Size(80, 25);
            this.m_RollbackBn.Text = "Rollback";
            this.m_RollbackBn.Click += new System.EventHandler(this.m_RollbackBn_Click);
            // 
            // m_RollbackBn_RX
            // 
            this.m_RollbackBn_RX.Location = new System.Drawing.Point(270, 106);
            this.m_RollbackBn_RX.Name = "m_RollbackBn_RX";
            this.m_RollbackBn_RX.Size = new System.Drawing.Size(80, 25);
            this.m_RollbackBn_RX.Text = "Rollback RX";
            this.m_RollbackBn_RX.Click += new System.EventHandler(this.m_RollbackBn_RX_Click);
            // 
            // m_AbortBn
            // 
            this.m_AbortBn.Enabled = false;
            this.m_AbortBn.Location = new System.Drawing.Point(356, 106);
            this.m_AbortBn.Name = "m_AbortBn";
            this.m_AbortBn.Size = new System.Drawing.Size(80, 25);
            this.m_AbortBn.Text = "Abort";
            this.m_AbortBn.Click += new System.EventHandler(this.m_AbortBn_Click);
            // 
            // m_ProgressBar
            // 
            this.m_ProgressBar.Location = new System.Drawing.Point(12, 140);
            this.m_ProgressBar.Name = "m_ProgressBar";
            this.m_ProgressBar.Size = new System.Drawing.Size(424, 20);
            // 
            // m_StatusLabel
            // 
            this.m_StatusLabel.Location = new System.Drawing.Point(12, 168);
            this.m_StatusLabel.Name = "m_StatusLabel";
            this.m_StatusLabel.Size = new System.Drawing.Size(424, 20);
            this.m_StatusLabel.Text = "Ready";
            // 
            // m_VersionLabel
            // 
            this.m_VersionLabel.Location = new System.Drawing.Point(12, 192);
            this.m_VersionLabel.Name = "m_VersionLabel";
            this.m_VersionLabel.Size = new System.Drawing.Size(424, 20);
            // 
            // ISP_GUI
            // 
            this.ClientSize = new System.Drawing.Size(448, 222);
            this.Controls.Add(this.m_ComPortLabel);
            this.Controls.Add(this.m_ComPortBox);
            this.Controls.Add(this.m_OpenFileBn);
            this.Controls.Add(this.m_FileLabel);
            this.Controls.Add(this.m_PassRollbackCheck);
            this.Controls.Add(this.m_StartBn);
            this.Controls.Add(this.m_VerifyBn);
            this.Controls.Add(this.m_RollbackBn);
            this.Controls.Add(this.m_RollbackBn_RX);
            this.Controls.Add(this.m_AbortBn);
            this.Controls.Add(this.m_ProgressBar);
            this.Controls.Add(this.m_StatusLabel);
            this.Controls.Add(this.m_VersionLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "ISP_GUI";
            this.Text = "ExploreISP firmware updater";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label m_ComPortLabel;
        private System.Windows.Forms.ComboBox m_ComPortBox;
        private System.Windows.Forms.Button m_OpenFileBn;
        private System.Windows.Forms.Label m_FileLabel;
        private System.Windows.Forms.CheckBox m_PassRollbackCheck;
        private System.Windows.Forms.Button m_StartBn;
        private System.Windows.Forms.Button m_VerifyBn;
        private System.Windows.Forms.Button m_RollbackBn;
        private System.Windows.Forms.Button m_RollbackBn_RX;
        private System.Windows.Forms.Button m_AbortBn;
        private System.Windows.Forms.ProgressBar m_ProgressBar;
        private System.Windows.Forms.Label m_StatusLabel;
        private System.Windows.Forms.Label m_VersionLabel;
    }
}
