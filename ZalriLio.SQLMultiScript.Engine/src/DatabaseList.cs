/*
 * A list of Database objects that writes and reads itself through a serialize formatter under the
 * key "databases". It registers the type names the formatter needs before each read or write.
 */
using System.Collections.Generic;
using ZalriLio.SQL.Shared;

namespace ZalriLio.SQLMultiScript.Engine
{
    /// <summary>
    /// The databases of a project, in the order they were added.
    /// </summary>
    public sealed class DatabaseList : List<Database>, IZalriLioSerializable
    {
        public DatabaseList()
        {
        }

        #region IZalriLioSerializable Members

        public bool Deserialize(int versionId, ISerializeFormatter formatter)
        {
            formatter.AddType("List_database", typeof(List<Database>));
            formatter.AddType("database", typeof(Database));

            // Clearing first means a read replaces the current contents. If the read yields no
            // List of Database, the list stays empty.
            this.Clear();
            List<Database> databases = formatter.ReadList("databases") as List<Database>;
            if (databases != null)
            {
                this.AddRange(databases);
            }

            return true;
        }

        public void Serialize(ISerializeFormatter formatter)
        {
            formatter.AddType("List_database", typeof(List<Database>));
            formatter.AddType("database", typeof(Database));

            // A plain List copy is written, which matches the List_database type registered above.
            formatter.Write("databases", new List<Database>(this));
        }

        public int Version { get { return 1; } }

        #endregion
    }
}
