namespace PMDEditor
{
	partial class RunExternPluginForm
	{
		public System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows フォーム デザイナで生成されたコード

		public void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtDllPath = new System.Windows.Forms.TextBox();
			this.btnOpen = new System.Windows.Forms.Button();
			this.pnlPlugin = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.chkRunBootTo = new System.Windows.Forms.CheckBox();
			this.btnRun = new System.Windows.Forms.Button();
			this.cmbPlugins = new System.Windows.Forms.ComboBox();
			this.pnlPlugin.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(16, 23);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(31, 12);
			this.label1.TabIndex = 0;
			this.label1.Text = "DLL :";
			// 
			// txtDllPath
			// 
			this.txtDllPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.txtDllPath.Location = new System.Drawing.Point(53, 20);
			this.txtDllPath.Name = "txtDllPath";
			this.txtDllPath.Size = new System.Drawing.Size(331, 19);
			this.txtDllPath.TabIndex = 1;
			this.txtDllPath.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtDllPath_KeyDown);
			// 
			// btnOpen
			// 
			this.btnOpen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOpen.Location = new System.Drawing.Point(390, 18);
			this.btnOpen.Name = "btnOpen";
			this.btnOpen.Size = new System.Drawing.Size(25, 23);
			this.btnOpen.TabIndex = 2;
			this.btnOpen.Text = "..";
			this.btnOpen.UseVisualStyleBackColor = true;
			this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
			// 
			// pnlPlugin
			// 
			this.pnlPlugin.Controls.Add(this.label2);
			this.pnlPlugin.Controls.Add(this.chkRunBootTo);
			this.pnlPlugin.Controls.Add(this.btnRun);
			this.pnlPlugin.Controls.Add(this.cmbPlugins);
			this.pnlPlugin.Location = new System.Drawing.Point(12, 49);
			this.pnlPlugin.Name = "pnlPlugin";
			this.pnlPlugin.Size = new System.Drawing.Size(413, 70);
			this.pnlPlugin.TabIndex = 3;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(4, 15);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(158, 12);
			this.label2.TabIndex = 3;
			this.label2.Text = "対象プラグイン(メニュー登録名) :";
			// 
			// chkRunBootTo
			// 
			this.chkRunBootTo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.chkRunBootTo.AutoSize = true;
			this.chkRunBootTo.Checked = true;
			this.chkRunBootTo.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkRunBootTo.Location = new System.Drawing.Point(333, 11);
			this.chkRunBootTo.Name = "chkRunBootTo";
			this.chkRunBootTo.Size = new System.Drawing.Size(70, 16);
			this.chkRunBootTo.TabIndex = 2;
			this.chkRunBootTo.Text = "boot継続";
			this.chkRunBootTo.UseVisualStyleBackColor = true;
			// 
			// btnRun
			// 
			this.btnRun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnRun.Location = new System.Drawing.Point(333, 33);
			this.btnRun.Name = "btnRun";
			this.btnRun.Size = new System.Drawing.Size(70, 23);
			this.btnRun.TabIndex = 1;
			this.btnRun.Text = "実行";
			this.btnRun.UseVisualStyleBackColor = true;
			this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
			// 
			// cmbPlugins
			// 
			this.cmbPlugins.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.cmbPlugins.FormattingEnabled = true;
			this.cmbPlugins.Location = new System.Drawing.Point(9, 35);
			this.cmbPlugins.Name = "cmbPlugins";
			this.cmbPlugins.Size = new System.Drawing.Size(310, 20);
			this.cmbPlugins.TabIndex = 0;
			// 
			// RunExternPluginForm
			// 
			this.AllowDrop = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(427, 120);
			this.Controls.Add(this.pnlPlugin);
			this.Controls.Add(this.btnOpen);
			this.Controls.Add(this.txtDllPath);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RunExternPluginForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "外部プラグイン実行";
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.Event_DragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.Event_DragEnter);
			this.pnlPlugin.ResumeLayout(false);
			this.pnlPlugin.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		public System.Windows.Forms.Label label1;
		public System.Windows.Forms.TextBox txtDllPath;
		public System.Windows.Forms.Button btnOpen;
		public System.Windows.Forms.Panel pnlPlugin;
		public System.Windows.Forms.Button btnRun;
		public System.Windows.Forms.ComboBox cmbPlugins;
		public System.Windows.Forms.Label label2;
		public System.Windows.Forms.CheckBox chkRunBootTo;
	}
}
