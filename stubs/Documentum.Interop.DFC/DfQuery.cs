// Stand-in for DFC queries: the statement runs in the stand-in's DQL engine and the rows come
// back in a collection.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Documentum.Interop.DFC
{
    internal sealed class DfQuery : DfComObject, IDfQuery
    {
        static DfQuery() { DfComIdentity.Register(); }

        private string dql;

        public void setDQL(string dqlStatement) { dql = dqlStatement; }

        public IDfCollection execute(IDfSession session, int queryType)
        {
            var s = (DfSession)session;
            return new DfCollection(Dql.Execute(s.Db, s.UserName, dql, null));
        }
    }

    /// <summary>
    /// Rows of a query; a repeating column reads its first value by getString and each value by
    /// getRepeatingString.
    /// </summary>
    internal sealed class DfCollection : DfComObject, IDfCollection
    {
        static DfCollection() { DfComIdentity.Register(); }

        private readonly List<Dictionary<string, object>> rows;
        private int index = -1;

        internal DfCollection(List<Dictionary<string, object>> rows) { this.rows = rows; }

        public bool next() { return ++index < rows.Count; }
        public void close() { index = rows.Count; }
        public int getInt(string attrName) { return Values.Int(Value(attrName)); }
        public string getString(string attrName) { return Values.Str(Value(attrName)); }
        public string getRepeatingString(string attrName, int valueIndex) { return Values.Str(Values.List(Value(attrName))[valueIndex]); }
        public int getValueCount(string attrName) { return Values.List(Value(attrName)).Count; }

        private object Value(string attrName)
        {
            if (index < 0 || index >= rows.Count) throw new COMException("[DM_API_E_NO_ROW]error: the collection has no current row");
            object value;
            if (!rows[index].TryGetValue(attrName, out value))
                throw new COMException("[DM_API_E_BADATTRNAME]error: " + attrName + " is not in the collection");
            return value;
        }
    }
}
