/*
 * Custom install action for a point-of-sale setup. When the SOFTCRED parameter is "1", it creates
 * folders, copies a jar, registers the jar to start at logon and shows a dialog that asks for its
 * server IP. It then checks a local Oracle XE instance, records the install time in the registry,
 * writes a configuration file and runs a batch script with the connection parameters, and checks
 * the database a second time. OnBeforeInstall first asks for the running account to be added to
 * the ora_dba local group, the group named in the second check's error message. Every path is
 * fixed under c:\.
 */
namespace CustomAction
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Collections;
    using System.Configuration.Install;
    using System.Runtime.CompilerServices;
    using Microsoft.Win32;
    using System.Data;
    using System.Data.OracleClient;
    using System.Security.Principal;
    using System.Windows.Forms;

    [RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        /// <summary>
        /// Holds designer components; it is created empty in InitializeComponent and released in
        /// Dispose.
        /// </summary>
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
            components = new System.ComponentModel.Container();
        }

        public Installer()
        {
            InitializeComponent();
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            // base.Install calls this at its start, and Install calls base.Install before its own
            // steps, so the group request always comes before both database checks.
            AdicionarUsuarioAoDominio();
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall(savedState);
        }

        /// <summary>
        /// These folders must exist before the jar is copied and before the dialog writes its
        /// config file into c:\SoftCredTransfArquivo.
        /// </summary>
        void CriarDiretorios()
        {
            var diretorios = new string[] { @"c:\SoftCredTransfArquivo", @"c:\WINDTEF\", @"c:\WINDTEF\REQ", @"c:\WINDTEF\RESP" };

            foreach (string diretorio in diretorios)
            {
                CriarDiretorio(diretorio);
            }
        }

        void CriarDiretorio(string diretorio)
        {
            if (!Directory.Exists(diretorio))
            {
                Directory.CreateDirectory(diretorio);
            }
        }


        /// <summary>
        /// Writes under HKLM so the command runs at logon for every user. The key is opened
        /// read-only first and reopened for writing only when the value is absent, so an existing
        /// entry is never overwritten, even if its path differs.
        /// </summary>
        void AdicionaStartupWindows(string nomeEntrada, string caminhoCompleto)
        {
            string keyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

            ///Abrimos a chave HKEY_LOCAL_MACHINE não grava usuario so maquina
            RegistryKey key = Registry.LocalMachine.OpenSubKey(
                            keyPath);

            ///Checamos se a entrada da aplicação na Startup existe
            if (key.GetValue(nomeEntrada) == null)
            {
                ///Não existe, então devemos fechar a chave e reabri-la com permissão de escrita
                key.Close();

                ///Abrimos para gravar
                key = Registry.LocalMachine.OpenSubKey(keyPath, true);

                ///Atribuímos o caminho da nossa aplicação como um valor da chave
                key.SetValue(nomeEntrada, caminhoCompleto);

                ///Fechamos
                key.Close();
            }
        }

        void CopiarArquivoTransSoftCred()
        {
            var origemAplicativoTransfArq = @"c:\InstalacaoAutoServico\TransfArquivoRemoto.jar";
            var destinoAplicativoTransfArq = @"c:\SoftCredTransfArquivo\TransfArquivoRemoto.jar";

            // A jar from an earlier run is overwritten.
            System.IO.File.Copy(origemAplicativoTransfArq, destinoAplicativoTransfArq, true);
        }

        public override void Install(IDictionary savedState)
        {
            base.Install(savedState);

            ///
            /// INICIO DA INSTALAÇÃO CONFIGURAÇÃO DO SOFTCRED
            ///
            var softcredselecionado = Context.Parameters["SOFTCRED"].Equals("1") ? "S" : "N";
            // Only the exact value "1" maps to "S"; any other value maps to "N" and skips the
            // whole block.
            if (softcredselecionado.ToUpper().Equals("S"))
            {
                ///Cria os diretorios necessarios
                CriarDiretorios();

                ///Copia os arquivos do aplicativo de transferencia de arquivos
                CopiarArquivoTransSoftCred();

                // Relies on javaw being found on the PATH at logon, because the command has no
                // full path to it.
                AdicionaStartupWindows("transfarqsoftcred", "javaw -jar c:\\SoftCredTransfArquivo\\TransfArquivoRemoto.jar");

                var telaSoftCredConfig = new formSoftCred();
                // ShowDialog blocks Install until the form closes; the form writes its config file
                // only when its save button is clicked.
                telaSoftCredConfig.ShowDialog();
            }

            ///
            /// FIM DA INSTALAÇÃO CONFIGURAÇÃO DO SOFTCRED
            ///

            ///VERIFICA SE EXISTE BASE DE DADOS LOCALHOST COM PRODUCTION INSTALADO
            try
            {
                // The false branch and any exception from the check both end in the same message,
                // so an Oracle error code other than 1017 is never shown to the user.
                if (!EhPossivelConectarAoBanco())
                {
                    throw new Exception("Não foi possível realizar conexão com a instância XE no banco de dados. Caso não exista nenhum instalado, instale o Oracle 10g Express Edition.");
                }
            }
            catch (Exception)
            {
                throw new Exception("Não foi possível realizar conexão com a instância XE no banco de dados. Caso não exista nenhum instalado, instale o Oracle 10g Express Edition.");
            }

            string ipservidor = Context.Parameters["ipservidor"];
            string nomeservico = Context.Parameters["nomeservico"];
            string usuario = Context.Parameters["usuario"];
            string senha = Context.Parameters["senha"];

            // This is built here but started only after the registry value and the config file
            // below are written.
            ProcessStartInfo myp = new ProcessStartInfo();

            myp.FileName = @"c:\InstalacaoAutoServico\InstaladorAS.bat";
            myp.Arguments = usuario + " " + senha + " " + ipservidor + " 1521 " + nomeservico;

            string ipfaturamento = Context.Parameters["ipservidorfatur"];

            //here we create a key where our own software settings will be stored
            //useing CreateSubKey will create the key and open it, if the key already exists, it will be opened
            RegistryKey rkFaturamento = Registry.LocalMachine.CreateSubKey("Software\\Faturamento2075");

            //grava a data da instalação
            rkFaturamento.SetValue("datainstalacao", System.DateTime.Now.ToString());
            rkFaturamento.Close();

            var usuariofaturamento = "caixa";
            var senhafaturamento = "caixa";
            // The config file is written only when it is absent, so a rerun keeps the values from
            // the first install.
            GravarDadosNoArquivoDeConfiguracao(@"c:\Winthor\Prod\Faturamento\enviovendas.config", ipfaturamento, usuariofaturamento, senhafaturamento);

            // start the process
            try
            {
                using (Process objprocess = Process.Start(myp))
                {
                    // Blocks until the script ends. The exit code is not read, so only a failure
                    // to start the script reaches the catch.
                    objprocess.WaitForExit();
                }

            }
            catch (Exception exp)
            {
                // Only the message is kept; the new exception carries none of the original's type
                // or stack.
                throw new Exception(exp.Message);
            }

            //VERIFICA SE TEM PERMISSÃO NO BANCO, SE NÃO TIVER OLHAR BASE DE DADOS NO FIREWALL.

            ///VERIFICA SE EXISTE BASE DE DADOS LOCALHOST COM PRODUCTION INSTALADO
            try
            {
                // This check runs after the script, which is why its message points to ora_dba
                // membership, the group AdicionarUsuarioAoDominio asks for before install.
                if (!EhPossivelConectarAoBanco())
                {
                    throw new Exception("Não foi possível realizar conexão com a instância XE no banco de dados. É necessário que o usuário esteja no grupo ora_dba.");
                }
            }
            catch (Exception)
            {
                throw new Exception("Não foi possível realizar conexão com a instância XE no banco de dados. É necessário que o usuário esteja no grupo ora_dba.");
            }

        }

        private void AdicionarUsuarioAoDominio()
        {
            WindowsIdentity myIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
            ProcessStartInfo processStartInfo = new ProcessStartInfo("net", @"localgroup ora_dba """ + myIdentity.Name + @""" /add");
            processStartInfo.CreateNoWindow = true;
            Process process = new Process { StartInfo = processStartInfo };
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.UseShellExecute = false;
            process.Start();
            // The exit code is not inspected, so installation continues whether or not the add
            // succeeded.
            process.WaitForExit();
            process.Dispose();
        }

        /// <summary>
        /// Recursively removes the staging folder that holds the jar source and the batch script,
        /// so it must run only after CopiarArquivoTransSoftCred and the script have finished.
        /// </summary>
        public void DeletarPastaTempDeInstalacao()
        {
            ////FINAL DA INSTALAÇÃO DO WINTHOR E DA BASE DE DADOS

            var path = @"C:\InstalacaoAutoServico";

            DirectoryInfo instalacoesSemLimparArquivosDiretorio = new DirectoryInfo(path);

            instalacoesSemLimparArquivosDiretorio.Delete(true);
        }

        /// <summary>
        /// Returns true when Open succeeds, or when it fails with code 1017. Any other failure
        /// leaves the method as an exception, which Install's catch blocks replace with their own
        /// message.
        /// </summary>
        public bool EhPossivelConectarAoBanco()
        {
            var EhPossivelConectar = false;
            try
            {

                using (OracleConnection connection = new OracleConnection())
                {
                    // Uses fixed host, SID and credentials; the user and password match the values
                    // Install writes into the config file.
                    connection.ConnectionString = string.Format(@"Data Source=(DESCRIPTION=(ADDRESS_LIST=(ADDRESS=
                            (PROTOCOL=TCP)(HOST={0})(PORT=1521)))(CONNECT_DATA=(SID={1})));User ID={2};Password={3};", "localhost", "xe", "caixa", "caixa");

                    connection.Open();

                    connection.Close();

                    EhPossivelConectar = true;
                }

            }
            catch (OracleException e)
            {
                // Code 1017 is counted as success; every other OracleException is rethrown.
                if (e.Code == 1017)
                {
                    EhPossivelConectar = true;
                }
                else
                    throw e;


            }

            return EhPossivelConectar;
        }

        public static void GravarDadosNoArquivoDeConfiguracao(string CaminhoDoArquivo, string Ip, string Usuario, string Senha)
        {
            var path = @"c:\Winthor\Prod\MOD-020\CUPOM";
            var path2 = @"c:\Winthor\Prod\Faturamento\Arquivos";

            bool exists = System.IO.Directory.Exists(path2);

            // CreateDirectory also creates missing parents, which gives the config file used by
            // Install an existing folder.
            if (!exists)
                System.IO.Directory.CreateDirectory(path2);

            var fileExists = System.IO.File.Exists(CaminhoDoArquivo);

            // An existing file is left exactly as it is, including any values it already holds.
            if (!fileExists)
            {
                System.IO.File.AppendAllText(CaminhoDoArquivo, path);
                System.IO.File.AppendAllText(CaminhoDoArquivo, Environment.NewLine + path2);
                System.IO.File.AppendAllText(CaminhoDoArquivo, Environment.NewLine + Ip);
                System.IO.File.AppendAllText(CaminhoDoArquivo, Environment.NewLine + Usuario);
                System.IO.File.AppendAllText(CaminhoDoArquivo, Environment.NewLine + Senha);
            }
        }
    }
}
