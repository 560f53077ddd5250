/*
 * Prepares a server for redundancy setup during install. It removes listed Windows services,
 * builds server ids from Ethernet MAC addresses, parses a redundancy list file into per-server
 * fields, and rewrites MongoDB and SymmetricDS configuration files. The two enums fix the array
 * slots, so getserveridlist and getmongodbConfigInfo return arrays indexed by those tags, and the
 * write methods read an array with that same layout. Each write method deletes any existing target
 * first, then regenerates it line by line from a template source file.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.ServiceProcess;

namespace CustomAction
{
    class RedundencyCheck
    {
        /// <summary>
        /// Slot order of the array built by getmongodbConfigInfo; count is the array length, not a
        /// tag.
        /// </summary>
        public enum mongodbConfigTags
        {
            dbpath = 0,
            logpath,
            cacheSizeGB,
            count
        };
        /// <summary>
        /// Slot order of each per-server array built by getserveridlist; count is the array length,
        /// not a tag.
        /// </summary>
        public enum redundencyConfigTags
        {
            id = 0,
            ip,
            httpport,
            ssl,
            count
        }
        public RedundencyCheck() { }
        /// <summary>
        /// Stops and deletes each named service that is currently installed; names that are not
        /// found are skipped.
        /// </summary>
        public void setServiceDelete(List<String> serviceList)
        {
            foreach(String serviceName in serviceList)
            {
                if (ServiceIsExisted(serviceName))
                {
                    StopAndDelService(serviceName);
                }
            }
        }
        /// <summary>
        /// Compares exactly, case-sensitively, against every installed service name, and enumerates
        /// all services again on each call.
        /// </summary>
        private bool ServiceIsExisted(string serviceName)
        {
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController s in services)
            {
                if (s.ServiceName == serviceName)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Stopping first matters, because sc delete on a running service only marks it for
        /// deletion until it stops.
        /// </summary>
        private void StopAndDelService(string serviceName)
        {
            ServiceControl serviceControl = new ServiceControl();
            serviceControl.stopService(serviceName);
            RunCmd runCmd = new RunCmd();
            runCmd.Result("sc.exe", string.Format("delete {0}",serviceName));
        }
        /// <summary>
        /// Each Ethernet adapter yields "0000" plus its MAC in hex, so 00-1A-2B-3C-4D-5E gives
        /// 0000001A2B3C4D5E. Other adapter types are ignored. When none is found the method returns
        /// null, not an empty list.
        /// </summary>
        public List<String> getCurrentServerid()
        {
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            List<String> snlist = new List<String>();
            foreach (NetworkInterface adapter in nics)
            {
                if(adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    snlist.Add(string.Format("0000{0}", adapter.GetPhysicalAddress().ToString()));
                }
            }
            if(snlist.Count != 0)
            {
                return snlist;
            }
            return null;
        }
        /// <summary>
        /// Reads one server per line. For {"id":"0000AB12","httpport":"8080","ssl":"true"} the
        /// braces become spaces, the line splits on commas into pairs, and each pair splits on
        /// colons. Keys and values are lowercased and unquoted, giving id "0000ab12", httpport
        /// "8080", ssl "true" and ip null. Every line, blank ones too, adds one array. Unknown tags
        /// are ignored and missing ones stay null.
        /// </summary>
        public List<String[]> getserveridlist(String redundancyConfig)
        {
            string line = null;
            List<String[]> serveridlist = new List<String[]>();
            StreamReader sr = new StreamReader(redundancyConfig);
            while ((line = sr.ReadLine()) != null)
            {
                line = line.Replace('{', ' ').Replace('}',' ').Trim();
                String[] serverInfoList = line.Split(',');
                String[] serverinfo = new String[(int)redundencyConfigTags.count];
                foreach (String tag_value in serverInfoList)
                {
                    // Only the text between the first and second colon becomes the value, so a
                    // value that itself contains a colon is cut there.
                    String[] tagInfo = tag_value.Split(':');
                    if (tagInfo.Length != 0)
                    {
                        if (tagInfo[0].ToLower().Replace('"', ' ').Trim().Equals("id"))
                        {
                            serverinfo[(int)redundencyConfigTags.id] = tagInfo[1].ToLower().Replace('"', ' ').Trim();
                        }
                        else if(tagInfo[0].ToLower().Replace('"', ' ').Trim().Equals("httpport"))
                        {
                            serverinfo[(int)redundencyConfigTags.httpport] = tagInfo[1].ToLower().Replace('"', ' ').Trim();
                        }
                        else if (tagInfo[0].ToLower().Replace('"', ' ').Trim().Equals("ip"))
                        {
                            serverinfo[(int)redundencyConfigTags.ip] = tagInfo[1].ToLower().Replace('"', ' ').Trim();
                        }
                        else if (tagInfo[0].ToLower().Replace('"', ' ').Trim().Equals("ssl"))
                        {
                            serverinfo[(int)redundencyConfigTags.ssl] = tagInfo[1].ToLower().Replace('"', ' ').Trim();
                        }
                    }
                }
                serveridlist.Add(serverinfo);
            }
            sr.Close();
            return serveridlist;
        }

        /// <summary>
        /// Keeps whole original lines, not just values, so the write methods can put them back
        /// verbatim. dbPath is tested first because it also contains "path". Any other line
        /// containing "path" becomes the log path, and when several lines match, the last one wins.
        /// </summary>
        public String[] getmongodbConfigInfo(String mongodbConfig)
        {
            String[] mongodbInfo = new String[(int)mongodbConfigTags.count];
            string line = null;
            StreamReader sr = new StreamReader(mongodbConfig);
            while ((line = sr.ReadLine()) != null)
            {
                if (line.ToLower().Contains("dbpath"))
                {
                    mongodbInfo[(int)mongodbConfigTags.dbpath] = line;
                }else if (line.ToLower().Contains( "cachesizegb"))
                {
                    mongodbInfo[(int)mongodbConfigTags.cacheSizeGB] = line;
                }
                else if (line.ToLower().Contains("path"))
                {
                    mongodbInfo[(int)mongodbConfigTags.logpath] = line;
                }
            }
            sr.Close();
            return mongodbInfo;
        }

        /// <summary>
        /// Copies the template line by line. Each dbPath, cacheSizeGB or other path line is swapped
        /// for the matching saved line, and all other lines are copied unchanged. A null slot is
        /// written as an empty line.
        /// </summary>
        public void writemongodbConfig(String sourceFile,String targetFile, String[] mongodbConfigInfo)
        {
            if (File.Exists(targetFile))
            {
                File.Delete(targetFile);
            }
            StreamWriter sw = new StreamWriter(targetFile);
            StreamReader sr = new StreamReader(sourceFile);
            string line = null;
            while ((line = sr.ReadLine()) != null)
            {
                String originLine = "";
                if (line.ToLower().Contains("dbpath"))
                {
                    originLine = mongodbConfigInfo[(int)mongodbConfigTags.dbpath];
                }
                else if(line.ToLower().Contains("cachesizegb"))
                {
                    originLine = mongodbConfigInfo[(int)mongodbConfigTags.cacheSizeGB];
                }
                else if(line.ToLower().Contains("path"))
                {
                    originLine = mongodbConfigInfo[(int)mongodbConfigTags.logpath];
                }
                else
                {
                    originLine = line;
                }
                sw.WriteLine(originLine);
            }
            sr.Close();
            sw.Close();
        }

        /// <summary>
        /// Performs the same substitution as writemongodbConfig, but also drops lines mentioning
        /// replication, replSetName, security or keyFile. Because the path test comes first, a
        /// keyFile line whose text contains "path" is replaced by the log path line instead of
        /// dropped.
        /// </summary>
        public void writemongodbConfigForOrignal(String sourceFile, String targetFile, String[] mongodbConfigInfo)
        {
            if (File.Exists(targetFile))
            {
                File.Delete(targetFile);
            }
            StreamWriter sw = new StreamWriter(targetFile);
            StreamReader sr = new StreamReader(sourceFile);
            string line = null;
            while ((line = sr.ReadLine()) != null)
            {
                String originLine = "";
                if (line.ToLower().Contains("dbpath"))
                {
                    originLine = mongodbConfigInfo[(int)mongodbConfigTags.dbpath];
                }
                else if (line.ToLower().Contains("cachesizegb"))
                {
                    originLine = mongodbConfigInfo[(int)mongodbConfigTags.cacheSizeGB];
                }
                else if (line.ToLower().Contains("path"))
                {
                    originLine = mongodbConfigInfo[(int)mongodbConfigTags.logpath];
                }
                else if (line.ToLower().Contains("replication") || line.ToLower().Contains("replsetname") || line.ToLower().Contains("security") || line.ToLower().Contains("keyfile"))
                {
                    continue;
                }
                else
                {
                    originLine = line;
                }
                sw.WriteLine(originLine);
            }
            sr.Close();
            sw.Close();
        }

        /// <summary>
        /// Copies the properties file, replacing every line that contains db.password, in any case,
        /// with db.password= followed by the given password. Commented-out lines holding that text
        /// are replaced too.
        /// </summary>
        public void writeSymmetricDSProperties(String sourceFile, String targetFile, String postgrepwd)
        {
            if (File.Exists(targetFile))
            {
                File.Delete(targetFile);
            }
            StreamWriter sw = new StreamWriter(targetFile);
            StreamReader sr = new StreamReader(sourceFile);
            string line = null;
            while ((line = sr.ReadLine()) != null)
            {
                String originLine = "";
                if (line.ToLower().Contains("db.password"))
                {
                    originLine = String.Format("db.password={0}",postgrepwd);
                }
                else
                {
                    originLine = line;
                }
                sw.WriteLine(originLine);
            }
            sr.Close();
            sw.Close();
        }
    }
}
