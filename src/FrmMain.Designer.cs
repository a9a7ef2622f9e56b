namespace EltaRia
{
    partial class FrmMain
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            this.pnMain = new System.Windows.Forms.Panel();
            this.pnDR = new System.Windows.Forms.Panel();
            this.pnDevices = new System.Windows.Forms.Panel();
            this.btnPrintLog = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.btnPrintRefresh = new System.Windows.Forms.Button();
            this.btnPrinterConfig = new System.Windows.Forms.Button();
            this.btnPrinterProperty = new System.Windows.Forms.Button();
            this.btnPrintJoinStart = new System.Windows.Forms.Button();
            this.pnMenu = new System.Windows.Forms.Panel();
            this.btnExits = new System.Windows.Forms.Button();
            this.btnRestart = new System.Windows.Forms.Button();
            this.pnMore = new System.Windows.Forms.Panel();
            this.btnSysConfig = new System.Windows.Forms.Button();
            this.btnAboutUs = new System.Windows.Forms.Button();
            this.btnSearchPlatConfig = new System.Windows.Forms.Button();
            this.btnJoinStartAppOn = new System.Windows.Forms.Button();
            this.btnLog = new System.Windows.Forms.Button();
            this.btnCheckSoft = new System.Windows.Forms.Button();
            this.pBMenu = new System.Windows.Forms.PictureBox();
            this.lbMenu = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lbLog = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.pnPrintPropertyMenu = new System.Windows.Forms.Panel();
            this.pnPrintJoinMenu = new System.Windows.Forms.Panel();
            this.pnPrintLogMenu = new System.Windows.Forms.Panel();
            this.pnPrintConfigMenu = new System.Windows.Forms.Panel();
            this.pnPrintPlat = new System.Windows.Forms.Panel();
            this.pBMore = new System.Windows.Forms.PictureBox();
            this.pBDevices = new System.Windows.Forms.PictureBox();
            this.lbMore = new System.Windows.Forms.Label();
            this.lbDevices = new System.Windows.Forms.Label();
            this.picClose = new System.Windows.Forms.PictureBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.ucContextMenu1 = new EltaRia.Utils.UCContextMenu();
            this.imageList2 = new System.Windows.Forms.ImageList(this.components);
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.cmsControl = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ShowMainToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.退出ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tip = new System.Windows.Forms.ToolTip(this.components);
            this.pnMain.SuspendLayout();
            this.pnDevices.SuspendLayout();
            this.pnMenu.SuspendLayout();
            this.pnMore.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pBMenu)).BeginInit();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pBMore)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBDevices)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picClose)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.cmsControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnMain
            // 
            this.pnMain.BackColor = System.Drawing.SystemColors.Window;
            this.pnMain.BackgroundImage = global::EltaRia.Properties.Resources.backgroud;
            this.pnMain.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnMain.Controls.Add(this.pnDR);
            this.pnMain.Controls.Add(this.pnDevices);
            this.pnMain.Controls.Add(this.pnMenu);
            this.pnMain.Controls.Add(this.pnMore);
            this.pnMain.Controls.Add(this.pBMenu);
            this.pnMain.Controls.Add(this.lbMenu);
            this.pnMain.Controls.Add(this.panel2);
            this.pnMain.Controls.Add(this.pnPrintPropertyMenu);
            this.pnMain.Controls.Add(this.pnPrintJoinMenu);
            this.pnMain.Controls.Add(this.pnPrintLogMenu);
            this.pnMain.Controls.Add(this.pnPrintConfigMenu);
            this.pnMain.Controls.Add(this.pnPrintPlat);
            this.pnMain.Controls.Add(this.pBMore);
            this.pnMain.Controls.Add(this.pBDevices);
            this.pnMain.Controls.Add(this.lbMore);
            this.pnMain.Controls.Add(this.lbDevices);
            this.pnMain.Controls.Add(this.picClose);
            this.pnMain.Controls.Add(this.label5);
            this.pnMain.Controls.Add(this.label1);
            this.pnMain.Controls.Add(this.pictureBox1);
            this.pnMain.Controls.Add(this.ucContextMenu1);
            this.pnMain.Location = new System.Drawing.Point(0, 0);
            this.pnMain.Margin = new System.Windows.Forms.Padding(0);
            this.pnMain.Name = "pnMain";
            this.pnMain.Size = new System.Drawing.Size(960, 680);
            this.pnMain.TabIndex = 0;
            this.pnMain.Click += new System.EventHandler(this.pnMain_Click);
            this.pnMain.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnMain_MouseDown);
            this.pnMain.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pnMain_MouseMove);
            this.pnMain.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pnMain_MouseUp);
            // 
            // pnDR
            // 
            this.pnDR.AutoScroll = true;
            this.pnDR.BackColor = System.Drawing.Color.White;
            this.pnDR.Location = new System.Drawing.Point(521, 193);
            this.pnDR.Name = "pnDR";
            this.pnDR.Size = new System.Drawing.Size(168, 192);
            this.pnDR.TabIndex = 103;
            this.pnDR.Visible = false;
            // 
            // pnDevices
            // 
            this.pnDevices.BackColor = System.Drawing.Color.White;
            this.pnDevices.Controls.Add(this.btnPrintLog);
            this.pnDevices.Controls.Add(this.btnPrintRefresh);
            this.pnDevices.Controls.Add(this.btnPrinterConfig);
            this.pnDevices.Controls.Add(this.btnPrinterProperty);
            this.pnDevices.Controls.Add(this.btnPrintJoinStart);
            this.pnDevices.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.pnDevices.Location = new System.Drawing.Point(376, 193);
            this.pnDevices.Name = "pnDevices";
            this.pnDevices.Size = new System.Drawing.Size(150, 192);
            this.pnDevices.TabIndex = 100;
            // 
            // btnPrintLog
            // 
            this.btnPrintLog.FlatAppearance.BorderSize = 0;
            this.btnPrintLog.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPrintLog.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnPrintLog.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnPrintLog.ImageKey = "left_icon";
            this.btnPrintLog.ImageList = this.imageList1;
            this.btnPrintLog.Location = new System.Drawing.Point(0, 114);
            this.btnPrintLog.Name = "btnPrintLog";
            this.btnPrintLog.Padding = new System.Windows.Forms.Padding(20, 0, 5, 0);
            this.btnPrintLog.Size = new System.Drawing.Size(150, 36);
            this.btnPrintLog.TabIndex = 106;
            this.btnPrintLog.Text = "打印日志";
            this.btnPrintLog.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnPrintLog.UseVisualStyleBackColor = true;
            this.btnPrintLog.Click += new System.EventHandler(this.btnPrintLog_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "left_icon");
            this.imageList1.Images.SetKeyName(1, "printcheck");
            // 
            // btnPrintRefresh
            // 
            this.btnPrintRefresh.FlatAppearance.BorderSize = 0;
            this.btnPrintRefresh.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPrintRefresh.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnPrintRefresh.ImageKey = "(无)";
            this.btnPrintRefresh.Location = new System.Drawing.Point(0, 150);
            this.btnPrintRefresh.Name = "btnPrintRefresh";
            this.btnPrintRefresh.Padding = new System.Windows.Forms.Padding(20, 0, 5, 0);
            this.btnPrintRefresh.Size = new System.Drawing.Size(150, 36);
            this.btnPrintRefresh.TabIndex = 104;
            this.btnPrintRefresh.Text = "刷新打印机";
            this.btnPrintRefresh.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnPrintRefresh.UseVisualStyleBackColor = true;
            this.btnPrintRefresh.Click += new System.EventHandler(this.btnPrintRefresh_Click);
            // 
            // btnPrinterConfig
            // 
            this.btnPrinterConfig.FlatAppearance.BorderSize = 0;
            this.btnPrinterConfig.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPrinterConfig.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnPrinterConfig.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnPrinterConfig.ImageKey = "left_icon";
            this.btnPrinterConfig.ImageList = this.imageList1;
            this.btnPrinterConfig.Location = new System.Drawing.Point(0, 42);
            this.btnPrinterConfig.Name = "btnPrinterConfig";
            this.btnPrinterConfig.Padding = new System.Windows.Forms.Padding(20, 0, 5, 0);
            this.btnPrinterConfig.Size = new System.Drawing.Size(150, 36);
            this.btnPrinterConfig.TabIndex = 107;
            this.btnPrinterConfig.Text = "打印机配置";
            this.btnPrinterConfig.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnPrinterConfig.UseVisualStyleBackColor = true;
            this.btnPrinterConfig.Click += new System.EventHandler(this.btnPrinterConfig_Click);
            // 
            // btnPrinterProperty
            // 
            this.btnPrinterProperty.FlatAppearance.BorderSize = 0;
            this.btnPrinterProperty.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPrinterProperty.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnPrinterProperty.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnPrinterProperty.ImageKey = "left_icon";
            this.btnPrinterProperty.ImageList = this.imageList1;
            this.btnPrinterProperty.Location = new System.Drawing.Point(0, 78);
            this.btnPrinterProperty.Name = "btnPrinterProperty";
            this.btnPrinterProperty.Padding = new System.Windows.Forms.Padding(20, 0, 5, 0);
            this.btnPrinterProperty.Size = new System.Drawing.Size(150, 36);
            this.btnPrinterProperty.TabIndex = 105;
            this.btnPrinterProperty.Text = "打印首选项";
            this.btnPrinterProperty.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnPrinterProperty.UseVisualStyleBackColor = true;
            this.btnPrinterProperty.Click += new System.EventHandler(this.btnPrinterProperty_Click);
            // 
            // btnPrintJoinStart
            // 
            this.btnPrintJoinStart.FlatAppearance.BorderSize = 0;
            this.btnPrintJoinStart.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPrintJoinStart.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnPrintJoinStart.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnPrintJoinStart.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnPrintJoinStart.ImageKey = "left_icon";
            this.btnPrintJoinStart.ImageList = this.imageList1;
            this.btnPrintJoinStart.Location = new System.Drawing.Point(0, 6);
            this.btnPrintJoinStart.Name = "btnPrintJoinStart";
            this.btnPrintJoinStart.Padding = new System.Windows.Forms.Padding(20, 0, 5, 0);
            this.btnPrintJoinStart.Size = new System.Drawing.Size(150, 36);
            this.btnPrintJoinStart.TabIndex = 103;
            this.btnPrintJoinStart.Text = "开机启动";
            this.btnPrintJoinStart.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnPrintJoinStart.UseVisualStyleBackColor = true;
            this.btnPrintJoinStart.Click += new System.EventHandler(this.btnPrintJoinStart_Click);
            // 
            // pnMenu
            // 
            this.pnMenu.BackColor = System.Drawing.Color.White;
            this.pnMenu.Controls.Add(this.btnExits);
            this.pnMenu.Controls.Add(this.btnRestart);
            this.pnMenu.Location = new System.Drawing.Point(159, 195);
            this.pnMenu.Name = "pnMenu";
            this.pnMenu.Size = new System.Drawing.Size(150, 83);
            this.pnMenu.TabIndex = 99;
            // 
            // btnExits
            // 
            this.btnExits.BackColor = System.Drawing.SystemColors.Window;
            this.btnExits.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnExits.FlatAppearance.BorderSize = 0;
            this.btnExits.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnExits.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnExits.Location = new System.Drawing.Point(0, 40);
            this.btnExits.Name = "btnExits";
            this.btnExits.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.btnExits.Size = new System.Drawing.Size(150, 36);
            this.btnExits.TabIndex = 1;
            this.btnExits.Text = "退出";
            this.btnExits.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnExits.UseVisualStyleBackColor = false;
            this.btnExits.Click += new System.EventHandler(this.btnExits_Click);
            // 
            // btnRestart
            // 
            this.btnRestart.FlatAppearance.BorderSize = 0;
            this.btnRestart.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRestart.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnRestart.Location = new System.Drawing.Point(0, 4);
            this.btnRestart.Name = "btnRestart";
            this.btnRestart.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.btnRestart.Size = new System.Drawing.Size(150, 36);
            this.btnRestart.TabIndex = 66;
            this.btnRestart.Text = "重启";
            this.btnRestart.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnRestart.UseVisualStyleBackColor = true;
            this.btnRestart.Click += new System.EventHandler(this.btnRestart_Click);
            // 
            // pnMore
            // 
            this.pnMore.BackColor = System.Drawing.Color.White;
            this.pnMore.Controls.Add(this.btnSysConfig);
            this.pnMore.Controls.Add(this.btnAboutUs);
            this.pnMore.Controls.Add(this.btnSearchPlatConfig);
            this.pnMore.Controls.Add(this.btnJoinStartAppOn);
            this.pnMore.Controls.Add(this.btnLog);
            this.pnMore.Controls.Add(this.btnCheckSoft);
            this.pnMore.Location = new System.Drawing.Point(607, 195);
            this.pnMore.Name = "pnMore";
            this.pnMore.Size = new System.Drawing.Size(150, 228);
            this.pnMore.TabIndex = 100;
            // 
            // btnSysConfig
            // 
            this.btnSysConfig.FlatAppearance.BorderSize = 0;
            this.btnSysConfig.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSysConfig.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnSysConfig.Location = new System.Drawing.Point(0, 186);
            this.btnSysConfig.Name = "btnSysConfig";
            this.btnSysConfig.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.btnSysConfig.Size = new System.Drawing.Size(150, 36);
            this.btnSysConfig.TabIndex = 103;
            this.btnSysConfig.Text = "系统配置";
            this.btnSysConfig.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSysConfig.UseVisualStyleBackColor = true;
            this.btnSysConfig.Click += new System.EventHandler(this.btnSysConfig_Click);
            // 
            // btnAboutUs
            // 
            this.btnAboutUs.FlatAppearance.BorderSize = 0;
            this.btnAboutUs.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAboutUs.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnAboutUs.Location = new System.Drawing.Point(0, 150);
            this.btnAboutUs.Name = "btnAboutUs";
            this.btnAboutUs.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.btnAboutUs.Size = new System.Drawing.Size(150, 36);
            this.btnAboutUs.TabIndex = 102;
            this.btnAboutUs.Text = "关于我们";
            this.btnAboutUs.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnAboutUs.UseVisualStyleBackColor = true;
            this.btnAboutUs.Click += new System.EventHandler(this.btnAboutUs_Click);
            // 
            // btnSearchPlatConfig
            // 
            this.btnSearchPlatConfig.FlatAppearance.BorderSize = 0;
            this.btnSearchPlatConfig.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSearchPlatConfig.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnSearchPlatConfig.Location = new System.Drawing.Point(0, 42);
            this.btnSearchPlatConfig.Name = "btnSearchPlatConfig";
            this.btnSearchPlatConfig.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.btnSearchPlatConfig.Size = new System.Drawing.Size(150, 36);
            this.btnSearchPlatConfig.TabIndex = 102;
            this.btnSearchPlatConfig.Text = "检索打印助手";
            this.btnSearchPlatConfig.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSearchPlatConfig.UseVisualStyleBackColor = true;
            this.btnSearchPlatConfig.Click += new System.EventHandler(this.btnSearchPlatConfig_Click);
            // 
            // btnJoinStartAppOn
            // 
            this.btnJoinStartAppOn.FlatAppearance.BorderSize = 0;
            this.btnJoinStartAppOn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnJoinStartAppOn.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnJoinStartAppOn.Location = new System.Drawing.Point(0, 78);
            this.btnJoinStartAppOn.Name = "btnJoinStartAppOn";
            this.btnJoinStartAppOn.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.btnJoinStartAppOn.Size = new System.Drawing.Size(150, 36);
            this.btnJoinStartAppOn.TabIndex = 7;
            this.btnJoinStartAppOn.Text = "加入开机启动";
            this.btnJoinStartAppOn.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnJoinStartAppOn.UseVisualStyleBackColor = true;
            this.btnJoinStartAppOn.Click += new System.EventHandler(this.btnJoinStartAppOn_Click);
            // 
            // btnLog
            // 
            this.btnLog.FlatAppearance.BorderSize = 0;
            this.btnLog.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnLog.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnLog.Location = new System.Drawing.Point(0, 114);
            this.btnLog.Name = "btnLog";
            this.btnLog.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.btnLog.Size = new System.Drawing.Size(150, 36);
            this.btnLog.TabIndex = 99;
            this.btnLog.Text = "查看日志";
            this.btnLog.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnLog.UseVisualStyleBackColor = true;
            this.btnLog.Click += new System.EventHandler(this.btnLog_Click);
            // 
            // btnCheckSoft
            // 
            this.btnCheckSoft.FlatAppearance.BorderSize = 0;
            this.btnCheckSoft.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCheckSoft.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnCheckSoft.Location = new System.Drawing.Point(0, 4);
            this.btnCheckSoft.Name = "btnCheckSoft";
            this.btnCheckSoft.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.btnCheckSoft.Size = new System.Drawing.Size(150, 36);
            this.btnCheckSoft.TabIndex = 77;
            this.btnCheckSoft.Text = "版本检测";
            this.btnCheckSoft.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCheckSoft.UseVisualStyleBackColor = true;
            this.btnCheckSoft.Click += new System.EventHandler(this.btnCheckSoft_Click);
            // 
            // pBMenu
            // 
            this.pBMenu.BackColor = System.Drawing.Color.Transparent;
            this.pBMenu.Image = global::EltaRia.Properties.Resources.more;
            this.pBMenu.Location = new System.Drawing.Point(254, 169);
            this.pBMenu.Name = "pBMenu";
            this.pBMenu.Size = new System.Drawing.Size(16, 16);
            this.pBMenu.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pBMenu.TabIndex = 3;
            this.pBMenu.TabStop = false;
            this.pBMenu.Click += new System.EventHandler(this.lbMenu_Click);
            this.pBMenu.MouseLeave += new System.EventHandler(this.pBMenu_MouseLeave);
            this.pBMenu.MouseHover += new System.EventHandler(this.pBMenu_MouseHover);
            // 
            // lbMenu
            // 
            this.lbMenu.AutoSize = true;
            this.lbMenu.BackColor = System.Drawing.Color.Transparent;
            this.lbMenu.Cursor = System.Windows.Forms.Cursors.Default;
            this.lbMenu.Font = new System.Drawing.Font("微软雅黑", 16.125F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbMenu.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lbMenu.ImageKey = "(无)";
            this.lbMenu.Location = new System.Drawing.Point(199, 160);
            this.lbMenu.Name = "lbMenu";
            this.lbMenu.Size = new System.Drawing.Size(57, 30);
            this.lbMenu.TabIndex = 44;
            this.lbMenu.Text = "开始";
            this.lbMenu.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lbMenu.Click += new System.EventHandler(this.lbMenu_Click);
            this.lbMenu.MouseLeave += new System.EventHandler(this.lbMenu_MouseLeave);
            this.lbMenu.MouseHover += new System.EventHandler(this.lbMenu_MouseHover);
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Transparent;
            this.panel2.BackgroundImage = global::EltaRia.Properties.Resources.logBg;
            this.panel2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel2.Controls.Add(this.lbLog);
            this.panel2.Controls.Add(this.label4);
            this.panel2.Location = new System.Drawing.Point(39, 475);
            this.panel2.Margin = new System.Windows.Forms.Padding(0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(883, 169);
            this.panel2.TabIndex = 101;
            this.panel2.Click += new System.EventHandler(this.panel2_Click);
            // 
            // lbLog
            // 
            this.lbLog.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbLog.Location = new System.Drawing.Point(282, 20);
            this.lbLog.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbLog.Name = "lbLog";
            this.lbLog.Size = new System.Drawing.Size(466, 133);
            this.lbLog.TabIndex = 1;
            this.lbLog.Click += new System.EventHandler(this.lbLog_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label4.Location = new System.Drawing.Point(183, 28);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(79, 20);
            this.label4.TabIndex = 55;
            this.label4.Text = "输出日志：";
            // 
            // pnPrintPropertyMenu
            // 
            this.pnPrintPropertyMenu.BackColor = System.Drawing.Color.White;
            this.pnPrintPropertyMenu.Location = new System.Drawing.Point(520, 267);
            this.pnPrintPropertyMenu.Name = "pnPrintPropertyMenu";
            this.pnPrintPropertyMenu.Size = new System.Drawing.Size(150, 36);
            this.pnPrintPropertyMenu.TabIndex = 103;
            // 
            // pnPrintJoinMenu
            // 
            this.pnPrintJoinMenu.BackColor = System.Drawing.Color.White;
            this.pnPrintJoinMenu.Location = new System.Drawing.Point(520, 195);
            this.pnPrintJoinMenu.Name = "pnPrintJoinMenu";
            this.pnPrintJoinMenu.Size = new System.Drawing.Size(150, 36);
            this.pnPrintJoinMenu.TabIndex = 102;
            // 
            // pnPrintLogMenu
            // 
            this.pnPrintLogMenu.BackColor = System.Drawing.Color.White;
            this.pnPrintLogMenu.Location = new System.Drawing.Point(520, 303);
            this.pnPrintLogMenu.Name = "pnPrintLogMenu";
            this.pnPrintLogMenu.Size = new System.Drawing.Size(150, 36);
            this.pnPrintLogMenu.TabIndex = 103;
            // 
            // pnPrintConfigMenu
            // 
            this.pnPrintConfigMenu.BackColor = System.Drawing.Color.White;
            this.pnPrintConfigMenu.Location = new System.Drawing.Point(520, 231);
            this.pnPrintConfigMenu.Name = "pnPrintConfigMenu";
            this.pnPrintConfigMenu.Size = new System.Drawing.Size(150, 36);
            this.pnPrintConfigMenu.TabIndex = 103;
            // 
            // pnPrintPlat
            // 
            this.pnPrintPlat.BackColor = System.Drawing.Color.Transparent;
            this.pnPrintPlat.BackgroundImage = global::EltaRia.Properties.Resources.bgS;
            this.pnPrintPlat.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnPrintPlat.Location = new System.Drawing.Point(39, 209);
            this.pnPrintPlat.Margin = new System.Windows.Forms.Padding(0);
            this.pnPrintPlat.Name = "pnPrintPlat";
            this.pnPrintPlat.Size = new System.Drawing.Size(883, 266);
            this.pnPrintPlat.TabIndex = 6;
            this.pnPrintPlat.Click += new System.EventHandler(this.pnPrintPlat_Click);
            // 
            // pBMore
            // 
            this.pBMore.BackColor = System.Drawing.Color.Transparent;
            this.pBMore.Image = global::EltaRia.Properties.Resources.more;
            this.pBMore.Location = new System.Drawing.Point(688, 169);
            this.pBMore.Name = "pBMore";
            this.pBMore.Size = new System.Drawing.Size(16, 16);
            this.pBMore.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pBMore.TabIndex = 5;
            this.pBMore.TabStop = false;
            this.pBMore.Click += new System.EventHandler(this.lbMore_Click);
            this.pBMore.MouseLeave += new System.EventHandler(this.pBMore_MouseLeave);
            this.pBMore.MouseHover += new System.EventHandler(this.pBMore_MouseHover);
            // 
            // pBDevices
            // 
            this.pBDevices.BackColor = System.Drawing.Color.Transparent;
            this.pBDevices.Image = global::EltaRia.Properties.Resources.more;
            this.pBDevices.Location = new System.Drawing.Point(486, 169);
            this.pBDevices.Name = "pBDevices";
            this.pBDevices.Size = new System.Drawing.Size(16, 16);
            this.pBDevices.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pBDevices.TabIndex = 4;
            this.pBDevices.TabStop = false;
            this.pBDevices.Click += new System.EventHandler(this.lbDevices_Click);
            this.pBDevices.MouseLeave += new System.EventHandler(this.pBDevices_MouseLeave);
            this.pBDevices.MouseHover += new System.EventHandler(this.pBDevices_MouseHover);
            // 
            // lbMore
            // 
            this.lbMore.AutoSize = true;
            this.lbMore.BackColor = System.Drawing.Color.Transparent;
            this.lbMore.Cursor = System.Windows.Forms.Cursors.Default;
            this.lbMore.Font = new System.Drawing.Font("微软雅黑", 16.125F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbMore.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.lbMore.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lbMore.ImageKey = "(无)";
            this.lbMore.Location = new System.Drawing.Point(635, 160);
            this.lbMore.Name = "lbMore";
            this.lbMore.Size = new System.Drawing.Size(57, 30);
            this.lbMore.TabIndex = 2;
            this.lbMore.Text = "更多";
            this.lbMore.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lbMore.Click += new System.EventHandler(this.lbMore_Click);
            this.lbMore.MouseLeave += new System.EventHandler(this.lbMore_MouseLeave);
            this.lbMore.MouseHover += new System.EventHandler(this.lbMore_MouseHover);
            // 
            // lbDevices
            // 
            this.lbDevices.AutoSize = true;
            this.lbDevices.BackColor = System.Drawing.Color.Transparent;
            this.lbDevices.Cursor = System.Windows.Forms.Cursors.Default;
            this.lbDevices.Font = new System.Drawing.Font("微软雅黑", 16.125F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbDevices.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.lbDevices.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lbDevices.ImageKey = "(无)";
            this.lbDevices.Location = new System.Drawing.Point(387, 160);
            this.lbDevices.Name = "lbDevices";
            this.lbDevices.Size = new System.Drawing.Size(101, 30);
            this.lbDevices.TabIndex = 1;
            this.lbDevices.Text = "打印管理";
            this.lbDevices.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lbDevices.Click += new System.EventHandler(this.lbDevices_Click);
            this.lbDevices.MouseLeave += new System.EventHandler(this.lbDevices_MouseLeave);
            this.lbDevices.MouseHover += new System.EventHandler(this.lbDevices_MouseHover);
            // 
            // picClose
            // 
            this.picClose.BackColor = System.Drawing.Color.Transparent;
            this.picClose.Image = global::EltaRia.Properties.Resources.close;
            this.picClose.Location = new System.Drawing.Point(901, 27);
            this.picClose.Name = "picClose";
            this.picClose.Size = new System.Drawing.Size(32, 32);
            this.picClose.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picClose.TabIndex = 8;
            this.picClose.TabStop = false;
            this.picClose.Click += new System.EventHandler(this.picClose_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label5.ForeColor = System.Drawing.Color.Cyan;
            this.label5.Location = new System.Drawing.Point(374, 650);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(152, 17);
            this.label5.TabIndex = 5;
            this.label5.Text = "示例软件工作室";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Font = new System.Drawing.Font("微软雅黑", 32F, System.Drawing.FontStyle.Bold);
            this.label1.ForeColor = System.Drawing.SystemColors.Window;
            this.label1.Location = new System.Drawing.Point(283, 58);
            this.label1.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(423, 57);
            this.label1.TabIndex = 1;
            this.label1.Text = "万里牛打印助手V2.0";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.BackgroundImage = global::EltaRia.Properties.Resources.logo;
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox1.Location = new System.Drawing.Point(139, 27);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(120, 120);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 33;
            this.pictureBox1.TabStop = false;
            // 
            // ucContextMenu1
            // 
            this.ucContextMenu1.Location = new System.Drawing.Point(28, 50);
            this.ucContextMenu1.Margin = new System.Windows.Forms.Padding(0);
            this.ucContextMenu1.Name = "ucContextMenu1";
            this.ucContextMenu1.PanelName = "";
            this.ucContextMenu1.Size = new System.Drawing.Size(150, 228);
            this.ucContextMenu1.TabIndex = 56;
            this.ucContextMenu1.TextValue = "复选框";
            this.ucContextMenu1.StartAppEvent += new System.EventHandler(this.CmsPrintAppStart_Click);
            this.ucContextMenu1.ExitAppEvent += new System.EventHandler(this.CmsPrintAppExit_Click);
            this.ucContextMenu1.DownloadEvent += new System.EventHandler(this.DownloadPrintApp_Click);
            this.ucContextMenu1.OpenPlatLogEvent += new System.EventHandler(this.CmsPrintAppReadLog_Click);
            this.ucContextMenu1.JoinStartEvent += new System.EventHandler(this.JoinStartStripMenuItem_Click);
            this.ucContextMenu1.CancelStartEvent += new System.EventHandler(this.JoinStartStripMenuItem_Click);
            // 
            // imageList2
            // 
            this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
            this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList2.Images.SetKeyName(0, "printcheck.png");
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.cmsControl;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "万里牛打印助手";
            this.notifyIcon.Visible = true;
            this.notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.Icon_MouseDoubleClick);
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
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(960, 690);
            this.Controls.Add(this.pnMain);
            this.FormStyle = MaterialSkin.Controls.MaterialForm.FormStyles.StatusAndActionBar_None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "FrmMain";
            this.Padding = new System.Windows.Forms.Padding(2, 0, 2, 2);
            this.Text = "万里牛打印助手";
            this.pnMain.ResumeLayout(false);
            this.pnMain.PerformLayout();
            this.pnDevices.ResumeLayout(false);
            this.pnMenu.ResumeLayout(false);
            this.pnMore.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pBMenu)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pBMore)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBDevices)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picClose)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.cmsControl.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnMain;
        private System.Windows.Forms.Panel pnPrintPlat;
        private System.Windows.Forms.Panel pnMenu;
        private System.Windows.Forms.Button btnExits;
        private System.Windows.Forms.Button btnRestart;
        private System.Windows.Forms.Panel pnDevices;
        private System.Windows.Forms.Panel pnMore;
        private System.Windows.Forms.Button btnAboutUs;
        private System.Windows.Forms.Button btnSearchPlatConfig;
        private System.Windows.Forms.Button btnJoinStartAppOn;
        private System.Windows.Forms.Button btnLog;
        private System.Windows.Forms.Button btnCheckSoft;
        private System.Windows.Forms.PictureBox picClose;
        private System.Windows.Forms.PictureBox pBMore;
        private System.Windows.Forms.PictureBox pBDevices;
        private System.Windows.Forms.PictureBox pBMenu;
        private System.Windows.Forms.Label lbMore;
        private System.Windows.Forms.Label lbDevices;
        private System.Windows.Forms.Label lbMenu;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button btnPrintLog;
        private System.Windows.Forms.Button btnPrinterConfig;
        private System.Windows.Forms.Button btnPrinterProperty;
        private System.Windows.Forms.Button btnPrintRefresh;
        private System.Windows.Forms.Button btnPrintJoinStart;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Label lbLog;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Panel pnPrintJoinMenu;
        private System.Windows.Forms.Panel pnPrintLogMenu;
        private System.Windows.Forms.Panel pnPrintPropertyMenu;
        private System.Windows.Forms.Panel pnPrintConfigMenu;
        private System.Windows.Forms.ImageList imageList2;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip cmsControl;
        private System.Windows.Forms.ToolStripMenuItem ShowMainToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem 退出ToolStripMenuItem;
        private System.Windows.Forms.Button btnSysConfig;
        private System.Windows.Forms.ToolTip tip;
        private EltaRia.Utils.UCContextMenu ucContextMenu1;
        private System.Windows.Forms.Panel pnDR;
    }
}
