/*
 * Modal dialog, opened by the installer with ShowDialog, that takes a server IP and writes it into
 * a three-line key=value config file before closing. The file goes into C:\SoftCredTransfArquivo,
 * which the installer creates before showing the dialog. Closing the window any other way writes
 * nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CustomAction
{
    public class formSoftCred : Form
    {
        private System.Windows.Forms.Button btnSalvar;
        private System.Windows.Forms.TextBox txtIP;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.ComponentModel.IContainer components = null;

        public formSoftCred()
        {
            InitializeComponent();
        }

        private void btnSalvar_Click(object sender, EventArgs e)
        {
            // The text is used as typed, so an empty box writes "IPSERVIDOR=" with no value.
            var ipSoftCred = txtIP.Text;

            var caminhoDoArquivo = @"C:\SoftCredTransfArquivo\configuracao.conf";

            GerarArquivoDeConfiguracao(caminhoDoArquivo, ipSoftCred);

            this.Close();
        }

        private void GerarArquivoDeConfiguracao(string caminhoDoArquivo, string ipServidorSoftCred)
        {
            // Deleted first because AppendAllText adds to the end of an existing file, so a second
            // save would otherwise repeat all three keys.
            if (System.IO.File.Exists(caminhoDoArquivo))
            {
                System.IO.File.Delete(caminhoDoArquivo);
            }

            System.IO.File.AppendAllText(caminhoDoArquivo, string.Format("IPSERVIDOR={0}", ipServidorSoftCred));
            System.IO.File.AppendAllText(caminhoDoArquivo, Environment.NewLine + "DIRORIGEM=c:\\WINDTEF\\REQ\\");
            System.IO.File.AppendAllText(caminhoDoArquivo, Environment.NewLine + "DIRRETORNO=c:\\WINDTEF\\RESP\\");
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Releases designer components only on an explicit dispose, not from the finalizer.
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
            this.btnSalvar = new System.Windows.Forms.Button();
            this.txtIP = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnSalvar
            // 
            this.btnSalvar.Location = new System.Drawing.Point(9, 101);
            this.btnSalvar.Name = "btnSalvar";
            this.btnSalvar.Size = new System.Drawing.Size(75, 23);
            this.btnSalvar.TabIndex = 0;
            this.btnSalvar.Text = "Salvar";
            this.btnSalvar.UseVisualStyleBackColor = true;
            this.btnSalvar.Click += new System.EventHandler(this.btnSalvar_Click);
            // 
            // txtIP
            // 
            this.txtIP.Location = new System.Drawing.Point(77, 57);
            this.txtIP.Name = "txtIP";
            this.txtIP.Size = new System.Drawing.Size(148, 20);
            this.txtIP.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 60);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(62, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "IP Servidor:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(317, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Configuração do aplicativo de transfêrencia de arquivos SoftCred.";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.btnSalvar);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.txtIP);
            this.groupBox1.Location = new System.Drawing.Point(4, -3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(444, 142);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            // 
            // formSoftCred
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(453, 143);
            this.Controls.Add(this.groupBox1);
            this.MaximizeBox = false;
            this.Name = "formSoftCred";
            this.Text = "Instalação SoftCred";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
