/*
 * Plays the installer engines' part for the hosted code of CustomAction:
 *   install|commit|uninstall CustomAction|Installer key=value...  an install utility: creates the
 *       installer class with an InstallContext of the parameters and calls the step; the saved
 *       state is kept between steps in NAME.InstallState in the working folder.
 *   action NAME PROPERTY=value...  Windows Installer: a session with the properties, the static
 *       custom action NAME of CustomActions, then the properties afterwards.
 *   message info|error TEXT LOGFILE  InstallShield: a session handle logging to LOGFILE, and
 *       MessageWriter.WriteInfo or WriteError.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Deployment.WindowsInstaller;
using CustomAction;

namespace Example
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            var pairs = args.Skip(2).Select(a => a.Split(new[] { '=' }, 2)).ToList();
            switch (args[0])
            {
                case "action":
                    var session = new Session();
                    pairs.ForEach(p => session[p[0]] = p[1]);
                    var result = typeof(CustomActions).GetMethod(args[1]).Invoke(null, new object[] { session });
                    Console.WriteLine(result);
                    foreach (var p in session.Properties)
                        Console.WriteLine(p.Key + "=" + p.Value);
                    return 0;
                case "message":
                    int handle = InstallShield.Interop.Msi.OpenSession(args[3]);
                    if (args[1] == "error")
                        new MessageWriter().WriteError(handle, args[2]);
                    else
                        new MessageWriter().WriteInfo(handle, args[2]);
                    return 0;
            }
            var installer = args[1] == "Installer" ? new CustomAction.Installer() : (System.Configuration.Install.Installer)new CustomAction.CustomAction();
            // Mono's InstallContext leaves the command line unparsed, so the parameters go in here.
            installer.Context = new InstallContext();
            pairs.ForEach(p => installer.Context.Parameters[p[0]] = p[1]);
            string stateFile = args[1] + ".InstallState";
            var formatter = new BinaryFormatter();
            IDictionary state = new Hashtable();
            if (args[0] != "install")
                using (var stream = File.OpenRead(stateFile))
                    state = (IDictionary)formatter.Deserialize(stream);
            if (args[0] == "install")
            {
                // The framework's Install raises OnBeforeInstall first; Mono's leaves it out.
                typeof(System.Configuration.Install.Installer).GetMethod("OnBeforeInstall", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(installer, new object[] { state });
                installer.Install(state);
            }
            else if (args[0] == "commit")
                installer.Commit(state);
            else
                installer.Uninstall(state);
            using (var stream = File.Create(stateFile))
                formatter.Serialize(stream, state);
            Console.WriteLine(args[0] + " done");
            return 0;
        }
    }
}
