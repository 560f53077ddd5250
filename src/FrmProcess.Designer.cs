namespace CustomAction
{
    partial class FrmProcess
    {
        /// <summary>
        /// Gerekli tasarımcı değişkeni.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Kullanılan tüm kaynakları temizleyin.
        /// </summary>
        /// <param name="disposing">Yönetilen kaynaklar dispose edilmeliyse doğru; aksi halde yanlış.</param>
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
        /// Tasarımcı desteği için gerekli metot - bu metodun 
        /// içeriğini kod düzenleyici ile değiştirmeyin.
        /// </summary>
        private void InitializeComponent()
        {
            PrgBar = new System.Windows.Forms.ProgressBar();
            LblStatus = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // PrgBar
            // 
            PrgBar.Location = new System.Drawing.Point(12, 54);
            PrgBar.Name = "PrgBar";
            PrgBar.Size = new System.Drawing.Size(359, 16);
            PrgBar.TabIndex = 0;
            // 
            // LblStatus
            // 
            LblStatus.Location = new System.Drawing.Point(12, 9);
            LblStatus.Name = "LblStatus";
            LblStatus.Size = new System.Drawing.Size(359, 40);
            LblStatus.TabIndex = 1;
            LblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // FrmProcess
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(383, 82);
            Controls.Add(LblStatus);
            Controls.Add(PrgBar);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmProcess";
            StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            TopMost = true;
            Load += FrmProcess_Load;
            ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.ProgressBar PrgBar;
        private System.Windows.Forms.Label LblStatus;
    }
}
