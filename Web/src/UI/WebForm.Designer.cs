namespace Web.UI
{
	partial class WebForm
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
		/// Required method for designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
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
			// WebForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.ClientSize = new System.Drawing.Size(284, 262);
			this._controlWrapper.Controls.Add(this.cefWebBrowser);
			this.Name = "WebForm";
			this.ResumeLayout(false);

		}

		#endregion

		private Xilium.CefGlue.WindowsForms.CefWebBrowser cefWebBrowser;


	}
}
