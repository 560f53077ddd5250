/*
 * Stand-in for Windows Installer's custom action API (Microsoft.Deployment.WindowsInstaller), which
 * needs the Windows Installer engine. A Session keeps the install's properties in memory by name,
 * as the engine does, and writes Log lines to standard output.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum ActionResult
    {
        Success
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }

    public class Session
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        /// <summary>
        /// Like the engine, a property that was never set reads as an empty string.
        /// </summary>
        public string this[string property]
        {
            get { return properties.TryGetValue(property, out string value) ? value : ""; }
            set { properties[property] = value; }
        }

        public IEnumerable<KeyValuePair<string, string>> Properties
        {
            get { return properties; }
        }

        public void Log(string msg)
        {
            Console.WriteLine(msg);
        }
    }
}
