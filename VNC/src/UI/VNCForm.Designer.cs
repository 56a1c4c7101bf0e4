namespace VNC.UI
{
    partial class VNCForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VNCForm));
            this.panel1 = new System.Windows.Forms.Panel();
            this.viewerX = new AxViewerX.AxCSC_ViewerXControl();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.viewerX)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.viewerX);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(284, 262);
            this.panel1.TabIndex = 1;
            // 
            // viewerX
            // 
            this.viewerX.Enabled = true;
            this.viewerX.Location = new System.Drawing.Point(0, 0);
            this.viewerX.Name = "viewerX";
            this.viewerX.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("viewerX.OcxState")));
            this.viewerX.Size = new System.Drawing.Size(284, 262);
            this.viewerX.TabIndex = 0;
            // 
            // VNCForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this._controlWrapper.Controls.Add(this.panel1);
            this.Name = "VNCForm";
            this.Resize += new System.EventHandler(this.VNCForm_Resize);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.viewerX)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private AxViewerX.AxCSC_ViewerXControl viewerX;
    }
}
