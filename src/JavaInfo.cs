/*
 * Locates java.exe from the JRE entries under HKLM, checking both the 32-bit and 64-bit registry
 * views. HaveReg records in _jreBit which view holds the key, preferring 64-bit when both do.
 * getJREFullPath reads that field right after its first HaveReg call, so the two must run in that
 * order on the same instance.
 */
using System;
using Microsoft.Win32;

namespace CustomAction
{
    class JavaInfo
    {
        private enum jreBit
        {
            x32 = 0,
            x64
        }
        /// <summary>
        /// Set only by HaveReg; it stays x32, the default, until a key has been found.
        /// </summary>
        private jreBit _jreBit;
        public JavaInfo() { }
        /// <summary>
        /// Reads CurrentVersion, for example 1.8, then opens the ...\Java Runtime Environment\1.8
        /// subkey and appends bin\java.exe to its JavaHome value. Returns null if either key is
        /// absent in both views.
        /// </summary>
        public string getJREFullPath()
        {
            string jreFullPath = null;
            string JRE_RegUnder = @"SOFTWARE\JavaSoft\Java Runtime Environment"; //Java jre registry path
            string JRE_RegValueKey = @"JavaHome"; //JAVA_REG_VALUE_KEY
            string JRE_RegCurrentVersion = @"CurrentVersion";
            if (HaveReg(JRE_RegUnder))
            {
                RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                switch (_jreBit)
                {
                    case jreBit.x32:
                        regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                        break;
                    case jreBit.x64:
                        regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                        break;
                }
                var regSubKey = regKey.OpenSubKey(JRE_RegUnder);
                var curVersion = regSubKey.GetValue(JRE_RegCurrentVersion).ToString();
                string fullPathJRE = String.Format(@"{0}\{1}", JRE_RegUnder, curVersion);
                // This call may change _jreBit again, but regKey stays in the view chosen above.
                if(HaveReg(fullPathJRE))
                {
                    regSubKey = regKey.OpenSubKey(fullPathJRE);
                    var JavaHomeValue = regSubKey.GetValue(JRE_RegValueKey).ToString();
                    jreFullPath = String.Format(@"{0}\{1}", JavaHomeValue, @"bin\java.exe");
                }
            }

            return jreFullPath;
        }
        /// <summary>
        /// Returns true when the subkey exists in either view; as a side effect it updates _jreBit.
        /// </summary>
        public bool HaveReg(string SubKeyPath)
        {
            bool istrue = false;
            try
            {
                //32 bit&&64 bit
                RegistryKey localKey32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey myKey32 = localKey32.OpenSubKey(SubKeyPath);
                RegistryKey localKey64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                RegistryKey myKey64 = localKey64.OpenSubKey(SubKeyPath);

                if (myKey32 == null && myKey64 == null)
                {
                    istrue = false;
                }
                else
                {
                    if(myKey64 != null)
                    {
                        _jreBit = jreBit.x64;
                    }
                    else
                    {
                        _jreBit = jreBit.x32;
                    }
                    istrue = true;
                }

                myKey32.Close();
                localKey32.Close();
                myKey64.Close();
                localKey64.Close();
            }
            catch (Exception)
            {
            }
            return istrue;
        }
    }
}
