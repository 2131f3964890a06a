// Stand-in for a Content Server docbase: objects held in memory, process-wide, loaded from a seed
// file of DQL statements (docbases/NAME.dql) when the docbase is first used.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Documentum.Interop.DFC
{
    internal sealed class Docbase
    {
        /// <summary>
        /// One lock for every docbase and object: the stand-in is called from many threads.
        /// </summary>
        internal static readonly object Sync = new object();

        private static readonly Dictionary<string, Docbase> open = new Dictionary<string, Docbase>(StringComparer.OrdinalIgnoreCase);

        internal readonly string Name;
        internal readonly List<Record> Objects = new List<Record>();
        private readonly Dictionary<string, Record> tickets = new Dictionary<string, Record>();
        private long lastId;

        private Docbase(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The folder of seed files: DFC_DOCBASES, else docbases/ beside this assembly.
        /// </summary>
        internal static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("DFC_DOCBASES");
                if (!string.IsNullOrEmpty(folder)) return folder;
                string assembly = new Uri(typeof(Docbase).Assembly.CodeBase).LocalPath;
                return Path.Combine(Path.GetDirectoryName(assembly), "docbases");
            }
        }

        internal static string[] Names()
        {
            return Directory.GetFiles(Folder, "*.dql").Select(Path.GetFileNameWithoutExtension).ToArray();
        }

        internal static Docbase Open(string name)
        {
            lock (Sync)
            {
                Docbase db;
                if (open.TryGetValue(name ?? "", out db)) return db;
                string seed = Path.Combine(Folder, name + ".dql");
                if (string.IsNullOrEmpty(name) || !File.Exists(seed))
                    throw new COMException("[DM_DOCBROKER_E_NO_SERVERS_FOR_DOCBASE]error: no server for docbase " + name);
                db = new Docbase(name);
                foreach (string line in File.ReadAllLines(seed))
                {
                    if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("--"))
                        Dql.Execute(db, "", line, Path.GetDirectoryName(seed));
                }
                open[name] = db;
                return db;
            }
        }

        internal string NewId()
        {
            return (++lastId).ToString("x16");
        }

        /// <summary>
        /// Adds a new object, filling the attributes that a docbase sets itself.
        /// </summary>
        internal void Insert(Record r, string user)
        {
            if (r.Str("r_object_id").Length == 0) r.Set("r_object_id", NewId());
            lastId = Math.Max(lastId, long.Parse(r.Id, NumberStyles.HexNumber));
            if (r.Get("i_chronicle_id") == null) r.Set("i_chronicle_id", r.Id);
            if (IsType(r.Type, "dm_sysobject"))
            {
                if (r.Get("i_latest_flag") == null) r.Set("i_latest_flag", true);
                if (r.Get("r_version_label") == null) r.Set("r_version_label", new List<object> { "1.0", "CURRENT" });
                if (r.Get("r_lock_owner") == null) r.Set("r_lock_owner", "");
                if (r.Get("owner_name") == null) r.Set("owner_name", user);
            }
            Objects.Add(r);
        }

        internal Record Get(string id)
        {
            Record r = Objects.FirstOrDefault(o => o.Id == id);
            if (r == null) throw new COMException("[DM_API_E_EXIST]error: object " + id + " does not exist");
            return r;
        }

        /// <summary>
        /// True when type is ofType or one of its subtypes, as the dmi_type_info objects say.
        /// </summary>
        internal bool IsType(string type, string ofType)
        {
            if (string.Equals(type, ofType, StringComparison.OrdinalIgnoreCase)) return true;
            Record info = TypeInfo(type);
            return info != null && info.List("r_supertype").Any(t => string.Equals(Values.Str(t), ofType, StringComparison.OrdinalIgnoreCase));
        }

        internal Record TypeInfo(string type)
        {
            return Objects.FirstOrDefault(o => o.Type == "dmi_type_info" && string.Equals(o.Str("r_type_name"), type, StringComparison.OrdinalIgnoreCase));
        }

        internal void CheckType(string type)
        {
            if (type != "dmi_type_info" && TypeInfo(type) == null)
                throw new COMException("[DM_QUERY_E_BAD_TYPE]error: type " + type + " does not exist");
        }

        private IEnumerable<Record> OfType(string type)
        {
            return Objects.Where(o => IsType(o.Type, type));
        }

        internal Record User(string userName)
        {
            return User(u => u.Str("user_name") == userName);
        }

        internal Record User(Func<Record, bool> match)
        {
            return OfType("dm_user").FirstOrDefault(match);
        }

        internal Record Format(string name)
        {
            return OfType("dm_format").FirstOrDefault(f => f.Str("name") == name);
        }

        /// <summary>
        /// Checks a login name (user_login_name or user_os_name) against the user's password
        /// attribute or a login ticket issued for the user; throws when they fail or the user is
        /// not active (user_state other than 0).
        /// </summary>
        internal Record Authenticate(string login, string password)
        {
            lock (Sync)
            {
                Record user = User(u => u.Str("user_login_name") == login || u.Str("user_os_name") == login);
                Record ticketUser;
                if (user == null || string.IsNullOrEmpty(password) || user.Int("user_state") != 0 ||
                    (user.Str("user_password") != password && !(tickets.TryGetValue(password, out ticketUser) && ticketUser == user)))
                    throw new COMException("[DM_SESSION_E_AUTHENTICATION]error: authentication failed for user " + login + " on docbase " + Name);
                return user;
            }
        }

        internal string NewTicket(Record user)
        {
            string ticket = "DM_TICKET=" + Guid.NewGuid().ToString("N");
            tickets[ticket] = user;
            return ticket;
        }

        /// <summary>
        /// The permit of user on an object: a superuser 7, the owner owner_permit, everyone else
        /// world_permit.
        /// </summary>
        internal static int Permit(Record obj, Record user)
        {
            if (IsSuperuser(user)) return 7;
            return obj.Str("owner_name") == user.Str("user_name") ? obj.Int("owner_permit") : obj.Int("world_permit");
        }

        /// <summary>
        /// user_privileges is a set of bits; 16 is the superuser's.
        /// </summary>
        internal static bool IsSuperuser(Record user)
        {
            return (user.Int("user_privileges") & 16) != 0;
        }

        /// <summary>
        /// True when an object of the type carries the attribute: the attributes of a type are
        /// those its objects in the docbase have.
        /// </summary>
        internal bool TypeHasAttr(string type, string name)
        {
            return Objects.Any(o => string.Equals(o.Type, type, StringComparison.OrdinalIgnoreCase) && o.Has(name));
        }

        /// <summary>
        /// The versions of a chronicle, oldest first.
        /// </summary>
        internal List<Record> Versions(string chronicleId)
        {
            return Objects.Where(o => o.Str("i_chronicle_id") == chronicleId).OrderBy(o => o.Id, StringComparer.Ordinal).ToList();
        }
    }

    /// <summary>
    /// An object's attributes: a repeating attribute holds a List of values; a value is a string,
    /// an int, a bool or a DateTime. Contents maps a format name to the bytes in that format.
    /// </summary>
    internal sealed class Record
    {
        private readonly Dictionary<string, object> attrs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, byte[]> Contents = new Dictionary<string, byte[]>();

        internal Record(string type)
        {
            attrs["r_object_type"] = type;
        }

        internal string Id { get { return Str("r_object_id"); } }
        internal string Type { get { return Str("r_object_type"); } }
        internal IEnumerable<string> Names { get { lock (Docbase.Sync) return attrs.Keys.ToList(); } }

        internal bool Has(string name)
        {
            lock (Docbase.Sync) return attrs.ContainsKey(name);
        }

        internal object Get(string name)
        {
            lock (Docbase.Sync)
            {
                object v;
                return attrs.TryGetValue(name, out v) ? v : null;
            }
        }

        internal void Set(string name, object value)
        {
            lock (Docbase.Sync) attrs[name] = value;
        }

        internal string Str(string name)
        {
            return Values.Str(Get(name));
        }

        internal int Int(string name)
        {
            return Values.Int(Get(name));
        }

        /// <summary>
        /// A copy of the values of a repeating attribute (a single value counts as a list of one).
        /// </summary>
        internal List<object> List(string name)
        {
            return new List<object>(Values.List(Get(name)));
        }

        internal Record Copy()
        {
            var copy = new Record(Type);
            lock (Docbase.Sync)
            {
                foreach (var a in attrs) copy.attrs[a.Key] = Values.Copy(a.Value);
            }
            return copy;
        }
    }

    internal static class Values
    {
        internal static string Str(object v)
        {
            var list = v as List<object>;
            if (list != null) return list.Count > 0 ? Str(list[0]) : "";
            if (v is bool) return (bool)v ? "1" : "0";
            if (v is DateTime) return ((DateTime)v) == DateTime.MinValue ? "nulldate" : ((DateTime)v).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            return v == null ? "" : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        internal static int Int(object v)
        {
            v = Scalar(v);
            if (v is bool) return (bool)v ? 1 : 0;
            if (v is int) return (int)v;
            int i;
            return int.TryParse(Str(v), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
        }

        /// <summary>
        /// The value itself, or a new list with the same values, so that it no longer changes with
        /// the object.
        /// </summary>
        internal static object Copy(object v)
        {
            var list = v as List<object>;
            return list == null ? v : new List<object>(list);
        }

        internal static object Scalar(object v)
        {
            var list = v as List<object>;
            return list == null ? v : list.Count > 0 ? list[0] : null;
        }

        internal static List<object> List(object v)
        {
            return v as List<object> ?? (v == null ? new List<object>() : new List<object> { v });
        }

        /// <summary>
        /// Orders two values: booleans and numbers as numbers, dates as dates, the rest as text.
        /// </summary>
        internal static int Compare(object a, object b)
        {
            a = Scalar(a);
            b = Scalar(b);
            int x, y;
            if ((a is bool || a is int || b is bool || b is int) && IsNumber(a, out x) && IsNumber(b, out y)) return x.CompareTo(y);
            if (a is DateTime && b is DateTime) return ((DateTime)a).CompareTo((DateTime)b);
            return string.CompareOrdinal(Str(a), Str(b));
        }

        private static bool IsNumber(object v, out int n)
        {
            n = Int(v);
            return v is bool || v is int || int.TryParse(Str(v), out n);
        }
    }
}
