using System;
using System.IO;
using Ionic.Zip;

namespace CustomAction
{
    /// <summary>
    /// Extracts a backup zip and tells whether it held both the backup and the setting file.
    /// </summary>
    class UnZipFiles
    {
        public bool UnZipFileToTemp(string zipPath, string password, string backupFileName, string settingFileName)
        {
            return UnZip(zipPath, password, Path.GetTempPath() + Path.GetFileNameWithoutExtension(zipPath), backupFileName, settingFileName);
        }

        public bool UnZipFile(string zipPath, string password, string backupFileName, string settingFileName)
        {
            return UnZip(zipPath, password, zipPath.Replace(".zip", ""), backupFileName, settingFileName);
        }

        private bool UnZip(string zipPath, string password, string folder, string backupFileName, string settingFileName)
        {
            // The callers delete the folder afterwards, also when the zip was not usable.
            Directory.CreateDirectory(folder);
            try
            {
                using (ZipFile zip = ZipFile.Read(zipPath))
                {
                    if (!String.IsNullOrEmpty(password))
                        zip.Password = password;
                    zip.ExtractAll(folder, ExtractExistingFileAction.OverwriteSilently);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return File.Exists(Path.Combine(folder, backupFileName)) && File.Exists(Path.Combine(folder, settingFileName));
        }
    }
}
