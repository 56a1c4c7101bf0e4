namespace PowerPointPlugin.UI
{
    public partial class PowerPointForm
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PowerPointForm));
            this.SuspendLayout();
            // 
            // PowerPointForm
            // 
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Name = "PowerPointForm";
            this.ResumeLayout(false);
        }
    }
}
