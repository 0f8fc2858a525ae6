using LaunchPad.Properties;
namespace LaunchPad
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.appIconPictureBox = new System.Windows.Forms.PictureBox();
            this.appNameLabel = new System.Windows.Forms.Label();
            this.appVersionLabel = new System.Windows.Forms.Label();
            this.launchStatePanel = new System.Windows.Forms.Panel();
            this.launchStatusLabel = new System.Windows.Forms.Label();
            this.launchProgress = new System.Windows.Forms.ProgressBar();
            this.versionListBox = new System.Windows.Forms.ListBox();
            this.versionPanel = new System.Windows.Forms.Panel();
            this.chooseVersionButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.horizDivider = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.appIconPictureBox)).BeginInit();
            this.launchStatePanel.SuspendLayout();
            this.versionPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // appIconPictureBox
            // 
            this.appIconPictureBox.BackColor = System.Drawing.Color.White;
            this.appIconPictureBox.InitialImage = null;
            this.appIconPictureBox.Location = new System.Drawing.Point(3, 3);
            this.appIconPictureBox.Name = "appIconPictureBox";
            this.appIconPictureBox.Size = new System.Drawing.Size(48, 48);
            this.appIconPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.appIconPictureBox.TabIndex = 0;
            this.appIconPictureBox.TabStop = false;
            // 
            // appNameLabel
            // 
            this.appNameLabel.AutoSize = true;
            this.appNameLabel.BackColor = System.Drawing.Color.White;
            this.appNameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.appNameLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.appNameLabel.Location = new System.Drawing.Point(54, 7);
            this.appNameLabel.Name = "appNameLabel";
            this.appNameLabel.Size = new System.Drawing.Size(188, 24);
            this.appNameLabel.TabIndex = 1;
            this.appNameLabel.Text = "Unknown Application";
            // 
            // appVersionLabel
            // 
            this.appVersionLabel.AutoSize = true;
            this.appVersionLabel.BackColor = System.Drawing.Color.White;
            this.appVersionLabel.ForeColor = System.Drawing.Color.DimGray;
            this.appVersionLabel.Location = new System.Drawing.Point(55, 32);
            this.appVersionLabel.Name = "appVersionLabel";
            this.appVersionLabel.Size = new System.Drawing.Size(91, 13);
            this.appVersionLabel.TabIndex = 2;
            this.appVersionLabel.Text = "Unknown Version";
            // 
            // launchStatePanel
            // 
            this.launchStatePanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.launchStatePanel.Controls.Add(this.launchStatusLabel);
            this.launchStatePanel.Controls.Add(this.launchProgress);
            this.launchStatePanel.Location = new System.Drawing.Point(12, 68);
            this.launchStatePanel.Name = "launchStatePanel";
            this.launchStatePanel.Size = new System.Drawing.Size(297, 79);
            this.launchStatePanel.TabIndex = 6;
            this.launchStatePanel.Visible = false;
            // 
            // launchStatusLabel
            // 
            this.launchStatusLabel.AutoSize = true;
            this.launchStatusLabel.Location = new System.Drawing.Point(0, 0);
            this.launchStatusLabel.Name = "launchStatusLabel";
            this.launchStatusLabel.Size = new System.Drawing.Size(103, 13);
            this.launchStatusLabel.TabIndex = 6;
            this.launchStatusLabel.Text = "Preparing Download";
            // 
            // launchProgress
            // 
            this.launchProgress.Location = new System.Drawing.Point(0, 16);
            this.launchProgress.Name = "launchProgress";
            this.launchProgress.Size = new System.Drawing.Size(297, 23);
            this.launchProgress.TabIndex = 5;
            // 
            // versionListBox
            // 
            this.versionListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.versionListBox.FormattingEnabled = true;
            this.versionListBox.Location = new System.Drawing.Point(0, 16);
            this.versionListBox.Name = "versionListBox";
            this.versionListBox.Size = new System.Drawing.Size(297, 147);
            this.versionListBox.TabIndex = 7;
            this.versionListBox.SelectedIndexChanged += new System.EventHandler(this.versionListBox_SelectedIndexChanged);
            this.versionListBox.DoubleClick += new System.EventHandler(this.versionListBox_DoubleClick);
            // 
            // versionPanel
            // 
            this.versionPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.versionPanel.Controls.Add(this.chooseVersionButton);
            this.versionPanel.Controls.Add(this.label1);
            this.versionPanel.Controls.Add(this.versionListBox);
            this.versionPanel.Location = new System.Drawing.Point(12, 68);
            this.versionPanel.Name = "versionPanel";
            this.versionPanel.Size = new System.Drawing.Size(297, 203);
            this.versionPanel.TabIndex = 8;
            this.versionPanel.Visible = false;
            // 
            // chooseVersionButton
            // 
            this.chooseVersionButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.chooseVersionButton.Enabled = false;
            this.chooseVersionButton.Location = new System.Drawing.Point(222, 180);
            this.chooseVersionButton.Name = "chooseVersionButton";
            this.chooseVersionButton.Size = new System.Drawing.Size(75, 23);
            this.chooseVersionButton.TabIndex = 8;
            this.chooseVersionButton.Text = "Launch";
            this.chooseVersionButton.UseVisualStyleBackColor = true;
            this.chooseVersionButton.Click += new System.EventHandler(this.chooseVersionButton_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(116, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Select a version to run:";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.appNameLabel);
            this.panel1.Controls.Add(this.appIconPictureBox);
            this.panel1.Controls.Add(this.appVersionLabel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(321, 57);
            this.panel1.TabIndex = 9;
            // 
            // horizDivider
            // 
            this.horizDivider.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.horizDivider.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.horizDivider.Location = new System.Drawing.Point(0, 56);
            this.horizDivider.Name = "horizDivider";
            this.horizDivider.Size = new System.Drawing.Size(321, 1);
            this.horizDivider.TabIndex = 10;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(321, 283);
            this.Controls.Add(this.horizDivider);
            this.Controls.Add(this.launchStatePanel);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.versionPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Fensania Application Launcher";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.appIconPictureBox)).EndInit();
            this.launchStatePanel.ResumeLayout(false);
            this.launchStatePanel.PerformLayout();
            this.versionPanel.ResumeLayout(false);
            this.versionPanel.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox appIconPictureBox;
        private System.Windows.Forms.Label appNameLabel;
        private System.Windows.Forms.Label appVersionLabel;
        private System.Windows.Forms.Panel launchStatePanel;
        private System.Windows.Forms.Label launchStatusLabel;
        private System.Windows.Forms.ProgressBar launchProgress;
        private System.Windows.Forms.ListBox versionListBox;
        private System.Windows.Forms.Panel versionPanel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button chooseVersionButton;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label horizDivider;
    }
}
