namespace InspireClientPlugin
{
    partial class InspireClientDock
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
            this.BottomStatusStrip = new DarkUI.Controls.DarkStatusStrip();
            this.LBL_StatusText = new System.Windows.Forms.ToolStripStatusLabel();
            this.BTN_StartInspireClient = new DarkUI.Controls.DarkButton();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.TB_Messages = new DarkUI.Controls.DarkTextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.CM_UavId = new DarkUI.Controls.DarkContextMenu();
            this.darkLabel3 = new DarkUI.Controls.DarkLabel();
            this.TaskTray = new System.Windows.Forms.Panel();
            this.darkLabel1 = new DarkUI.Controls.DarkLabel();
            this.LBL_UavName = new DarkUI.Controls.DarkLabel();
            this.BottomStatusStrip.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // BottomStatusStrip
            // 
            this.BottomStatusStrip.AutoSize = false;
            this.BottomStatusStrip.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(60)))), ((int)(((byte)(63)))), ((int)(((byte)(65)))));
            this.BottomStatusStrip.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.BottomStatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.LBL_StatusText});
            this.BottomStatusStrip.Location = new System.Drawing.Point(0, 404);
            this.BottomStatusStrip.Name = "BottomStatusStrip";
            this.BottomStatusStrip.Padding = new System.Windows.Forms.Padding(0, 5, 0, 3);
            this.BottomStatusStrip.Size = new System.Drawing.Size(242, 29);
            this.BottomStatusStrip.SizingGrip = false;
            this.BottomStatusStrip.TabIndex = 0;
            this.BottomStatusStrip.Text = "darkStatusStrip1";
            // 
            // LBL_StatusText
            // 
            this.LBL_StatusText.Name = "LBL_StatusText";
            this.LBL_StatusText.Size = new System.Drawing.Size(48, 16);
            this.LBL_StatusText.Text = "Inactive";
            // 
            // BTN_StartInspireClient
            // 
            this.BTN_StartInspireClient.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BTN_StartInspireClient.Location = new System.Drawing.Point(156, 4);
            this.BTN_StartInspireClient.Name = "BTN_StartInspireClient";
            this.BTN_StartInspireClient.Padding = new System.Windows.Forms.Padding(5);
            this.BTN_StartInspireClient.Size = new System.Drawing.Size(82, 25);
            this.BTN_StartInspireClient.TabIndex = 1;
            this.BTN_StartInspireClient.Text = "Start client";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40.13158F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 59.86842F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 87F));
            this.tableLayoutPanel1.Controls.Add(this.BTN_StartInspireClient, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.darkLabel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.LBL_UavName, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 25);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(1);
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 28F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 28F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(242, 33);
            this.tableLayoutPanel1.TabIndex = 3;
            // 
            // TB_Messages
            // 
            this.TB_Messages.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(73)))), ((int)(((byte)(74)))));
            this.TB_Messages.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TB_Messages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TB_Messages.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.TB_Messages.Location = new System.Drawing.Point(5, 5);
            this.TB_Messages.Multiline = true;
            this.TB_Messages.Name = "TB_Messages";
            this.TB_Messages.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.TB_Messages.Size = new System.Drawing.Size(232, 265);
            this.TB_Messages.TabIndex = 4;
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 58);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(242, 10);
            this.panel1.TabIndex = 5;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.TB_Messages);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 129);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(5);
            this.panel2.Size = new System.Drawing.Size(242, 275);
            this.panel2.TabIndex = 6;
            // 
            // CM_UavId
            // 
            this.CM_UavId.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(60)))), ((int)(((byte)(63)))), ((int)(((byte)(65)))));
            this.CM_UavId.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.CM_UavId.Name = "CM_UavId";
            this.CM_UavId.Size = new System.Drawing.Size(61, 4);
            // 
            // darkLabel3
            // 
            this.darkLabel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.darkLabel3.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.darkLabel3.Location = new System.Drawing.Point(0, 68);
            this.darkLabel3.Name = "darkLabel3";
            this.darkLabel3.Padding = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.darkLabel3.Size = new System.Drawing.Size(242, 21);
            this.darkLabel3.TabIndex = 7;
            this.darkLabel3.Text = "Inspire commands:";
            this.darkLabel3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // TaskTray
            // 
            this.TaskTray.Dock = System.Windows.Forms.DockStyle.Top;
            this.TaskTray.Location = new System.Drawing.Point(0, 89);
            this.TaskTray.Name = "TaskTray";
            this.TaskTray.Padding = new System.Windows.Forms.Padding(5);
            this.TaskTray.Size = new System.Drawing.Size(242, 40);
            this.TaskTray.TabIndex = 9;
            // 
            // darkLabel1
            // 
            this.darkLabel1.AutoSize = true;
            this.darkLabel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.darkLabel1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.darkLabel1.Location = new System.Drawing.Point(4, 4);
            this.darkLabel1.Margin = new System.Windows.Forms.Padding(3);
            this.darkLabel1.Name = "darkLabel1";
            this.darkLabel1.Size = new System.Drawing.Size(55, 25);
            this.darkLabel1.TabIndex = 6;
            this.darkLabel1.Text = "UAV ID:";
            this.darkLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LBL_UavName
            // 
            this.LBL_UavName.AutoSize = true;
            this.LBL_UavName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LBL_UavName.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.LBL_UavName.Location = new System.Drawing.Point(65, 1);
            this.LBL_UavName.Name = "LBL_UavName";
            this.LBL_UavName.Size = new System.Drawing.Size(85, 31);
            this.LBL_UavName.TabIndex = 9;
            this.LBL_UavName.Text = "IRON MAN";
            this.LBL_UavName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // InspireClientDock
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.TaskTray);
            this.Controls.Add(this.darkLabel3);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.BottomStatusStrip);
            this.DefaultDockArea = DarkUI.Docking.DarkDockArea.Right;
            this.DockText = "Inspire Client";
            this.Name = "InspireClientDock";
            this.SerializationKey = "InspireClientDock";
            this.Size = new System.Drawing.Size(242, 433);
            this.BottomStatusStrip.ResumeLayout(false);
            this.BottomStatusStrip.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

        }

        private DarkUI.Controls.DarkStatusStrip BottomStatusStrip;
        private DarkUI.Controls.DarkButton BTN_StartInspireClient;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.ToolStripStatusLabel LBL_StatusText;
        private DarkUI.Controls.DarkTextBox TB_Messages;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private DarkUI.Controls.DarkContextMenu CM_UavId;
        private DarkUI.Controls.DarkLabel darkLabel3;
        private System.Windows.Forms.Panel TaskTray;
        private DarkUI.Controls.DarkLabel darkLabel1;
        private DarkUI.Controls.DarkLabel LBL_UavName;
    }
}
