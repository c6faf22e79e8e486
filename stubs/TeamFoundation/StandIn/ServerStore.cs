// Stand-in for the Team Foundation Server itself (see README): the data of one server lives in a
// folder of XML files under the store root. The root is named by the environment variable
// TFS_STORE or, when that is unset, by the appSettings key "TfsStore"; each server name is a
// folder there, and a name with no folder fails as an unreachable server would.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml.Serialization;
using Microsoft.TeamFoundation;

namespace Microsoft.TeamFoundation.StandIn
{
    internal sealed class ServerStore
    {
        private static readonly object s_Lock = new object();
        private readonly string m_Folder;
        private readonly string m_Name;

        private ServerStore(string name, string folder)
        {
            m_Name = name;
            m_Folder = folder;
        }

        public string Name { get { return m_Name; } }

        public string Folder { get { return m_Folder; } }

        /// <summary>Folder that holds every server's store.</summary>
        public static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("TFS_STORE");
                if (string.IsNullOrEmpty(root))
                    root = ConfigurationManager.AppSettings["TfsStore"];
                return root;
            }
        }

        /// <summary>Opens the store of the named server; throws when there is none.</summary>
        public static ServerStore Open(string serverName)
        {
            string root = Root;
            if (!string.IsNullOrEmpty(root) && Directory.Exists(root) && !string.IsNullOrEmpty(serverName))
            {
                foreach (string dir in Directory.GetDirectories(root))
                {
                    if (string.Equals(Path.GetFileName(dir), serverName, StringComparison.OrdinalIgnoreCase))
                        return new ServerStore(Path.GetFileName(dir), dir);
                }
            }
            throw new TeamFoundationServerUnauthorizedException(
                string.Format("TF31002: Unable to connect to this Team Foundation Server: {0}.", serverName));
        }

        /// <summary>Names of every server in the store root.</summary>
        public static string[] ServerNames()
        {
            string root = Root;
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root)) return new string[0];
            List<string> names = new List<string>();
            foreach (string dir in Directory.GetDirectories(root))
                names.Add(Path.GetFileName(dir));
            names.Sort(StringComparer.OrdinalIgnoreCase);
            return names.ToArray();
        }

        public string PathOf(string fileName)
        {
            return Path.Combine(m_Folder, fileName);
        }

        /// <summary>Reads one XML file of the store; a missing file gives a new T.</summary>
        public T Load<T>(string fileName) where T : new()
        {
            lock (s_Lock)
            {
                string path = PathOf(fileName);
                if (!File.Exists(path)) return new T();
                using (FileStream fs = File.OpenRead(path))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
            }
        }

        /// <summary>Writes one XML file of the store.</summary>
        public void Save<T>(string fileName, T data)
        {
            lock (s_Lock)
            {
                string path = PathOf(fileName);
                string temp = path + ".tmp";
                using (FileStream fs = File.Create(temp))
                    new XmlSerializer(typeof(T)).Serialize(fs, data);
                if (File.Exists(path)) File.Delete(path);
                File.Move(temp, path);
            }
        }

        /// <summary>Reads, changes and writes one file under the store's lock.</summary>
        public T Update<T>(string fileName, Action<T> change) where T : new()
        {
            lock (s_Lock)
            {
                T data = Load<T>(fileName);
                change(data);
                Save(fileName, data);
                return data;
            }
        }

        public ServerData LoadServer()
        {
            return Load<ServerData>(ServerData.FileName);
        }

        public ServerData UpdateServer(Action<ServerData> change)
        {
            return Update<ServerData>(ServerData.FileName, change);
        }
    }
}
