using System;
using System.Collections.Generic;
using System.IO;
using ZalriLio.SQL.Shared;

namespace ZalriLio.SQLMultiScript.Engine
{
    /// <summary>
    /// Settings of the application kept for the user between runs, in the user's data folder:
    /// the servers added to the server list by hand.
    /// </summary>
    public sealed class MultiScriptApplication : IZalriLioSerializable
    {
        private static readonly object sync = new object();
        private static MultiScriptApplication application;

        private List<Server> addedServers = new List<Server>();

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public MultiScriptApplication()
        {
        }

        /// <summary>
        /// The per-user folder where the project and these settings are kept.
        /// </summary>
        public static string DataFilePath
        {
            get
            {
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZalriLio"), "SQL Multi Script");
            }
        }

        private static string SettingsFile
        {
            get { return Path.Combine(DataFilePath, "Application.sms"); }
        }

        /// <summary>
        /// The settings, loaded from disk on first use. A missing or unreadable file gives empty
        /// settings.
        /// </summary>
        public static MultiScriptApplication Application
        {
            get
            {
                lock (sync)
                {
                    if (application == null)
                    {
                        try
                        {
                            if (File.Exists(SettingsFile))
                            {
                                application = NewFormatter().DeserializeRootObject(SettingsFile, "application", "application") as MultiScriptApplication;
                            }
                        }
                        catch (Exception)
                        {
                            application = null;
                        }

                        if (application == null)
                        {
                            application = new MultiScriptApplication();
                        }
                    }
                    return application;
                }
            }
        }

        /// <summary>
        /// The servers the user added by hand. Setting the list saves it to disk.
        /// </summary>
        public List<Server> AddedServers
        {
            get { return this.addedServers; }
            set
            {
                this.addedServers = value ?? new List<Server>();
                Save();
            }
        }

        private void Save()
        {
            Directory.CreateDirectory(DataFilePath);
            NewFormatter().SerializeRootObject(SettingsFile, "application", this, this.Version);
        }

        private static XMLSerializeFormatter NewFormatter()
        {
            XMLSerializeFormatter formatter = new XMLSerializeFormatter();
            formatter.AddType("application", typeof(MultiScriptApplication));
            return formatter;
        }

        #region IZalriLioSerializable Members

        public bool Deserialize(int versionId, ISerializeFormatter formatter)
        {
            formatter.AddType("List_server", typeof(List<Server>));
            formatter.AddType("server", typeof(Server));

            this.addedServers = formatter.ReadList("addedServers") as List<Server> ?? new List<Server>();
            return true;
        }

        public void Serialize(ISerializeFormatter formatter)
        {
            formatter.AddType("List_server", typeof(List<Server>));
            formatter.AddType("server", typeof(Server));

            formatter.Write("addedServers", this.addedServers);
        }

        public int Version { get { return 1; } }

        #endregion
    }
}
