/*
 * A borderless form with a desktop-coloured background and a 292 by 273 client area, set up in
 * InitializeComponent.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Nordevia.UI
{
    public class InnerForm : Form
    {
        private System.ComponentModel.IContainer components = null;

        public InnerForm()
        {
            InitializeComponent();
        }

        protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			SuspendLayout();
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			BackColor = System.Drawing.SystemColors.Desktop;
			ClientSize = new System.Drawing.Size(292, 273);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			Name = "InnerForm";
			Text = "InnerForm";
			ResumeLayout(false);
		}
    }
}
