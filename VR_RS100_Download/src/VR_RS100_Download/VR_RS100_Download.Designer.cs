namespace VR_RS100_Download
{
    partial class VR_RS100_Download
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VR_RS100_Download));
            this.timerChangeSetting = new System.Windows.Forms.Timer(this.components);
            this.timerSuppressSleep = new System.Windows.Forms.Timer(this.components);
            this.timerAppExit = new System.Windows.Forms.Timer(this.components);
            this.timerRunCounter = new System.Windows.Forms.Timer(this.components);
            this.labelExtensionNumber = new System.Windows.Forms.Label();
            this.textBoxExtensionNumber = new System.Windows.Forms.TextBox();
            this.labelExtensionName = new System.Windows.Forms.Label();
            this.textBoxExtensionName = new System.Windows.Forms.TextBox();
            this.labelCooperation = new System.Windows.Forms.Label();
            this.textBoxCooperation = new System.Windows.Forms.TextBox();
            this.labelStartDate = new System.Windows.Forms.Label();
            this.textBoxStartDate = new System.Windows.Forms.TextBox();
            this.labelIpAddress = new System.Windows.Forms.Label();
            this.textBoxIpAddress = new System.Windows.Forms.TextBox();
            this.labelPort = new System.Windows.Forms.Label();
            this.textBoxPort = new System.Windows.Forms.TextBox();
            this.labelUserName = new System.Windows.Forms.Label();
            this.textBoxUserName = new System.Windows.Forms.TextBox();
            this.labelPath = new System.Windows.Forms.Label();
            this.textBoxPath = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // timerChangeSetting
            // 
            this.timerChangeSetting.Interval = 1000;
            this.timerChangeSetting.Tick += new System.EventHandler(this.timerChangeSetting_Tick);
            // 
            // timerSuppressSleep
            // 
            this.timerSuppressSleep.Interval = 1000;
            this.timerSuppressSleep.Tick += new System.EventHandler(this.timerSuppressSleep_Tick);
            // 
            // timerAppExit
            // 
            this.timerAppExit.Interval = 1000;
            this.timerAppExit.Tick += new System.EventHandler(this.timerAppExit_Tick);
            // 
            // timerRunCounter
            // 
            this.timerRunCounter.Interval = 1000;
            this.timerRunCounter.Tick += new System.EventHandler(this.timerRunCounter_Tick);
            // 
            // labelExtensionNumber
            // 
            this.labelExtensionNumber.AutoSize = true;
            this.labelExtensionNumber.Location = new System.Drawing.Point(15, 19);
            this.labelExtensionNumber.Name = "labelExtensionNumber";
            this.labelExtensionNumber.Size = new System.Drawing.Size(53, 12);
            this.labelExtensionNumber.TabIndex = 0;
            this.labelExtensionNumber.Text = "内線番号";
            // 
            // textBoxExtensionNumber
            // 
            this.textBoxExtensionNumber.BackColor = System.Drawing.SystemColors.Window;
            this.textBoxExtensionNumber.Location = new System.Drawing.Point(108, 16);
            this.textBoxExtensionNumber.Name = "textBoxExtensionNumber";
            this.textBoxExtensionNumber.ReadOnly = true;
            this.textBoxExtensionNumber.Size = new System.Drawing.Size(282, 19);
            this.textBoxExtensionNumber.TabIndex = 1;
            this.textBoxExtensionNumber.TabStop = false;
            // 
            // labelExtensionName
            // 
            this.labelExtensionName.AutoSize = true;
            this.labelExtensionName.Location = new System.Drawing.Point(15, 44);
            this.labelExtensionName.Name = "labelExtensionName";
            this.labelExtensionName.Size = new System.Drawing.Size(41, 12);
            this.labelExtensionName.TabIndex = 2;
            this.labelExtensionName.Text = "内線名";
            // 
            // textBoxExtensionName
            // 
            this.textBoxExtensionName.BackColor = System.Drawing.SystemColors.Window;
            this.textBoxExtensionName.Location = new System.Drawing.Point(108, 41);
            this.textBoxExtensionName.Name = "textBoxExtensionName";
            this.textBoxExtensionName.ReadOnly = true;
            this.textBoxExtensionName.Size = new System.Drawing.Size(282, 19);
            this.textBoxExtensionName.TabIndex = 3;
            this.textBoxExtensionName.TabStop = false;
            // 
            // labelCooperation
            // 
            this.labelCooperation.AutoSize = true;
            this.labelCooperation.Location = new System.Drawing.Point(15, 69);
            this.labelCooperation.Name = "labelCooperation";
            this.labelCooperation.Size = new System.Drawing.Size(29, 12);
            this.labelCooperation.TabIndex = 4;
            this.labelCooperation.Text = "連携";
            // 
            // textBoxCooperation
            // 
            this.textBoxCooperation.BackColor = System.Drawing.SystemColors.Window;
            this.textBoxCooperation.Location = new System.Drawing.Point(108, 66);
            this.textBoxCooperation.Name = "textBoxCooperation";
            this.textBoxCooperation.ReadOnly = true;
            this.textBoxCooperation.Size = new System.Drawing.Size(282, 19);
            this.textBoxCooperation.TabIndex = 5;
            this.textBoxCooperation.TabStop = false;
            // 
            // labelStartDate
            // 
            this.labelStartDate.AutoSize = true;
            this.labelStartDate.Location = new System.Drawing.Point(15, 94);
            this.labelStartDate.Name = "labelStartDate";
            this.labelStartDate.Size = new System.Drawing.Size(89, 12);
            this.labelStartDate.TabIndex = 6;
            this.labelStartDate.Text = "取得対象開始日";
            // 
            // textBoxStartDate
            // 
            this.textBoxStartDate.BackColor = System.Drawing.SystemColors.Window;
            this.textBoxStartDate.Location = new System.Drawing.Point(108, 91);
            this.textBoxStartDate.Name = "textBoxStartDate";
            this.textBoxStartDate.ReadOnly = true;
            this.textBoxStartDate.Size = new System.Drawing.Size(141, 19);
            this.textBoxStartDate.TabIndex = 7;
            this.textBoxStartDate.TabStop = false;
            // 
            // labelIpAddress
            // 
            this.labelIpAddress.AutoSize = true;
            this.labelIpAddress.Location = new System.Drawing.Point(15, 119);
            this.labelIpAddress.Name = "labelIpAddress";
            this.labelIpAddress.Size = new System.Drawing.Size(51, 12);
            this.labelIpAddress.TabIndex = 8;
            this.labelIpAddress.Text = "IPアドレス";
            // 
            // textBoxIpAddress
            // 
            this.textBoxIpAddress.BackColor = System.Drawing.SystemColors.Window;
            this.textBoxIpAddress.Location = new System.Drawing.Point(108, 116);
            this.textBoxIpAddress.Name = "textBoxIpAddress";
            this.textBoxIpAddress.ReadOnly = true;
            this.textBoxIpAddress.Size = new System.Drawing.Size(282, 19);
            this.textBoxIpAddress.TabIndex = 9;
            this.textBoxIpAddress.TabStop = false;
            // 
            // labelPort
            // 
            this.labelPort.AutoSize = true;
            this.labelPort.Location = new System.Drawing.Point(15, 144);
            this.labelPort.Name = "labelPort";
            this.labelPort.Size = new System.Drawing.Size(57, 12);
            this.labelPort.TabIndex = 10;
            this.labelPort.Text = "ポート番号";
            // 
            // textBoxPort
            // 
            this.textBoxPort.BackColor = System.Drawing.SystemColors.Window;
            this.textBoxPort.Location = new System.Drawing.Point(108, 141);
            this.textBoxPort.Name = "textBoxPort";
            this.textBoxPort.ReadOnly = true;
            this.textBoxPort.Size = new System.Drawing.Size(141, 19);
            this.textBoxPort.TabIndex = 11;
            this.textBoxPort.TabStop = false;
            // 
            // labelUserName
            // 
            this.labelUserName.AutoSize = true;
            this.labelUserName.Location = new System.Drawing.Point(15, 169);
            this.labelUserName.Name = "labelUserName";
            this.labelUserName.Size = new System.Drawing.Size(57, 12);
            this.labelUserName.TabIndex = 12;
            this.labelUserName.Text = "ユーザー名";
            // 
            // textBoxUserName
            // 
            this.textBoxUserName.BackColor = System.Drawing.SystemColors.Window;
            this.textBoxUserName.Location = new System.Drawing.Point(108, 166);
            this.textBoxUserName.Name = "textBoxUserName";
            this.textBoxUserName.ReadOnly = true;
            this.textBoxUserName.Size = new System.Drawing.Size(282, 19);
            this.textBoxUserName.TabIndex = 13;
            this.textBoxUserName.TabStop = false;
            // 
            // labelPath
            // 
            this.labelPath.AutoSize = true;
            this.labelPath.Location = new System.Drawing.Point(15, 119);
            this.labelPath.Name = "labelPath";
            this.labelPath.Size = new System.Drawing.Size(40, 12);
            this.labelPath.TabIndex = 14;
            this.labelPath.Text = "フォルダ";
            // 
            // textBoxPath
            // 
            this.textBoxPath.BackColor = System.Drawing.SystemColors.Window;
            this.textBoxPath.Location = new System.Drawing.Point(108, 116);
            this.textBoxPath.Name = "textBoxPath";
            this.textBoxPath.ReadOnly = true;
            this.textBoxPath.Size = new System.Drawing.Size(282, 19);
            this.textBoxPath.TabIndex = 15;
            this.textBoxPath.TabStop = false;
            // 
            // VR_RS100_Download
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(404, 201);
            this.Controls.Add(this.textBoxPath);
            this.Controls.Add(this.labelPath);
            this.Controls.Add(this.textBoxUserName);
            this.Controls.Add(this.labelUserName);
            this.Controls.Add(this.textBoxPort);
            this.Controls.Add(this.labelPort);
            this.Controls.Add(this.textBoxIpAddress);
            this.Controls.Add(this.labelIpAddress);
            this.Controls.Add(this.textBoxStartDate);
            this.Controls.Add(this.labelStartDate);
            this.Controls.Add(this.textBoxCooperation);
            this.Controls.Add(this.labelCooperation);
            this.Controls.Add(this.textBoxExtensionName);
            this.Controls.Add(this.labelExtensionName);
            this.Controls.Add(this.textBoxExtensionNumber);
            this.Controls.Add(this.labelExtensionNumber);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.Name = "VR_RS100_Download";
            this.Text = "VR-RS100-Download";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.VR_RS100_Download_FormClosing);
            this.Load += new System.EventHandler(this.VR_RS100_Download_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Timer timerChangeSetting;
        private System.Windows.Forms.Timer timerSuppressSleep;
        private System.Windows.Forms.Timer timerAppExit;
        private System.Windows.Forms.Timer timerRunCounter;
        private System.Windows.Forms.Label labelExtensionNumber;
        private System.Windows.Forms.TextBox textBoxExtensionNumber;
        private System.Windows.Forms.Label labelExtensionName;
        private System.Windows.Forms.TextBox textBoxExtensionName;
        private System.Windows.Forms.Label labelCooperation;
        private System.Windows.Forms.TextBox textBoxCooperation;
        private System.Windows.Forms.Label labelStartDate;
        private System.Windows.Forms.TextBox textBoxStartDate;
        private System.Windows.Forms.Label labelIpAddress;
        private System.Windows.Forms.TextBox textBoxIpAddress;
        private System.Windows.Forms.Label labelPort;
        private System.Windows.Forms.TextBox textBoxPort;
        private System.Windows.Forms.Label labelUserName;
        private System.Windows.Forms.TextBox textBoxUserName;
        private System.Windows.Forms.Label labelPath;
        private System.Windows.Forms.TextBox textBoxPath;
    }
}
