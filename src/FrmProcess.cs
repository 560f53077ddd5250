/*
 * A progress dialog that downloads a zip into the temp folder, unpacks it into the application
 * folder and runs "npm i" there. Loading the form starts a background worker. That worker only
 * starts the asynchronous download, and the rest of the flow runs from WebClient callbacks. The
 * completed callback extracts the entries, then launches npm. The form closes itself only after
 * npm exits, which ends the blocking ShowDialog in the installer. UI updates from callback threads
 * go through Invoke.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.IO.Compression;

namespace CustomAction
{
    public partial class FrmProcess : Form
    {
        /// <summary>
        /// Both folders are fixed in the constructor and read by the callbacks.
        /// </summary>
        private string TempFolder = "";
        private string AppFolder = "";
        private BackgroundWorker bgWorker;
        

        public FrmProcess(string pTempFolder, string pAppFolder)
        {
            InitializeComponent();



            TempFolder = pTempFolder;
            AppFolder = pAppFolder;

            bgWorker = new BackgroundWorker();
            bgWorker.WorkerReportsProgress = true;
            bgWorker.DoWork += BgWorker_DoWork;
            bgWorker.ProgressChanged += BgWorker_ProgressChanged;
            bgWorker.RunWorkerCompleted += BgWorker_RunWorkerCompleted;
        }       

        // Arkaplanda çalışan iş mantığı
        private void BgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // DownloadFileAsync returns at once, so this handler and the worker finish before the
            // download does. All later steps run in the WebClient events.
            string url = @"http://download.vendor.example:16495/Application/NitrogenPDA/runtime/NitrogenPDA.zip";           

            string zipFile = System.IO.Path.Combine(TempFolder,"NitrogenPDA.zip");                    

            // This sets the allowed protocols for the whole process and affects any HTTPS request
            // made afterwards.
            ServicePointManager.SecurityProtocol =
            SecurityProtocolType.Tls |
            SecurityProtocolType.Tls11 |
            SecurityProtocolType.Tls12;

            WebClient webClient = new WebClient();
            webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
            webClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;
            webClient.DownloadFileAsync(new Uri(url),zipFile);            
        }

        // İlerleme durumu güncellendiğinde çağrılan metot
        private void BgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        // İşlem tamamlandığında çağrılan metot
        private void BgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

        }


        // İndirme ilerlemesi güncellendiğinde çağrılan metot
        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            
            // Marshalled with Invoke because download events may arrive off the UI thread.
            LblStatus.Invoke(new Action(() => LblStatus.Text = "Kaynak dosyalar uzak sunucudan indiriliyor."));
            PrgBar.Invoke(new Action(() => PrgBar.Value = e.ProgressPercentage));
        }

        // İndirme tamamlandığında çağrılan metot
        private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            // On cancellation or error only the status text changes, and extraction and npm are
            // skipped.
            if (e.Cancelled)
            {
                LblStatus.Invoke(new Action(() => LblStatus.Text = "İndirlen dosyalar iptal edildi."));

            }
            else if (e.Error != null)
            {
                LblStatus.Invoke(new Action(() => LblStatus.Text = "Kaynak dosyaların indirilmesi başarısız."));
            }
            else
            {

                LblStatus.Invoke(new Action(() => LblStatus.Text = "Kaynak dosya açılıyor."));

                using (ZipArchive archive = ZipFile.OpenRead(System.IO.Path.Combine(TempFolder, "NitrogenPDA.zip")))
                {
                    int totalFiles = archive.Entries.Count;
                    int extractedFiles = 0;

                    // Maximum is set to the entry count, and Value advances for every entry,
                    // including skipped ones, so the bar ends full.
                    PrgBar.Invoke(new Action(() => PrgBar.Maximum = totalFiles));
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {

                        // Every occurrence of the fixed folder string is removed from the entry
                        // path, which is then appended to AppFolder. For example, an entry made of
                        // that string followed by "/bin/a.dll", with AppFolder "C:\App", maps to
                        // "C:\App/bin/a.dll".
                        string destinationPath = AppFolder + entry.FullName.Replace("NitrogenPDA", "");

                        // Entries whose resolved path falls outside the application folder are
                        // skipped but still counted.
                        if (IsInsideAppFolder(destinationPath))
                        {
                            // An empty Name marks a directory entry, which becomes a folder. File
                            // entries overwrite any existing file.
                            if (!string.IsNullOrEmpty(entry.Name))
                            {
                                entry.ExtractToFile(destinationPath, true);
                            }
                            else
                            {
                                Directory.CreateDirectory(destinationPath);
                            }
                        }
                        extractedFiles++;
                        PrgBar.Invoke(new Action(() => PrgBar.Value = extractedFiles));
                    }
                }

                LblStatus.Invoke(new Action(() => LblStatus.Text = "Npm paketleri kuruluyor."));

                // npm runs hidden in the application folder. EnableRaisingEvents is needed for
                // Exited to fire.
                Process process = new Process();
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.WorkingDirectory = AppFolder;
                process.StartInfo.Arguments = "/c npm i";
                process.EnableRaisingEvents = true;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.Exited += ProcessExited;
                process.Start();

            }
        }

        /// <summary>
        /// Exited fires on a worker thread, so Close is invoked on the UI thread. Closing ends the
        /// installer's ShowDialog.
        /// </summary>
        private void ProcessExited(object sender, EventArgs e)
        {
            ((Process)sender).Dispose();
            Invoke(new Action(Close));
        }

        /// <summary>
        /// Both paths are normalised with GetFullPath, and the base gets a trailing separator so
        /// "C:\App" does not match "C:\AppX". For example, "C:\App\..\x" resolves to "C:\x" and
        /// returns false. The second test accepts the base folder itself. An empty AppFolder means
        /// the current directory, and the comparison ignores case.
        /// </summary>
        private bool IsInsideAppFolder(string path)
        {
            string separator = System.IO.Path.DirectorySeparatorChar.ToString();
            string basePath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(AppFolder) ? "." : AppFolder);
            if (!basePath.EndsWith(separator))
            {
                basePath += separator;
            }
            string fullPath = System.IO.Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)
                || string.Equals(fullPath + separator, basePath, StringComparison.OrdinalIgnoreCase);
        }

        private void FrmProcess_Load(object sender, EventArgs e)
        {

            // Starting the worker here means the download begins as soon as the dialog loads.
            bgWorker.RunWorkerAsync();                      
            Location = new System.Drawing.Point(Screen.PrimaryScreen.Bounds.Width / 2 - 200, 100);
        }
    }
}
