namespace Text.UI
{
    partial class TextForm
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
            this.cefWebBrowser = new Xilium.CefGlue.WindowsForms.CefWebBrowser();
            this.SuspendLayout();
            // 
            // cefWebBrowser
            // 
            this.cefWebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cefWebBrowser.Location = new System.Drawing.Point(0, 0);
            this.cefWebBrowser.Name = "cefWebBrowser";
            this.cefWebBrowser.Size = new System.Drawing.Size(284, 262);
            this.cefWebBrowser.TabIndex = 0;
            // 
            // TextForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(284, 262);
            this._controlWrapper.Controls.Add(this.cefWebBrowser);
            this.Name = "TextForm";
            this.ResumeLayout(false);
        }

        private Xilium.CefGlue.WindowsForms.CefWebBrowser cefWebBrowser;
    }
}
