/*
 * Drives CustomAction.Installer through Scratch.Install with fixed context parameters plus a
 * SOFTCRED value, then checks the files, registry values and script arguments the install leaves.
 * A TcpListener on loopback port 1521 answers the database reachability check; without one the
 * install throws before writing anything. User.Answers fills in and saves the SoftCred form when
 * it shows. SetUp prepares the folders, relative to the scratch folder, and a bash script that
 * records its arguments in script.args; TearDown stops the listener and removes the script folder.
 */
using System;
using System.Collections;
using System.Data.OracleClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;

namespace Tests
{
    /// <summary>
    /// The Installer class through the install utility's steps. The database check reaches
    /// localhost:1521 through the Oracle stand-in; a test that needs it answering listens there.
    /// The setup script, started as c:\InstalacaoAutoServico\InstaladorAS.bat, is
    /// /InstalacaoAutoServico/InstaladorAS.bat for Mono's process launcher. Mono's
    /// Directory.CreateDirectory makes "c:\x" one folder of that literal name, so the folders that
    /// Install creates are there beforehand, as Directory.Exists finds them.
    /// </summary>
    [NonParallelizable]
    public class InstallerTests : Scratch
    {
        /// <summary>
        /// Under this key the install registers the autostart command for transfarqsoftcred.
        /// </summary>
        private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Null in tests that never call Listen, hence the null-conditional Stop in TearDown.
        /// </summary>
        private TcpListener listener;

        /// <summary>
        /// Install splits each entry at its first '='. usuario, senha, ipservidor and nomeservico
        /// come back as the script's arguments, and ipservidorfatur ends up in enviovendas.config.
        /// </summary>
        private static readonly string[] Parameters =
            { "ipservidor=127.0.0.1", "nomeservico=XE", "usuario=u", "senha=s", "ipservidorfatur=10.0.0.9", "ProgramFilesFolder=pf" };

        [SetUp]
        public void MakeInstallFolder()
        {
            // As on Windows, the Run key is there before any install.
            Registry.LocalMachine.CreateSubKey(RunKey).DeleteValue("transfarqsoftcred", false);
            // These folders must exist beforehand, since the install only finds them through
            // Directory.Exists.
            foreach (string folder in new[] { "C:/InstalacaoAutoServico", "C:/SoftCredTransfArquivo", "C:/WINDTEF/REQ", "C:/WINDTEF/RESP", "C:/Winthor/Prod/Faturamento/Arquivos" })
                Directory.CreateDirectory(folder);
            // The install copies this jar into C:/SoftCredTransfArquivo. The "jar" content is what
            // the first test looks for after overwriting an older copy.
            File.WriteAllText("C:/InstalacaoAutoServico/TransfArquivoRemoto.jar", "jar");
            Directory.CreateDirectory("/InstalacaoAutoServico");
            // Writes each call's arguments to script.args, so tests can see whether the script ran
            // and with what.
            File.WriteAllText("/InstalacaoAutoServico/InstaladorAS.bat", "#!/bin/bash\necho \"$*\" > " + Dir + "/script.args\n");
            // chmod marks the script executable so it can be started.
            Sh("chmod +x /InstalacaoAutoServico/InstaladorAS.bat");
        }

        [TearDown]
        public void StopListening()
        {
            listener?.Stop();
            Directory.Delete("/InstalacaoAutoServico", true);
        }

