namespace WordPlugin.UI
{
    partial class WordForm
    {
        private System.ComponentModel.IContainer components = null;

        private AxEDOfficeLib.AxEDOffice axEDOffice1;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WordForm));
            this.axEDOffice1 = new AxEDOfficeLib.AxEDOffice();
            ((System.ComponentModel.ISupportInitialize)(this.axEDOffice1)).BeginInit();
            this.SuspendLayout();
            // 
            // axEDOffice1
            // 
            this.axEDOffice1.Dock = System.Windows.Forms.DockStyle.None;
            this.axEDOffice1.Enabled = true;
            this.axEDOffice1.Location = new System.Drawing.Point(0, 0);
            this.axEDOffice1.Name = "axEDOffice1";
            this.axEDOffice1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axEDOffice1.OcxState")));
            this.axEDOffice1.TabIndex = 0;
            // 
            // WordForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(633, 499);
            this._controlWrapper.Controls.Add(this.axEDOffice1);
            this.Name = "WordForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WordForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.axEDOffice1)).EndInit();
            this.ResumeLayout(false);
            FitEDOControl();
        }
    }
}
