/*
 * Runs as the setup program's custom action across the Install, Commit, Rollback and Uninstall
 * phases. Install checks that Node.js answers on the command line and aborts setup if it does not.
 * It then records the target and temp folders in the saved state and blocks on a progress form
 * that downloads, unpacks and prepares the application. Commit and Uninstall read those two saved
 * keys back: Commit writes the target path to the registry, creates desktop shortcuts and starts
 * the service install script. Uninstall stops the service, runs the uninstall script and removes
 * the folders and shortcuts.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO.Compression;
using IWshRuntimeLibrary;
using System.ComponentModel;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using Timer = System.Windows.Forms.Timer;
using File = System.IO.File;

namespace CustomAction
{
    [RunInstaller(true)]
    public partial class CustomAction : System.Configuration.Install.Installer
    {
        /// <summary>
        /// Built once in the constructor for the service name used here and in Uninstall. Its
        /// Status is only read after Uninstall has confirmed that a service with that name exists,
        /// because querying a missing service throws.
        /// </summary>
        private ServiceController service = null;

        public CustomAction()
        {
            InitializeComponent();
            service = new ServiceController("Nitrogen PDA");
        }

        /// <summary>
        /// Runs "node --version" through cmd and treats any standard output as proof of
        /// installation. When node is missing, cmd writes its error to standard error, which is not
        /// redirected, so the output is empty and the result is false. Standard output is read to
        /// the end before WaitForExit so a full pipe cannot block the child process.
        /// </summary>
        private bool IsNodeJsInstalled()
        {
            Process process = new Process();
            process.StartInfo.FileName = "cmd.exe";
            process.StartInfo.Arguments = "/C node --version";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.CreateNoWindow = true;

            process.Start();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Dispose();
            return !string.IsNullOrEmpty(output);
        }

        /// <summary>
        /// The PARAM parameter must have the form "appFolder|tempFolder". Without a '|', index [1]
        /// throws, and the catch below rolls back and rethrows.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            try
            {
                string AppFolder = Context.Parameters["PARAM"].Split('|')[0];
                string TempFolder = Context.Parameters["PARAM"].Split('|')[1];

                bool NodeInstalled = IsNodeJsInstalled();
                if(NodeInstalled == false)
                {
                    FrmIsNode frm = new FrmIsNode();
                    frm.ShowDialog();
                    // The empty-message exception aborts setup after the user has seen the dialog.
                    // It reaches the catch below like any other failure.
                    throw new InstallException("");
                } 

                // Removing "\\" takes out every doubled backslash, so "C:\App\\" is saved as
                // "C:\App". Only these saved copies are stripped; the progress form receives the
                // raw strings.
                stateSaver.Add("myTargetDir", AppFolder.Replace(@"\\",""));
                stateSaver.Add("myTempDir", TempFolder.Replace(@"\\", ""));

                Form FrmIslem = new FrmProcess(TempFolder, AppFolder);

                // ShowDialog blocks until the form closes itself, so base.Install runs only after
                // the form's work has ended.
                FrmIslem.ShowDialog();                

                base.Install(stateSaver);
                
            }
            catch (Exception)
            {
                // Rolls back before rethrowing so the failure still reaches the setup engine.
                base.Rollback(stateSaver);
                throw;
            }

        }

        public override void Commit(IDictionary savedState)
        {
            
            // Reads the key that Install saved. If Install never stored it, the lookup fails and
            // Commit throws.
            base.Commit(savedState);

            string myTargetDir = savedState["myTargetDir"].ToString();

            // Registry64 makes the value land in the 64-bit hive even when setup runs as a 32-bit
            // process. CreateSubKey opens the key if it already exists.
            RegistryKey NitrogenPDAkey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(@"Software\NitrogenPDA");
            NitrogenPDAkey.SetValue("Path", myTargetDir);


            // ÖN AYARLAR
            IWshShortcut sAyarlar = (IWshShortcut)new WshShell().CreateShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), @"NitrogenPDA Settings" + ".lnk"));

            //// Kısayolun hedef yolu
            sAyarlar.TargetPath = myTargetDir + @"\settings\Settings.exe" ;

            //// Kısayol simgesi
            sAyarlar.IconLocation = myTargetDir + @"\settings\Settings.exe";
            //// Kısayol kaydet
            sAyarlar.Save();      



            // Follows the same create, set target and icon, then Save pattern as the first
            // shortcut, pointing at a second executable under the target folder.
            IWshShortcut sDevPrint = (IWshShortcut)new WshShell().CreateShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), @"NitrogenPDA Design Tool" + ".lnk"));

            //// Kısayolun hedef yolu
            sDevPrint.TargetPath = myTargetDir + @"\devprint\DevPrintDesign.exe";

            //// Kısayol simgesi
            sDevPrint.IconLocation = myTargetDir + @"\devprint\DevPrintDesign.exe";
            //// Kısayol kaydet
            sDevPrint.Save();


            // Install the NitrogenPDA as Windows service
            if (File.Exists(myTargetDir + @"\setup\InstallService.bat"))
            {
                // The batch file is started without waiting for it, so Commit can return while the
                // service install is still running. A failure to start it is shown to the user and
                // does not fail Commit.
                try
                {
                    string UtilityFilePath = myTargetDir + @"\setup\InstallService.bat";

                    Process process = new Process();
                    process.StartInfo.FileName = UtilityFilePath;
                    process.StartInfo.WorkingDirectory = myTargetDir + @"\setup";
                    process.Start();

                }
                catch (Exception ex)
                {
                    MessageBox.Show("Harici dosya çalıştırma hatası: " + ex.Message);
                }
            }



        }

        /// <summary>
        /// Adds nothing to the base rollback. Install already calls base.Rollback itself when it
        /// fails.
        /// </summary>
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);

            // Both keys come from Install's stateSaver, so uninstall depends on Install having
            // completed.
            string myTargetDir = savedState["myTargetDir"].ToString();
            string myTempFolder = savedState["myTempDir"].ToString();
            
            if (ServiceController.GetServices().Any(s => s.ServiceName.Equals("Nitrogen PDA", StringComparison.OrdinalIgnoreCase)))
            {
                if (service.Status == ServiceControllerStatus.Running)
                {
                    // WaitForStatus has no timeout here and blocks until the service reports
                    // Stopped. This lets the script and folder deletion run without the service
                    // still holding its files.
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped);
                }
            }

            
            if (File.Exists(myTargetDir + @"\setup\UninstallService.bat"))
            {
                try
                {
                    string UtilityFilePath = myTargetDir + @"\setup\UninstallService.bat";

                    Process process = new Process();
                    process.StartInfo.FileName = UtilityFilePath;
                    process.StartInfo.WorkingDirectory = myTargetDir + @"\setup";
                    process.Start();
                    // Unlike Commit, this step waits for the script to finish, so the service is
                    // removed before its folder is deleted.
                    process.WaitForExit();
                    process.Dispose();

                }
                catch (Exception ex)
                {
                    MessageBox.Show("Harici dosya çalıştırma hatası: " + ex.Message);
                }
            }
            
            if (Directory.Exists(myTargetDir))
            {
                try
                {
                    // The recursive delete removes everything under the target. Failures are only
                    // logged, so uninstall continues with removing the shortcuts.
                    Directory.Delete(myTargetDir, true);
                    Context.LogMessage($"'{myTargetDir}' klasörü başarıyla silindi.");
                }
                catch (Exception ex)
                {
                    Context.LogMessage($"'{myTargetDir}' klasörünü silerken bir hata oluştu: {ex.Message}");
                }

            }
            else
            {
                Context.LogMessage($"'{myTargetDir}' klasörü bulunamadığından silinmedi.");
            }

            // Each desktop link is deleted only if it exists, so a missing shortcut is not an
            // error.
            if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\NitrogenPDA Settings" + ".lnk"))
            {
                System.IO.File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\NitrogenPDA Settings" + ".lnk");
            }

            if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\NitrogenPDA" + ".url"))
            {
                System.IO.File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\NitrogenPDA" + ".url");
            }

            if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\NitrogenPDA Design Tool" + ".lnk"))
            {
                System.IO.File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\NitrogenPDA Design Tool" + ".lnk");
            }

            // Removes only a fixed-named subfolder of the saved temp path, not the temp folder
            // itself.
            if (Directory.Exists(myTempFolder + @"\Nitrogen"))
            {
                Directory.Delete(myTempFolder + @"\Nitrogen",true);
            }

        }

    }
}
