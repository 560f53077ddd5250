namespace CustomAction
{
    partial class FrmIsNode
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
            label1 = new System.Windows.Forms.Label();
            btnIndir = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // label1
            // 
            label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 162);
            label1.Location = new System.Drawing.Point(12, 9);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(384, 46);
            label1.TabIndex = 1;
            label1.Text = "Sisteminiz de Node.js® 18.16.1 kurulu değil !";
            label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnIndir
            // 
            btnIndir.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 162);
            btnIndir.Location = new System.Drawing.Point(113, 58);
            btnIndir.Name = "btnIndir";
            btnIndir.Size = new System.Drawing.Size(173, 31);
            btnIndir.TabIndex = 2;
            btnIndir.Text = "İndir";
            btnIndir.UseVisualStyleBackColor = true;
            btnIndir.Click += btnIndir_Click;
            // 
            // FrmIsNode
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(408, 98);
            Controls.Add(btnIndir);
            Controls.Add(label1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmIsNode";
            StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            Text = "Dikkat";
            TopMost = true;
            Load += FrmIsNode_Load;
            ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnIndir;
    }
}