        /// <summary>A listener on localhost:1521 that answers each connection with the line given, or with silence.</summary>
        private void Listen(string answer)
        {
            // Port 1521 can hold only one listener at a time, so a test that listens twice must
            // stop the first one before listening again.
            listener = new TcpListener(IPAddress.Loopback, 1521);
            listener.Start();
            // A background thread does not keep the test process alive. Once Stop is called,
            // AcceptTcpClient throws SocketException, and the catch ends the loop without an
            // error.
            new Thread(() =>
            {
                try
                {
                    // Each connection gets at most one line and is closed when the using blocks
                    // end.
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var writer = new StreamWriter(client.GetStream()))
                            if (answer != null)
                                writer.WriteLine(answer);
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        private void InstallWithSoftCred(string softcred)
        {
            // SOFTCRED is appended after the fixed parameters.
            Install(new CustomAction.Installer(), new Hashtable(), Parameters.Concat(new[] { "SOFTCRED=" + softcred }).ToArray());
        }

        /// <summary>
        /// Polls up to 50 times at 100 ms, about 5 seconds, because the logged command can arrive
        /// after Install returns. It returns the log whether or not the text showed up.
        /// </summary>
        private string WaitForStubsLog(string text)
        {
            for (int i = 0; i < 50 && !StubsLog().Contains(text); i++)
                Thread.Sleep(100);
            return StubsLog();
        }

        [Test]
        public void Install_with_SoftCred_configures_it_then_runs_the_setup_script()
        {
            // The listener accepts connections but sends nothing, and that is enough for the
            // install to go on.
            Listen(null);
            File.WriteAllText("C:/SoftCredTransfArquivo/TransfArquivoRemoto.jar", "jar of an earlier run");
            var forms = User.Answers(() => InstallWithSoftCred("1"), form =>
            {
                form.Controls.Find("txtIP", true)[0].Text = "10.0.0.5";
                ((Button)form.Controls.Find("btnSalvar", true)[0]).PerformClick();
            });

            // Exactly one window opened, the SoftCred form.
            Assert.AreEqual(new[] { "formSoftCred" }, forms.Select(f => f.GetType().Name));
            StringAssert.Contains("net localgroup ora_dba " + Environment.UserName + " /add", WaitForStubsLog("ora_dba"));
            Assert.AreEqual("jar", File.ReadAllText("C:/SoftCredTransfArquivo/TransfArquivoRemoto.jar"));
            // The first line carries the IP typed into the form. The other two are fixed request
            // and response folders.
            Assert.AreEqual(new[] { "IPSERVIDOR=10.0.0.5", @"DIRORIGEM=c:\WINDTEF\REQ\", @"DIRRETORNO=c:\WINDTEF\RESP\" },
                File.ReadAllLines("C:/SoftCredTransfArquivo/configuracao.conf"));
            Assert.AreEqual(@"javaw -jar c:\SoftCredTransfArquivo\TransfArquivoRemoto.jar", Registry.LocalMachine.OpenSubKey(RunKey).GetValue("transfarqsoftcred"));
            Assert.IsNotNull(Registry.LocalMachine.OpenSubKey(@"Software\Faturamento2075").GetValue("datainstalacao"));
            Assert.AreEqual(new[] { @"c:\Winthor\Prod\MOD-020\CUPOM", @"c:\Winthor\Prod\Faturamento\Arquivos", "10.0.0.9", "caixa", "caixa" },
                File.ReadAllLines("C:/Winthor/Prod/Faturamento/enviovendas.config"));
            // The order is usuario, senha, ipservidor, the port 1521, then nomeservico.
            Assert.AreEqual("u s 127.0.0.1 1521 XE", File.ReadAllText(Dir + "/script.args").Trim());
        }

        [Test]
        public void Without_SoftCred_no_form_shows_and_an_empty_field_is_written_as_typed()
        {
            Listen(null);
            // With SOFTCRED=S no window opens and nothing is copied to the SoftCred folder, yet
            // the setup script still runs.
            var forms = User.ClicksOK(() => InstallWithSoftCred("S"));
            Assert.IsEmpty(forms);
            Assert.IsEmpty(Directory.GetFiles("C:/SoftCredTransfArquivo"));
            Assert.IsTrue(File.Exists(Dir + "/script.args"));

            // Saving without typing writes the key with an empty value.
            forms = User.Answers(() => InstallWithSoftCred("1"),
                form => ((Button)form.Controls.Find("btnSalvar", true)[0]).PerformClick());
            Assert.AreEqual(1, forms.Count);
            Assert.AreEqual("IPSERVIDOR=", File.ReadLines("C:/SoftCredTransfArquivo/configuracao.conf").First());
        }

        [Test]
        public void Install_without_the_database_fails_before_anything_is_written()
        {
            // Nothing listens on 1521, so the check fails and the message names the XE instance.
            // The config and script.args are never written.
            var error = Assert.Throws<Exception>(() => InstallWithSoftCred("0"));
            StringAssert.Contains("instância XE", error.Message);
            Assert.IsFalse(File.Exists("C:/Winthor/Prod/Faturamento/enviovendas.config"));
            Assert.IsFalse(File.Exists(Dir + "/script.args"));
        }

        [Test]
        public void A_refused_login_counts_as_reachable_and_other_errors_are_rethrown()
        {
            // An ORA-01017 refusal means the server answered, so the check returns true.
            Listen("ORA-01017: invalid username/password; logon denied");
            Assert.IsTrue(new CustomAction.Installer().EhPossivelConectarAoBanco());
            listener.Stop();

            // Any other Oracle error is rethrown with its code, here 12514.
            Listen("ORA-12514: TNS:listener does not currently know of service requested");
            Assert.AreEqual(12514, Assert.Throws<OracleException>(() => new CustomAction.Installer().EhPossivelConectarAoBanco()).Code);
        }

        [Test]
        public void A_rerun_keeps_the_billing_config()
        {
            CustomAction.Installer.GravarDadosNoArquivoDeConfiguracao(@"c:\Winthor\Prod\Faturamento\enviovendas.config", "10.0.0.1", "caixa", "caixa");
            // The second call, with a different IP, leaves the existing file alone, so line three
            // (index 2) still reads 10.0.0.1.
            CustomAction.Installer.GravarDadosNoArquivoDeConfiguracao(@"c:\Winthor\Prod\Faturamento\enviovendas.config", "10.0.0.2", "caixa", "caixa");
            Assert.AreEqual("10.0.0.1", File.ReadAllLines("C:/Winthor/Prod/Faturamento/enviovendas.config")[2]);
        }

        [Test]
        public void DeletarPastaTempDeInstalacao_deletes_the_install_folder()
        {
            // A subfolder is made so the delete is shown to remove a folder that is not empty.
            Directory.CreateDirectory("C:/InstalacaoAutoServico/lib");
            new CustomAction.Installer().DeletarPastaTempDeInstalacao();
            Assert.IsFalse(Directory.Exists("C:/InstalacaoAutoServico"));
        }
    }
}
