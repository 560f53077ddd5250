/*
 * A warning dialog that Install shows when Node.js is missing; its button opens a download link
 * and closes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

namespace CustomAction
{
    public partial class FrmIsNode : Form
    {
        public FrmIsNode()
        {
            InitializeComponent();
        }

        private void FrmIsNode_Load(object sender, EventArgs e)
        {
            // Subtracting 212 from half the screen width roughly centres the 408-pixel-wide client
            // area, 100 pixels from the top.
            Location = new System.Drawing.Point(Screen.PrimaryScreen.Bounds.Width / 2 - 212, 100);
        }

        private void btnIndir_Click(object sender, EventArgs e)
        {
            string url = @"http://download.vendor.example:16495/Application/NodeJS/runtime/NodeJS.zip";
            // Opens the link with the shell's default handler, then closes so Install can continue
            // and abort setup.
            Process.Start(url);
            Close();
        }
    }
}
