// Stand-in for Windows Script Host's shell (IWshRuntimeLibrary.WshShell), which exists only on
// Windows and only through COM. CreateShortcut gives a plain object implementing the project's
// IWshShortcut; Save() writes the shortcut file at its path as text lines.
using System.IO;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }

        private class WshShortcut : IWshShortcut
        {
            public WshShortcut(string fullName) { FullName = fullName; }

            public string TargetPath { get; set; }
            public string IconLocation { get; set; }
            public string FullName { get; }

            public void Save()
            {
                File.WriteAllLines(FullName, new[] { "TargetPath=" + TargetPath, "IconLocation=" + IconLocation });
            }
        }
    }
}
