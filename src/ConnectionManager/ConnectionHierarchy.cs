/*
 * Keeps the saved connections as a tree of named folders holding connection names, stored as XML
 * in Connections.xml in the data folder. The root is itself a folder, so nesting works the same at
 * every level. ConnectionHierarchy.Instance loads the tree once, through the storage singleton,
 * and hands the same object to every caller after that; Save writes a tree back.
 */
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using Quest.Toad.Util;

namespace Quest.Toad.ConnectionManager
{
    /// <summary>
    /// A folder of saved connections and of other folders.
    /// </summary>
    public class ConnectionFolder
    {
        /// <summary>
        /// Serialized as an attribute of the folder element rather than as a child element.
        /// </summary>
        [XmlAttribute]
        public string Name;
        public List<ConnectionFolder> Folders = new List<ConnectionFolder>();
        public List<string> Connections = new List<string>();
    }

    /// <summary>
    /// The user's saved connections, grouped in folders.
    /// </summary>
    public class ConnectionHierarchy : ConnectionFolder
    {
        private static readonly object sync = new object();
        private static ConnectionHierarchy instance;

        public static ConnectionHierarchy Instance
        {
            get
            {
                // The lock makes two threads that first read Instance together get one shared
                // object instead of two separate loads.
                lock (sync)
                {
                    return instance ?? (instance = ConnectionHierarchyStorage.Instance.Load());
                }
            }
        }
    }

    public sealed class ConnectionHierarchyStorage
    {
        private static readonly ConnectionHierarchyStorage instance = new ConnectionHierarchyStorage();

        public static ConnectionHierarchyStorage Instance
        {
            get { return instance; }
        }

        private static string FileName
        {
            get { return Path.Combine(Global.ApplicationDataDirectory, "Connections.xml"); }
        }

        public ConnectionHierarchy Load()
        {
            // Where XmlFile.Load gives null, an empty tree is used; its root Name stays null.
            return (ConnectionHierarchy)XmlFile.Load(typeof(ConnectionHierarchy), FileName) ?? new ConnectionHierarchy();
        }

        public void Save(ConnectionHierarchy hierarchy)
        {
            XmlFile.Save(FileName, hierarchy);
        }
    }
}
