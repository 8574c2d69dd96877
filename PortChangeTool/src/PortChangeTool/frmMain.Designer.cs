namespace PortChangeTool
{
    partial class frmMain
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.txtRubyDictation = new System.Windows.Forms.TextBox();
            this.txtRubyDictationModel = new System.Windows.Forms.TextBox();
            this.txtVoiceConverter = new System.Windows.Forms.TextBox();
            this.txtAPIWVP = new System.Windows.Forms.TextBox();
            this.txtAPICTI = new System.Windows.Forms.TextBox();
            this.txtWebSocket = new System.Windows.Forms.TextBox();
            this.lblRubyDictation = new System.Windows.Forms.Label();
            this.lblRubyDictationModel = new System.Windows.Forms.Label();
            this.lblAPIWVP = new System.Windows.Forms.Label();
            this.lblAPICTI = new System.Windows.Forms.Label();
            this.lblWebSocket = new System.Windows.Forms.Label();
            this.btnSave = new System.Windows.Forms.Button();
            this.ToolSMI_Help = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolSMI_VersionInfo = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.btnReset = new System.Windows.Forms.Button();
            this.lblVoiceConverter = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.picOperatorSoft = new System.Windows.Forms.PictureBox();
            this.txtOperatorSoft = new System.Windows.Forms.TextBox();
            this.lblOperatorSoft = new System.Windows.Forms.Label();
            this.picWebSocket = new System.Windows.Forms.PictureBox();
            this.picAPICTI = new System.Windows.Forms.PictureBox();
            this.picAPIWVP = new System.Windows.Forms.PictureBox();
            this.picRubyDictationModel = new System.Windows.Forms.PictureBox();
            this.picVoiceConverter = new System.Windows.Forms.PictureBox();
            this.picRubyDictation = new System.Windows.Forms.PictureBox();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            this.lblMessage = new System.Windows.Forms.Label();
            this.picMessage = new System.Windows.Forms.PictureBox();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.menuStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picOperatorSoft)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picWebSocket)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picAPICTI)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picAPIWVP)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picRubyDictationModel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picVoiceConverter)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picRubyDictation)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picMessage)).BeginInit();
            this.SuspendLayout();
            // 
            // txtRubyDictation
            // 
            this.txtRubyDictation.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.txtRubyDictation.Location = new System.Drawing.Point(126, 120);
            this.txtRubyDictation.MaxLength = 5;
            this.txtRubyDictation.Name = "txtRubyDictation";
            this.txtRubyDictation.ShortcutsEnabled = false;
            this.txtRubyDictation.Size = new System.Drawing.Size(59, 19);
            this.txtRubyDictation.TabIndex = 5;
            this.txtRubyDictation.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Limit_key_numOnly);
            this.txtRubyDictation.Leave += new System.EventHandler(this.Leave_Textbox);
            // 
            // txtRubyDictationModel
            // 
            this.txtRubyDictationModel.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.txtRubyDictationModel.Location = new System.Drawing.Point(126, 145);
            this.txtRubyDictationModel.MaxLength = 5;
            this.txtRubyDictationModel.Name = "txtRubyDictationModel";
            this.txtRubyDictationModel.ShortcutsEnabled = false;
            this.txtRubyDictationModel.Size = new System.Drawing.Size(59, 19);
            this.txtRubyDictationModel.TabIndex = 6;
            this.txtRubyDictationModel.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Limit_key_numOnly);
            this.txtRubyDictationModel.Leave += new System.EventHandler(this.Leave_Textbox);
            // 
            // txtVoiceConverter
            // 
            this.txtVoiceConverter.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.txtVoiceConverter.Location = new System.Drawing.Point(126, 45);
            this.txtVoiceConverter.MaxLength = 5;
            this.txtVoiceConverter.Name = "txtVoiceConverter";
            this.txtVoiceConverter.ShortcutsEnabled = false;
            this.txtVoiceConverter.Size = new System.Drawing.Size(59, 19);
            this.txtVoiceConverter.TabIndex = 1;
            this.txtVoiceConverter.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Limit_key_numOnly);
            this.txtVoiceConverter.Leave += new System.EventHandler(this.Leave_Textbox);
            // 
            // txtAPIWVP
            // 
            this.txtAPIWVP.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.txtAPIWVP.Location = new System.Drawing.Point(126, 95);
            this.txtAPIWVP.MaxLength = 5;
            this.txtAPIWVP.Name = "txtAPIWVP";
            this.txtAPIWVP.ShortcutsEnabled = false;
            this.txtAPIWVP.Size = new System.Drawing.Size(59, 19);
            this.txtAPIWVP.TabIndex = 3;
            this.txtAPIWVP.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Limit_key_numOnly);
            this.txtAPIWVP.Leave += new System.EventHandler(this.Leave_Textbox);
            // 
            // txtAPICTI
            // 
            this.txtAPICTI.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.txtAPICTI.Location = new System.Drawing.Point(126, 170);
            this.txtAPICTI.MaxLength = 5;
            this.txtAPICTI.Name = "txtAPICTI";
            this.txtAPICTI.ShortcutsEnabled = false;
            this.txtAPICTI.Size = new System.Drawing.Size(59, 19);
            this.txtAPICTI.TabIndex = 4;
            this.txtAPICTI.Visible = false;
            this.txtAPICTI.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Limit_key_numOnly);
            this.txtAPICTI.Leave += new System.EventHandler(this.Leave_Textbox);
            // 
            // txtWebSocket
            // 
            this.txtWebSocket.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.txtWebSocket.Location = new System.Drawing.Point(126, 70);
            this.txtWebSocket.MaxLength = 5;
            this.txtWebSocket.Name = "txtWebSocket";
            this.txtWebSocket.ShortcutsEnabled = false;
            this.txtWebSocket.Size = new System.Drawing.Size(59, 19);
            this.txtWebSocket.TabIndex = 2;
            this.txtWebSocket.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Limit_key_numOnly);
            this.txtWebSocket.Leave += new System.EventHandler(this.Leave_Textbox);
            // 
            // lblRubyDictation
            // 
            this.lblRubyDictation.AutoSize = true;
            this.lblRubyDictation.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.lblRubyDictation.Location = new System.Drawing.Point(67, 123);
            this.lblRubyDictation.Name = "lblRubyDictation";
            this.lblRubyDictation.Size = new System.Drawing.Size(53, 12);
            this.lblRubyDictation.TabIndex = 2;
            this.lblRubyDictation.Text = "音声認識";
            this.lblRubyDictation.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblRubyDictationModel
            // 
            this.lblRubyDictationModel.AutoSize = true;
            this.lblRubyDictationModel.Location = new System.Drawing.Point(67, 148);
            this.lblRubyDictationModel.Name = "lblRubyDictationModel";
            this.lblRubyDictationModel.Size = new System.Drawing.Size(53, 12);
            this.lblRubyDictationModel.TabIndex = 2;
            this.lblRubyDictationModel.Text = "追加辞書";
            // 
            // lblAPIWVP
            // 
            this.lblAPIWVP.AutoSize = true;
            this.lblAPIWVP.Location = new System.Drawing.Point(61, 98);
            this.lblAPIWVP.Name = "lblAPIWVP";
            this.lblAPIWVP.Size = new System.Drawing.Size(59, 12);
            this.lblAPIWVP.TabIndex = 2;
            this.lblAPIWVP.Text = "設定・操作";
            // 
            // lblAPICTI
            // 
            this.lblAPICTI.AutoSize = true;
            this.lblAPICTI.Location = new System.Drawing.Point(67, 173);
            this.lblAPICTI.Name = "lblAPICTI";
            this.lblAPICTI.Size = new System.Drawing.Size(53, 12);
            this.lblAPICTI.TabIndex = 2;
            this.lblAPICTI.Text = "外部連携";
            this.lblAPICTI.Visible = false;
            // 
            // lblWebSocket
            // 
            this.lblWebSocket.AutoSize = true;
            this.lblWebSocket.Location = new System.Drawing.Point(91, 73);
            this.lblWebSocket.Name = "lblWebSocket";
            this.lblWebSocket.Size = new System.Drawing.Size(29, 12);
            this.lblWebSocket.TabIndex = 2;
            this.lblWebSocket.Text = "通知";
            // 
            // btnSave
            // 
            this.btnSave.Cursor = System.Windows.Forms.Cursors.Default;
            this.btnSave.Location = new System.Drawing.Point(82, 291);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 8;
            this.btnSave.Text = "変更";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.BtnSave_Click);
            // 
            // ToolSMI_Help
            // 
            this.ToolSMI_Help.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolSMI_VersionInfo});
            this.ToolSMI_Help.Name = "ToolSMI_Help";
            this.ToolSMI_Help.ShortcutKeyDisplayString = "";
            this.ToolSMI_Help.Size = new System.Drawing.Size(65, 20);
            this.ToolSMI_Help.Text = "ヘルプ(&H)";
            // 
            // ToolSMI_VersionInfo
            // 
            this.ToolSMI_VersionInfo.Name = "ToolSMI_VersionInfo";
            this.ToolSMI_VersionInfo.Size = new System.Drawing.Size(158, 22);
            this.ToolSMI_VersionInfo.Text = "バージョン情報(&A)";
            this.ToolSMI_VersionInfo.Click += new System.EventHandler(this.ToolSMI_VersionInfo_Click);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolSMI_Help});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(251, 24);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // btnReset
            // 
            this.btnReset.Location = new System.Drawing.Point(6, 200);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(58, 23);
            this.btnReset.TabIndex = 7;
            this.btnReset.Text = "初期値";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.BtnReset_Click);
            // 
            // lblVoiceConverter
            // 
            this.lblVoiceConverter.AutoSize = true;
            this.lblVoiceConverter.Location = new System.Drawing.Point(91, 48);
            this.lblVoiceConverter.Name = "lblVoiceConverter";
            this.lblVoiceConverter.Size = new System.Drawing.Size(29, 12);
            this.lblVoiceConverter.TabIndex = 2;
            this.lblVoiceConverter.Text = "再生";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.picOperatorSoft);
            this.groupBox1.Controls.Add(this.txtOperatorSoft);
            this.groupBox1.Controls.Add(this.lblOperatorSoft);
            this.groupBox1.Controls.Add(this.picWebSocket);
            this.groupBox1.Controls.Add(this.picAPICTI);
            this.groupBox1.Controls.Add(this.picAPIWVP);
            this.groupBox1.Controls.Add(this.lblRubyDictationModel);
            this.groupBox1.Controls.Add(this.picRubyDictationModel);
            this.groupBox1.Controls.Add(this.picVoiceConverter);
            this.groupBox1.Controls.Add(this.txtRubyDictationModel);
            this.groupBox1.Controls.Add(this.picRubyDictation);
            this.groupBox1.Controls.Add(this.btnRefresh);
            this.groupBox1.Controls.Add(this.txtWebSocket);
            this.groupBox1.Controls.Add(this.txtRubyDictation);
            this.groupBox1.Controls.Add(this.btnReset);
            this.groupBox1.Controls.Add(this.lblWebSocket);
            this.groupBox1.Controls.Add(this.txtVoiceConverter);
            this.groupBox1.Controls.Add(this.lblAPICTI);
            this.groupBox1.Controls.Add(this.txtAPIWVP);
            this.groupBox1.Controls.Add(this.lblAPIWVP);
            this.groupBox1.Controls.Add(this.txtAPICTI);
            this.groupBox1.Controls.Add(this.lblVoiceConverter);
            this.groupBox1.Controls.Add(this.lblRubyDictation);
            this.groupBox1.Location = new System.Drawing.Point(13, 27);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.groupBox1.Size = new System.Drawing.Size(226, 229);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "通信ポート";
            // 
            // picOperatorSoft
            // 
            this.picOperatorSoft.ErrorImage = null;
            this.picOperatorSoft.Image = ((System.Drawing.Image)(resources.GetObject("picOperatorSoft.Image")));
            this.picOperatorSoft.InitialImage = null;
            this.picOperatorSoft.Location = new System.Drawing.Point(193, 20);
            this.picOperatorSoft.Name = "picOperatorSoft";
            this.picOperatorSoft.Size = new System.Drawing.Size(19, 19);
            this.picOperatorSoft.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picOperatorSoft.TabIndex = 17;
            this.picOperatorSoft.TabStop = false;
            this.picOperatorSoft.Visible = false;
            // 
            // txtOperatorSoft
            // 
            this.txtOperatorSoft.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.txtOperatorSoft.Location = new System.Drawing.Point(126, 20);
            this.txtOperatorSoft.MaxLength = 5;
            this.txtOperatorSoft.Name = "txtOperatorSoft";
            this.txtOperatorSoft.ShortcutsEnabled = false;
            this.txtOperatorSoft.Size = new System.Drawing.Size(59, 19);
            this.txtOperatorSoft.TabIndex = 0;
            this.txtOperatorSoft.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Limit_key_numOnly);
            this.txtOperatorSoft.Leave += new System.EventHandler(this.Leave_Textbox);
            // 
            // lblOperatorSoft
            // 
            this.lblOperatorSoft.AutoSize = true;
            this.lblOperatorSoft.Location = new System.Drawing.Point(61, 23);
            this.lblOperatorSoft.Name = "lblOperatorSoft";
            this.lblOperatorSoft.Size = new System.Drawing.Size(59, 12);
            this.lblOperatorSoft.TabIndex = 2;
            this.lblOperatorSoft.Text = "検索・再生";
            // 
            // picWebSocket
            // 
            this.picWebSocket.ErrorImage = null;
            this.picWebSocket.Image = ((System.Drawing.Image)(resources.GetObject("picWebSocket.Image")));
            this.picWebSocket.InitialImage = null;
            this.picWebSocket.Location = new System.Drawing.Point(193, 70);
            this.picWebSocket.Name = "picWebSocket";
            this.picWebSocket.Size = new System.Drawing.Size(19, 19);
            this.picWebSocket.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picWebSocket.TabIndex = 14;
            this.picWebSocket.TabStop = false;
            this.picWebSocket.Visible = false;
            // 
            // picAPICTI
            // 
            this.picAPICTI.ErrorImage = null;
            this.picAPICTI.Image = ((System.Drawing.Image)(resources.GetObject("picAPICTI.Image")));
            this.picAPICTI.InitialImage = null;
            this.picAPICTI.Location = new System.Drawing.Point(193, 170);
            this.picAPICTI.Name = "picAPICTI";
            this.picAPICTI.Size = new System.Drawing.Size(19, 19);
            this.picAPICTI.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picAPICTI.TabIndex = 13;
            this.picAPICTI.TabStop = false;
            this.picAPICTI.Visible = false;
            // 
            // picAPIWVP
            // 
            this.picAPIWVP.ErrorImage = null;
            this.picAPIWVP.Image = ((System.Drawing.Image)(resources.GetObject("picAPIWVP.Image")));
            this.picAPIWVP.InitialImage = null;
            this.picAPIWVP.Location = new System.Drawing.Point(193, 95);
            this.picAPIWVP.Name = "picAPIWVP";
            this.picAPIWVP.Size = new System.Drawing.Size(19, 19);
            this.picAPIWVP.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picAPIWVP.TabIndex = 12;
            this.picAPIWVP.TabStop = false;
            this.picAPIWVP.Visible = false;
            // 
            // picRubyDictationModel
            // 
            this.picRubyDictationModel.ErrorImage = null;
            this.picRubyDictationModel.Image = ((System.Drawing.Image)(resources.GetObject("picRubyDictationModel.Image")));
            this.picRubyDictationModel.InitialImage = null;
            this.picRubyDictationModel.Location = new System.Drawing.Point(193, 145);
            this.picRubyDictationModel.Name = "picRubyDictationModel";
            this.picRubyDictationModel.Size = new System.Drawing.Size(19, 19);
            this.picRubyDictationModel.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picRubyDictationModel.TabIndex = 10;
            this.picRubyDictationModel.TabStop = false;
            this.picRubyDictationModel.Visible = false;
            // 
            // picVoiceConverter
            // 
            this.picVoiceConverter.ErrorImage = null;
            this.picVoiceConverter.Image = ((System.Drawing.Image)(resources.GetObject("picVoiceConverter.Image")));
            this.picVoiceConverter.InitialImage = null;
            this.picVoiceConverter.Location = new System.Drawing.Point(193, 45);
            this.picVoiceConverter.Name = "picVoiceConverter";
            this.picVoiceConverter.Size = new System.Drawing.Size(19, 19);
            this.picVoiceConverter.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picVoiceConverter.TabIndex = 11;
            this.picVoiceConverter.TabStop = false;
            this.picVoiceConverter.Visible = false;
            // 
            // picRubyDictation
            // 
            this.picRubyDictation.ErrorImage = null;
            this.picRubyDictation.Image = ((System.Drawing.Image)(resources.GetObject("picRubyDictation.Image")));
            this.picRubyDictation.InitialImage = null;
            this.picRubyDictation.Location = new System.Drawing.Point(193, 120);
            this.picRubyDictation.Name = "picRubyDictation";
            this.picRubyDictation.Size = new System.Drawing.Size(19, 19);
            this.picRubyDictation.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picRubyDictation.TabIndex = 9;
            this.picRubyDictation.TabStop = false;
            this.picRubyDictation.Visible = false;
            // 
            // btnRefresh
            // 
            this.btnRefresh.Location = new System.Drawing.Point(70, 200);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(58, 23);
            this.btnRefresh.TabIndex = 8;
            this.btnRefresh.Text = "再読込";
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.BtnRefresh_Click);
            // 
            // btnExit
            // 
            this.btnExit.Location = new System.Drawing.Point(164, 291);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(75, 23);
            this.btnExit.TabIndex = 9;
            this.btnExit.Text = "終了";
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new System.EventHandler(this.BtnExit_Click);
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.ForeColor = System.Drawing.Color.Red;
            this.lblMessage.Location = new System.Drawing.Point(37, 266);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(161, 12);
            this.lblMessage.TabIndex = 10;
            this.lblMessage.Text = "別のプログラムが使用しています。";
            this.lblMessage.Visible = false;
            // 
            // picMessage
            // 
            this.picMessage.ErrorImage = null;
            this.picMessage.Image = ((System.Drawing.Image)(resources.GetObject("picMessage.Image")));
            this.picMessage.InitialImage = null;
            this.picMessage.Location = new System.Drawing.Point(15, 262);
            this.picMessage.Name = "picMessage";
            this.picMessage.Size = new System.Drawing.Size(19, 19);
            this.picMessage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picMessage.TabIndex = 15;
            this.picMessage.TabStop = false;
            this.picMessage.Visible = false;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.WorkerSupportsCancellation = true;
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(251, 326);
            this.Controls.Add(this.picMessage);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.menuStrip1);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RS-100 ポート番号変更ツール";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmMain_FormClosing);
            this.Load += new System.EventHandler(this.Load_frmMain);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picOperatorSoft)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picWebSocket)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picAPICTI)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picAPIWVP)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picRubyDictationModel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picVoiceConverter)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picRubyDictation)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picMessage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox txtRubyDictation;
        private System.Windows.Forms.TextBox txtRubyDictationModel;
        private System.Windows.Forms.TextBox txtVoiceConverter;
        private System.Windows.Forms.TextBox txtAPIWVP;
        private System.Windows.Forms.TextBox txtAPICTI;
        private System.Windows.Forms.TextBox txtWebSocket;
        private System.Windows.Forms.Label lblRubyDictation;
        private System.Windows.Forms.Label lblRubyDictationModel;
        private System.Windows.Forms.Label lblAPIWVP;
        private System.Windows.Forms.Label lblAPICTI;
        private System.Windows.Forms.Label lblWebSocket;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.ToolStripMenuItem ToolSMI_Help;
        private System.Windows.Forms.ToolStripMenuItem ToolSMI_VersionInfo;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.Button btnReset;
        private System.Windows.Forms.Label lblVoiceConverter;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.PictureBox picWebSocket;
        private System.Windows.Forms.PictureBox picAPICTI;
        private System.Windows.Forms.PictureBox picAPIWVP;
        private System.Windows.Forms.PictureBox picVoiceConverter;
        private System.Windows.Forms.PictureBox picRubyDictationModel;
        private System.Windows.Forms.PictureBox picRubyDictation;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.PictureBox picMessage;
        private System.Windows.Forms.PictureBox picOperatorSoft;
        private System.Windows.Forms.TextBox txtOperatorSoft;
        private System.Windows.Forms.Label lblOperatorSoft;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
    }
}
