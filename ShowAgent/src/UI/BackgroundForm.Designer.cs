namespace ShowAgent.UI
{
    partial class BackgroundForm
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
        	System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BackgroundForm));
        	this.backgroundPictureBox = new System.Windows.Forms.PictureBox();
        	((System.ComponentModel.ISupportInitialize)(this.backgroundPictureBox)).BeginInit();
        	this.SuspendLayout();
        	// 
        	// backgroundPictureBox
        	// 
        	this.backgroundPictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
        	this.backgroundPictureBox.Location = new System.Drawing.Point(0, 0);
        	this.backgroundPictureBox.Name = "backgroundPictureBox";
        	this.backgroundPictureBox.Size = new System.Drawing.Size(284, 262);
        	this.backgroundPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
        	this.backgroundPictureBox.TabIndex = 0;
        	this.backgroundPictureBox.TabStop = false;
        	// 
        	// BackgroundForm
        	// 
        	this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        	this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        	this.BackColor = System.Drawing.Color.Black;
        	this.ClientSize = new System.Drawing.Size(284, 262);
        	this.Controls.Add(this.backgroundPictureBox);
        	this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
        	this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        	this.Name = "BackgroundForm";
        	this.ShowInTaskbar = false;
        	this.ShowIcon = false;
        	this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
        	this.Text = "Quavezo Background Form";
        	((System.ComponentModel.ISupportInitialize)(this.backgroundPictureBox)).EndInit();
        	this.ResumeLayout(false);
        }
        private System.Windows.Forms.PictureBox backgroundPictureBox;
        #endregion
    }
}
