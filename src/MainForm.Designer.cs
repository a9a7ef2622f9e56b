namespace EltaRia
{
    partial class MainForm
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.LbTitle = new System.Windows.Forms.Label();
            this.tip = new System.Windows.Forms.ToolTip(this.components);
            this.LbAppVersion = new System.Windows.Forms.Label();
            this.BtClose = new System.Windows.Forms.Button();
            this.BtHide = new System.Windows.Forms.Button();
            this.PnBody = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.Tblog = new System.Windows.Forms.TextBox();
            this.gbControl = new System.Windows.Forms.GroupBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.开始ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.restartStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.退出ToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.打印管理ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.开机启动项ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.打印组件选项ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.打印首选项ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.刷新打印机ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.打印日志ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.系统配置ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.帮助ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.版本检测ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.检索打印助手ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.开机启动ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.关于我们ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.NiMain = new System.Windows.Forms.NotifyIcon(this.components);
            this.cmsControl = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ShowMainToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.退出ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.PnMain = new System.Windows.Forms.Panel();
            this.PnBotton = new System.Windows.Forms.Panel();
            this.picIcon = new System.Windows.Forms.PictureBox();
            this.PnBody.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.cmsControl.SuspendLayout();
            this.PnMain.SuspendLayout();
            this.PnBotton.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // LbTitle
            // 
            this.LbTitle.AutoSize = true;
            this.LbTitle.Font = new System.Drawing.Font("微软雅黑", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.LbTitle.ForeColor = System.Drawing.Color.Black;
            this.LbTitle.Location = new System.Drawing.Point(71, 35);
            this.LbTitle.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.LbTitle.Name = "LbTitle";
            this.LbTitle.Size = new System.Drawing.Size(126, 25);
            this.LbTitle.TabIndex = 18;
            this.LbTitle.Text = "打印服务助手";
            // 
            // LbAppVersion
            // 
            this.LbAppVersion.ForeColor = System.Drawing.Color.Gray;
            this.LbAppVersion.Location = new System.Drawing.Point(262, 5);
            this.LbAppVersion.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.LbAppVersion.Name = "LbAppVersion";
            this.LbAppVersion.Size = new System.Drawing.Size(133, 20);
            this.LbAppVersion.TabIndex = 0;
            this.LbAppVersion.Text = "当前版本：1.0.0.1";
            this.LbAppVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.tip.SetToolTip(this.LbAppVersion, "当前软件版本");
            // 
            // BtClose
            // 
            this.BtClose.BackgroundImage = global::EltaRia.Properties.Resources.icon_close_dark;
            this.BtClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.BtClose.FlatAppearance.BorderSize = 0;
            this.BtClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtClose.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.BtClose.ForeColor = System.Drawing.SystemColors.Control;
            this.BtClose.Location = new System.Drawing.Point(374, 4);
            this.BtClose.Margin = new System.Windows.Forms.Padding(6);
            this.BtClose.Name = "BtClose";
            this.BtClose.Size = new System.Drawing.Size(20, 20);
            this.BtClose.TabIndex = 23;
            this.tip.SetToolTip(this.BtClose, "关闭");
            this.BtClose.UseVisualStyleBackColor = true;
            this.BtClose.Click += new System.EventHandler(this.BtClose_Click);
            // 
            // BtHide
            // 
            this.BtHide.BackgroundImage = global::EltaRia.Properties.Resources.icon_minus_dark;
            this.BtHide.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.BtHide.FlatAppearance.BorderSize = 0;
            this.BtHide.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtHide.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.BtHide.ForeColor = System.Drawing.SystemColors.Control;
            this.BtHide.Location = new System.Drawing.Point(347, 3);
            this.BtHide.Margin = new System.Windows.Forms.Padding(6);
            this.BtHide.Name = "BtHide";
            this.BtHide.Size = new System.Drawing.Size(20, 20);
            this.BtHide.TabIndex = 19;
            this.tip.SetToolTip(this.BtHide, "最小化");
            this.BtHide.UseVisualStyleBackColor = true;
            this.BtHide.Click += new System.EventHandler(this.BtHide_Click);
            // 
            // PnBody
            // 
            this.PnBody.BackColor = System.Drawing.SystemColors.Window;
            this.PnBody.Controls.Add(this.groupBox1);
            this.PnBody.Controls.Add(this.gbControl);
            this.PnBody.Controls.Add(this.menuStrip1);
            this.PnBody.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PnBody.Location = new System.Drawing.Point(0, 0);
            this.PnBody.Margin = new System.Windows.Forms.Padding(6);
            this.PnBody.Name = "PnBody";
            this.PnBody.Size = new System.Drawing.Size(402, 431);
            this.PnBody.TabIndex = 21;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.Tblog);
            this.groupBox1.Location = new System.Drawing.Point(8, 254);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(382, 139);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "日志输出";
            // 
            // Tblog
            // 
            this.Tblog.Location = new System.Drawing.Point(5, 13);
            this.Tblog.Margin = new System.Windows.Forms.Padding(6);
            this.Tblog.Multiline = true;
            this.Tblog.Name = "Tblog";
            this.Tblog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.Tblog.Size = new System.Drawing.Size(371, 123);
            this.Tblog.TabIndex = 7;
            // 
            // gbControl
            // 
            this.gbControl.BackColor = System.Drawing.SystemColors.Window;
            this.gbControl.Location = new System.Drawing.Point(10, 29);
            this.gbControl.Name = "gbControl";
            this.gbControl.Size = new System.Drawing.Size(380, 221);
            this.gbControl.TabIndex = 0;
            this.gbControl.TabStop = false;
            this.gbControl.Text = "平台组件";
            // 
            // menuStrip1
            // 
            this.menuStrip1.BackColor = System.Drawing.SystemColors.Menu;
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.开始ToolStripMenuItem,
            this.打印管理ToolStripMenuItem,
            this.帮助ToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(402, 25);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // 开始ToolStripMenuItem
            // 
            this.开始ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.restartStripMenuItem,
            this.退出ToolStripMenuItem1});
            this.开始ToolStripMenuItem.Name = "开始ToolStripMenuItem";
            this.开始ToolStripMenuItem.Overflow = System.Windows.Forms.ToolStripItemOverflow.AsNeeded;
            this.开始ToolStripMenuItem.Size = new System.Drawing.Size(44, 21);
            this.开始ToolStripMenuItem.Text = "开始";
            // 
            // restartStripMenuItem
            // 
            this.restartStripMenuItem.Name = "restartStripMenuItem";
            this.restartStripMenuItem.Size = new System.Drawing.Size(100, 22);
            this.restartStripMenuItem.Text = "重启";
            this.restartStripMenuItem.Click += new System.EventHandler(this.RestartStripMenuItem_Click);
            // 
            // 退出ToolStripMenuItem1
            // 
            this.退出ToolStripMenuItem1.Name = "退出ToolStripMenuItem1";
            this.退出ToolStripMenuItem1.Size = new System.Drawing.Size(100, 22);
            this.退出ToolStripMenuItem1.Text = "退出";
            this.退出ToolStripMenuItem1.Click += new System.EventHandler(this.退出ToolStripMenuItem_Click);
            // 
            // 打印管理ToolStripMenuItem
            // 
            this.打印管理ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.开机启动项ToolStripMenuItem,
            this.打印组件选项ToolStripMenuItem,
            this.打印首选项ToolStripMenuItem,
            this.刷新打印机ToolStripMenuItem,
            this.打印日志ToolStripMenuItem,
            this.系统配置ToolStripMenuItem});
            this.打印管理ToolStripMenuItem.Name = "打印管理ToolStripMenuItem";
            this.打印管理ToolStripMenuItem.Size = new System.Drawing.Size(68, 21);
            this.打印管理ToolStripMenuItem.Text = "打印管理";
            // 
            // 开机启动项ToolStripMenuItem
            // 
            this.开机启动项ToolStripMenuItem.Name = "开机启动项ToolStripMenuItem";
            this.开机启动项ToolStripMenuItem.Size = new System.Drawing.Size(136, 22);
            this.开机启动项ToolStripMenuItem.Text = "开机启动项";
            this.开机启动项ToolStripMenuItem.DropDownOpening += new System.EventHandler(this.开机启动项ToolStripMenuItem_DropDownOpening);
            // 
            // 打印组件选项ToolStripMenuItem
            // 
            this.打印组件选项ToolStripMenuItem.Name = "打印组件选项ToolStripMenuItem";
            this.打印组件选项ToolStripMenuItem.Size = new System.Drawing.Size(136, 22);
            this.打印组件选项ToolStripMenuItem.Text = "打印机配置";
            // 
            // 打印首选项ToolStripMenuItem
            // 
            this.打印首选项ToolStripMenuItem.Name = "打印首选项ToolStripMenuItem";
            this.打印首选项ToolStripMenuItem.Size = new System.Drawing.Size(136, 22);
            this.打印首选项ToolStripMenuItem.Text = "打印首选项";
            // 
            // 刷新打印机ToolStripMenuItem
            // 
            this.刷新打印机ToolStripMenuItem.Name = "刷新打印机ToolStripMenuItem";
            this.刷新打印机ToolStripMenuItem.Size = new System.Drawing.Size(136, 22);
            this.刷新打印机ToolStripMenuItem.Text = "刷新打印机";
            this.刷新打印机ToolStripMenuItem.Click += new System.EventHandler(this.刷新打印机ToolStripMenuItem_Click);
            // 
            // 打印日志ToolStripMenuItem
            // 
            this.打印日志ToolStripMenuItem.Name = "打印日志ToolStripMenuItem";
            this.打印日志ToolStripMenuItem.Size = new System.Drawing.Size(136, 22);
            this.打印日志ToolStripMenuItem.Text = "打印日志";
            // 
            // 系统配置ToolStripMenuItem
            // 
            this.系统配置ToolStripMenuItem.Name = "系统配置ToolStripMenuItem";
            this.系统配置ToolStripMenuItem.Size = new System.Drawing.Size(136, 22);
            this.系统配置ToolStripMenuItem.Text = "系统配置";
            this.系统配置ToolStripMenuItem.Click += new System.EventHandler(this.系统配置ToolStripMenuItem_Click);
            // 
            // 帮助ToolStripMenuItem
            // 
            this.帮助ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.版本检测ToolStripMenuItem,
            this.检索打印助手ToolStripMenuItem,
            this.开机启动ToolStripMenuItem,
            this.toolStripMenuItem3,
            this.关于我们ToolStripMenuItem});
            this.帮助ToolStripMenuItem.Name = "帮助ToolStripMenuItem";
            this.帮助ToolStripMenuItem.Size = new System.Drawing.Size(44, 21);
            this.帮助ToolStripMenuItem.Text = "帮助";
            // 
            // 版本检测ToolStripMenuItem
            // 
            this.版本检测ToolStripMenuItem.Name = "版本检测ToolStripMenuItem";
            this.版本检测ToolStripMenuItem.Size = new System.Drawing.Size(148, 22);
            this.版本检测ToolStripMenuItem.Text = "版本检测";
            this.版本检测ToolStripMenuItem.Click += new System.EventHandler(this.版本检测ToolStripMenuItem_Click);
            // 
            // 检索打印助手ToolStripMenuItem
            // 
            this.检索打印助手ToolStripMenuItem.Name = "检索打印助手ToolStripMenuItem";
            this.检索打印助手ToolStripMenuItem.Size = new System.Drawing.Size(148, 22);
            this.检索打印助手ToolStripMenuItem.Text = "检索打印助手";
            this.检索打印助手ToolStripMenuItem.Click += new System.EventHandler(this.检索打印助手ToolStripMenuItem_Click);
            // 
            // 开机启动ToolStripMenuItem
            // 
            this.开机启动ToolStripMenuItem.Name = "开机启动ToolStripMenuItem";
            this.开机启动ToolStripMenuItem.Size = new System.Drawing.Size(148, 22);
            this.开机启动ToolStripMenuItem.Text = "加入开机启动";
            this.开机启动ToolStripMenuItem.Click += new System.EventHandler(this.开机启动ToolStripMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(148, 22);
            this.toolStripMenuItem3.Text = "查看日志";
            this.toolStripMenuItem3.Click += new System.EventHandler(this.toolStripMenuItem3_Click);
            // 
            // 关于我们ToolStripMenuItem
            // 
            this.关于我们ToolStripMenuItem.Name = "关于我们ToolStripMenuItem";
            this.关于我们ToolStripMenuItem.Size = new System.Drawing.Size(148, 22);
            this.关于我们ToolStripMenuItem.Text = "关于我们";
            this.关于我们ToolStripMenuItem.Click += new System.EventHandler(this.关于我们ToolStripMenuItem_Click);
            // 
            // NiMain
            // 
            this.NiMain.ContextMenuStrip = this.cmsControl;
            this.NiMain.Icon = ((System.Drawing.Icon)(resources.GetObject("NiMain.Icon")));
            this.NiMain.Text = "万里牛打印助手";
            this.NiMain.Visible = true;
            this.NiMain.DoubleClick += new System.EventHandler(this.NiMain_DoubleClick);
            this.NiMain.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.NiMain_MouseDoubleClick);
            // 
            // cmsControl
            // 
            this.cmsControl.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.cmsControl.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ShowMainToolStripMenuItem,
            this.toolStripSeparator2,
            this.toolStripMenuItem1,
            this.退出ToolStripMenuItem});
            this.cmsControl.Name = "CmsNiMain";
            this.cmsControl.Size = new System.Drawing.Size(137, 76);
            // 
            // ShowMainToolStripMenuItem
            // 
            this.ShowMainToolStripMenuItem.Name = "ShowMainToolStripMenuItem";
            this.ShowMainToolStripMenuItem.Size = new System.Drawing.Size(136, 22);
            this.ShowMainToolStripMenuItem.Text = "显示主界面";
            this.ShowMainToolStripMenuItem.Click += new System.EventHandler(this.ShowMainToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(133, 6);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(136, 22);
            this.toolStripMenuItem1.Text = "重启";
            this.toolStripMenuItem1.Click += new System.EventHandler(this.RestartStripMenuItem_Click);
            // 
            // 退出ToolStripMenuItem
            // 
            this.退出ToolStripMenuItem.Name = "退出ToolStripMenuItem";
            this.退出ToolStripMenuItem.Size = new System.Drawing.Size(136, 22);
            this.退出ToolStripMenuItem.Text = "退出";
            this.退出ToolStripMenuItem.Click += new System.EventHandler(this.退出ToolStripMenuItem_Click);
            // 
            // PnMain
            // 
            this.PnMain.Controls.Add(this.PnBotton);
            this.PnMain.Controls.Add(this.PnBody);
            this.PnMain.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.PnMain.Location = new System.Drawing.Point(0, 77);
            this.PnMain.Margin = new System.Windows.Forms.Padding(6);
            this.PnMain.Name = "PnMain";
            this.PnMain.Size = new System.Drawing.Size(402, 431);
            this.PnMain.TabIndex = 22;
            // 
            // PnBotton
            // 
            this.PnBotton.Controls.Add(this.LbAppVersion);
            this.PnBotton.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.PnBotton.Location = new System.Drawing.Point(0, 402);
            this.PnBotton.Margin = new System.Windows.Forms.Padding(6);
            this.PnBotton.Name = "PnBotton";
            this.PnBotton.Size = new System.Drawing.Size(402, 29);
            this.PnBotton.TabIndex = 22;
            // 
            // picIcon
            // 
            this.picIcon.Image = ((System.Drawing.Image)(resources.GetObject("picIcon.Image")));
            this.picIcon.Location = new System.Drawing.Point(11, 9);
            this.picIcon.Margin = new System.Windows.Forms.Padding(6);
            this.picIcon.Name = "picIcon";
            this.picIcon.Size = new System.Drawing.Size(60, 56);
            this.picIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picIcon.TabIndex = 17;
            this.picIcon.TabStop = false;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Border = 0;
            this.ClientSize = new System.Drawing.Size(402, 508);
            this.Controls.Add(this.BtClose);
            this.Controls.Add(this.PnMain);
            this.Controls.Add(this.BtHide);
            this.Controls.Add(this.LbTitle);
            this.Controls.Add(this.picIcon);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(12);
            this.MaximumSize = new System.Drawing.Size(402, 508);
            this.MinimumSize = new System.Drawing.Size(402, 508);
            this.Name = "MainForm";
            this.SetRoundRadius = 10;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MainForm";
            this.Activated += new System.EventHandler(this.MainForm_Activated);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.PnBody.ResumeLayout(false);
            this.PnBody.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.cmsControl.ResumeLayout(false);
            this.PnMain.ResumeLayout(false);
            this.PnBotton.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.PictureBox picIcon;
        private System.Windows.Forms.Label LbTitle;
        private System.Windows.Forms.Button BtHide;
        private System.Windows.Forms.ToolTip tip;
        private System.Windows.Forms.Panel PnBody;
        private System.Windows.Forms.NotifyIcon NiMain;
        private System.Windows.Forms.Panel PnMain;
        private System.Windows.Forms.Panel PnBotton;
        private System.Windows.Forms.Label LbAppVersion;
        private System.Windows.Forms.Button BtClose;
        private System.Windows.Forms.GroupBox gbControl;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem 开始ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 打印管理ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 开机启动项ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 打印首选项ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 打印日志ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 帮助ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 关于我们ToolStripMenuItem;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox Tblog;
        private System.Windows.Forms.ToolStripMenuItem 刷新打印机ToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip cmsControl;
        private System.Windows.Forms.ToolStripMenuItem ShowMainToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem 退出ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 退出ToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem restartStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem 版本检测ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 开机启动ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem 检索打印助手ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 系统配置ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 打印组件选项ToolStripMenuItem;
    }
}
