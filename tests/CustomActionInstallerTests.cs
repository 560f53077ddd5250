/*
 * Drives the CustomAction installer through Install, Commit and Uninstall, passing one Hashtable
 * as the saved state between the steps, as the install utility does. ServeApp builds a zip of a
 * small app, starts the download-server script on a free port and points http_proxy at it; the
 * TearDown kills that process. The forms that the steps show are answered through User and checked
 * by their type names.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using NUnit.Framework;

namespace Tests
{
    /// <summary>
    /// The CustomAction installer through the install utility's steps. NitrogenPDA.zip comes from
    /// the download stand-in (stubs/bin/download-server) through http_proxy; npm runs offline.
    /// </summary>
    [NonParallelizable]
    public class CustomActionInstallerTests : Scratch
    {
        /// <summary>
        /// The download-server process of the current test, or null when the test served nothing.
        /// </summary>
        private Process server;

        [TearDown]
        public void StopServer()
        {
            if (server != null && !server.HasExited)
                server.Kill();
        }

        /// <summary>The zip that the download stand-in serves at the address FrmProcess asks for.</summary>
        private void ServeApp()
        {
            // The folder layout under site mirrors the address path, so the server finds the zip
            // where the installer requests it.
            Directory.CreateDirectory(Dir + "/site/Application/NitrogenPDA/runtime");
            using (var zip = ZipFile.Open(Dir + "/site/Application/NitrogenPDA/runtime/NitrogenPDA.zip", ZipArchiveMode.Create))
            {
                foreach (string folder in new[] { "NitrogenPDA/", "NitrogenPDA/setup/" })
                    zip.CreateEntry(folder);
                // Pairs of entry name and content. The setup scripts are bash so that they can run
                // here. The entry reaching outside NitrogenPDA/ goes with the outside.txt
                // assertion in the install test.
                var files = new[]
                {
                    "NitrogenPDA/package.json", "{ \"name\": \"nitrogenpda\", \"version\": \"1.0.0\" }",
                    "NitrogenPDA/setup/InstallService.bat", "#!/bin/bash\necho install > ../installed\n",
                    "NitrogenPDA/setup/UninstallService.bat", "#!/bin/bash\necho uninstall > " + Dir + "/uninstalled\n",
                    "NitrogenPDA/../outside.txt", "outside",
                };
                // Steps by two: even indexes hold names, odd ones hold contents.
                for (int i = 0; i < files.Length; i += 2)
                    using (var writer = new StreamWriter(zip.CreateEntry(files[i]).Open()))
                        writer.Write(files[i + 1]);
            }
            // Binding to port 0 lets the system pick a free port, which is released again for the
            // server to take.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // ComSpec points into the stubs folder, so its directory also holds download-server.
            string stubs = Path.GetDirectoryName(Environment.GetEnvironmentVariable("ComSpec"));
            server = Process.Start(new ProcessStartInfo(stubs + "/download-server", Dir + "/site " + port) { UseShellExecute = false });
            // Polls up to 50 times, 100 ms apart (about 5 seconds), until the server accepts a
            // connection.
            for (int i = 0; i < 50; i++)
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            // Routes the installer's HTTP download to the local server and keeps npm off the
            // network.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
            Environment.SetEnvironmentVariable("npm_config_offline", "true");
            Directory.CreateDirectory(Dir + "/temp");
        }

        [Test]
        public void Install_without_Node_shows_the_download_form_and_rolls_back()
        {
            // Node.js is off PATH. Mono's shell execute never hands an address to a browser, so the
            // user closes the form instead of clicking its download button.
            Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(Environment.GetEnvironmentVariable("ComSpec")));
            var state = new Hashtable();
            // Install must throw InstallException once the form is closed; state is passed in so
            // that the rollback's effect on it can be checked.
            var forms = User.Answers(() => Assert.Throws<InstallException>(() => Install(new CustomAction.CustomAction(), state, "PARAM=" + Dir + "/app|" + Dir + "/temp")), form => form.Close());
            Assert.AreEqual(new[] { "FrmIsNode" }, forms.Select(f => f.GetType().Name));
            // Rollback leaves no target folder in the state and no app folder on disk.
            Assert.IsFalse(state.Contains("myTargetDir") || Directory.Exists(Dir + "/app"));
        }

        [Test]
        public void Install_downloads_and_extracts_the_app_and_commit_registers_it()
        {
            ServeApp();
            var state = new Hashtable();
            var installer = new CustomAction.CustomAction();
            var forms = User.Answers(() => Install(installer, state, "PARAM=" + Dir + "/app|" + Dir + "/temp"), form => { });

            Assert.AreEqual(new[] { "FrmProcess" }, forms.Select(f => f.GetType().Name));
            StringAssert.DoesNotContain("ora_dba", StubsLog(), "the other installer's steps stay out");
            Assert.IsTrue(File.Exists(Dir + "/temp/NitrogenPDA.zip"));
            StringAssert.Contains("nitrogenpda", File.ReadAllText(Dir + "/app/package.json"));
            Assert.IsTrue(File.Exists(Dir + "/app/package-lock.json"), "npm i ran in the app folder");
            // The zip's NitrogenPDA/../outside.txt entry must not land outside the target folder.
            Assert.IsFalse(File.Exists(Dir + "/outside.txt"));
            Assert.AreEqual(Dir + "/app", state["myTargetDir"]);
            Assert.AreEqual(Dir + "/temp", state["myTempDir"]);

            // Commit writes its shortcuts to the desktop folder, which may not exist yet.
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            Directory.CreateDirectory(desktop);
            // setup\InstallService.bat comes out of the zip without execute permission, which Mono
            // needs to start it: its error box is clicked away.
            User.ClicksOK(() => installer.Commit(state));
            Assert.AreEqual(Dir + "/app", RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"Software\NitrogenPDA").GetValue("Path"));
            // The shortcut target mixes separators: '/' in the target folder and '\' in the rest.
            StringAssert.Contains(@"TargetPath=" + Dir + @"/app\settings\Settings.exe", File.ReadAllText(desktop + "/NitrogenPDA Settings.lnk"));
            StringAssert.Contains(@"TargetPath=" + Dir + @"/app\devprint\DevPrintDesign.exe", File.ReadAllText(desktop + "/NitrogenPDA Design Tool.lnk"));

            // A url file and a temp/Nitrogen folder are made for Uninstall to remove, as checked
            // below.
            File.WriteAllText(desktop + "/NitrogenPDA.url", "url");
            Directory.CreateDirectory(Dir + "/temp/Nitrogen");
            // Marks the Nitrogen PDA service running and makes UninstallService.bat executable, so
            // Uninstall has a service to stop and a script it can start.
            Sh("net start 'Nitrogen PDA' && chmod +x app/setup/UninstallService.bat");
            User.ClicksOK(() => installer.Uninstall(state));
            Assert.AreEqual("Stopped", File.ReadAllText(Path.GetTempPath() + "stubs-services/Nitrogen PDA").Trim());
            Assert.AreEqual("uninstall", File.ReadAllText(Dir + "/uninstalled").Trim());
            Assert.IsFalse(Directory.Exists(Dir + "/app") || Directory.Exists(Dir + "/temp/Nitrogen"));
            Assert.IsEmpty(Directory.GetFiles(desktop, "NitrogenPDA*"));
        }
    }
}
