namespace ClassroomWinAppService
{
    partial class Form1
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.timerSinifModuluKontrol = new System.Windows.Forms.Timer(this.components);
            this.tmrReConnectServer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timerSinifModuluKontrol
            // 
            this.timerSinifModuluKontrol.Interval = 60000;
            this.timerSinifModuluKontrol.Tick += new System.EventHandler(this.timerSinifModuluKontrol_Tick);
            // 
            // tmrReConnectServer
            // 
            this.tmrReConnectServer.Interval = 10000;
            this.tmrReConnectServer.Tick += new System.EventHandler(this.tmrReConnectServer_Tick);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(778, 360);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "Form1";
            this.Text = "Sınıf Service ";
            this.Shown += new System.EventHandler(this.Form1_Shown);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Timer timerSinifModuluKontrol;
        private System.Windows.Forms.Timer tmrReConnectServer;
    }
}
