// Stand-in for the Content Server's DQL engine: parses and runs the SELECT, CREATE, UPDATE and
// DELETE statements that the remoting layer builds and the seed files hold, on a docbase in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Documentum.Interop.DFC
{
    internal sealed class Dql
    {
        private static readonly Regex token = new Regex(@"\s*('(?:[^']|'')*'|\d+|[A-Za-z_][A-Za-z0-9_]*|\S)");
        private static readonly string[] clauseWords = { "WHERE", "ORDER", "GROUP", "IN", "SET", "REMOVE", "SETFILE" };

        private readonly Docbase db;
        private readonly string user;
        private readonly string folder;
        private readonly List<string> toks = new List<string>();
        private int pos;

        private Dql(Docbase db, string user, string text, string folder)
        {
            this.db = db;
            this.user = user;
            this.folder = folder;
            foreach (Match m in token.Matches(text)) toks.Add(m.Groups[1].Value);
        }

        /// <summary>
        /// Runs one statement as user (a user_name); folder is where SETFILE paths start.
        /// </summary>
        internal static List<Dictionary<string, object>> Execute(Docbase db, string user, string text, string folder)
        {
            lock (Docbase.Sync)
            {
                var dql = new Dql(db, user, text, folder);
                List<Dictionary<string, object>> rows = dql.Statement();
                dql.Accept(";");
                if (dql.pos < dql.toks.Count) throw dql.Error();
                return rows;
            }
        }

        /// <summary>
        /// Only SELECT, CREATE, UPDATE and DELETE are read; other DQL statements, such as INSERT,
        /// ALTER TYPE or EXECUTE, end in a syntax error here.
        /// </summary>
        private List<Dictionary<string, object>> Statement()
        {
            if (Accept("SELECT")) return SelectBody().Run();
            if (Accept("CREATE")) return Create();
            if (Accept("UPDATE")) return Change(true);
            if (Accept("DELETE")) return Change(false);
            throw Error();
        }

        // ---- tokens

        private string Peek(int ahead = 0)
        {
            return pos + ahead < toks.Count ? toks[pos + ahead] : "";
        }

        private bool Is(string word, int ahead = 0)
        {
            return string.Equals(Peek(ahead), word, StringComparison.OrdinalIgnoreCase);
        }

        private bool Accept(string word)
        {
            if (!Is(word)) return false;
            pos++;
            return true;
        }

        private void Expect(string word)
        {
            if (!Accept(word)) throw Error();
        }

        private Exception Error()
        {
            return new COMException("[DM_QUERY_E_SYNTAX]error: syntax error in DQL at '" + Peek() + "' in: " + string.Join(" ", toks));
        }

        private string Word()
        {
            string w = Peek();
            if (w.Length == 0 || !(char.IsLetter(w[0]) || w[0] == '_')) throw Error();
            pos++;
            return w;
        }

        private bool IsString()
        {
            return Peek().StartsWith("'");
        }

        private string String()
        {
            if (!IsString()) throw Error();
            string s = toks[pos++];
            return s.Substring(1, s.Length - 2).Replace("''", "'");
        }

        private int? Index()
        {
            if (!Accept("[")) return null;
            int i = int.Parse(toks[pos++], CultureInfo.InvariantCulture);
            Expect("]");
            return i;
        }

        /// <summary>
        /// A literal: 'text', a whole number, TRUE, FALSE, DATE('nulldate') or
        /// DATE('text', 'pattern').
        /// </summary>
        private object Literal()
        {
            if (IsString()) return String();
            // Only whole numbers are literals here; a DQL float such as 1.5 is split into 1, "."
            // and 5, and the statement fails.
            if (Peek().Length > 0 && char.IsDigit(Peek()[0])) return int.Parse(toks[pos++], CultureInfo.InvariantCulture);
            if (Accept("TRUE")) return true;
            if (Accept("FALSE")) return false;
            if (Accept("DATE"))
            {
                Expect("(");
                string text = String();
                if (text.Equals("nulldate", StringComparison.OrdinalIgnoreCase))
                {
                    Expect(")");
                    return DateTime.MinValue;
                }
                Expect(",");
                string pattern = String();
                Expect(")");
                return DateTime.ParseExact(text, pattern.Replace("DD", "dd").Replace("YYYY", "yyyy").Replace("hh", "HH").Replace("mi", "mm"), CultureInfo.InvariantCulture);
            }
            throw Error();
        }

        // ---- SELECT

        private sealed class Source
        {
            internal string Type, Alias, DocumentId;
            internal bool All;
        }

        private sealed class Item
        {
            internal string Name;
            internal Func<Record[], object> Value;
            internal bool Max;
        }

        private sealed class Select
        {
            internal Dql Owner;
            internal bool Star;
            internal readonly List<Item> Items = new List<Item>();
            internal readonly List<Source> Sources = new List<Source>();
            internal Func<Record[], bool> Where = r => true;
            internal readonly List<Func<Record[], object>> GroupBy = new List<Func<Record[], object>>();
            internal readonly List<Func<Record[], object>> OrderBy = new List<Func<Record[], object>>();

            internal List<Dictionary<string, object>> Run()
            {
                IEnumerable<Record[]> rows = new[] { new Record[0] };
                foreach (Source s in Sources)
                {
                    List<Record> candidates = Owner.Candidates(s).ToList();
                    rows = rows.SelectMany(r => candidates.Select(c => r.Concat(new[] { c }).ToArray()));
                }
                List<Record[]> matching = rows.Where(Where).ToList();
                List<List<Record[]>> groups = GroupBy.Count == 0
                    ? matching.Select(r => new List<Record[]> { r }).ToList()
                    : matching.GroupBy(r => string.Join("\u0001", GroupBy.Select(g => Values.Str(g(r))))).Select(g => g.ToList()).ToList();
                IOrderedEnumerable<List<Record[]>> ordered = groups.OrderBy(g => 0);
                foreach (var key in OrderBy)
                    ordered = ordered.ThenBy(g => key(g[0]), Comparer<object>.Create(Values.Compare));
                var result = new List<Dictionary<string, object>>();
                foreach (List<Record[]> g in ordered)
                {
                    var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    if (Star)
                    {
                        foreach (string name in g[0][0].Names) row[name] = Values.Copy(g[0][0].Get(name));
                    }
                    foreach (Item item in Items)
                    {
                        row[item.Name] = Values.Copy(item.Max
                            ? g.Select(item.Value).Aggregate((a, b) => Values.Compare(a, b) >= 0 ? a : b)
                            : item.Value(g[0]));
                    }
                    result.Add(row);
                }
                return result;
            }
        }

        /// <summary>
        /// The objects a FROM source reads: its type and subtypes, latest versions only unless
        /// (all), and with IN DOCUMENT the document and its direct components.
        /// </summary>
        private IEnumerable<Record> Candidates(Source s)
        {
            // No permit filter is applied, so every object of the type is read, whereas a Content
            // Server query returns only objects the user may at least browse.
            IEnumerable<Record> found = db.Objects.Where(o => db.IsType(o.Type, s.Type));
            if (!s.All) found = found.Where(o => !false.Equals(o.Get("i_latest_flag")));
            if (s.DocumentId != null)
            {
                var components = new HashSet<string>(db.Objects
                    .Where(o => o.Type == "dmr_containment" && o.Str("parent_id") == s.DocumentId)
                    .Select(o => o.Str("component_id")));
                found = found.Where(o => o.Id == s.DocumentId || components.Contains(o.Str("i_chronicle_id")));
            }
            return found;
        }

        private Select SelectBody()
        {
            var q = new Select { Owner = this };
            if (Accept("FOR")) Expect("READ");
            if (Accept("*")) q.Star = true;
            else
            {
                do
                {
                    var item = new Item();
                    // MAX is the only aggregate here; COUNT, MIN, SUM and AVG, which DQL has, are
                    // read as column names, and the following "(" fails the statement.
                    if (Is("MAX") && Is("(", 1))
                    {
                        pos += 2;
                        item.Value = Operand(q, out item.Name);
                        item.Name = "max(" + item.Name + ")";
                        item.Max = true;
                        Expect(")");
                    }
                    else item.Value = Operand(q, out item.Name);
                    if (Accept("AS")) item.Name = Word();
                    q.Items.Add(item);
                } while (Accept(","));
            }
            Expect("FROM");
            do
            {
                var s = new Source { Type = Word() };
                db.CheckType(s.Type);
                if (Is("(") && Is("ALL", 1))
                {
                    pos += 2;
                    Expect(")");
                    s.All = true;
                }
                if (Is("IN") && Is("DOCUMENT", 1))
                {
                    pos += 2;
                    Expect("ID");
                    Expect("(");
                    s.DocumentId = String();
                    Expect(")");
                }
                if (Peek().Length > 0 && char.IsLetter(Peek()[0]) && !clauseWords.Any(w => Is(w))) s.Alias = Word();
                q.Sources.Add(s);
            } while (Accept(","));
            if (Accept("WHERE")) q.Where = Or(q);
            if (Accept("GROUP"))
            {
                Expect("BY");
                string name;
                do q.GroupBy.Add(Operand(q, out name)); while (Accept(","));
            }
            if (Accept("ORDER"))
            {
                Expect("BY");
                do
                {
                    string name;
                    q.OrderBy.Add(Operand(q, out name));
                    // Only ascending order is read; a DESC, which DQL accepts, is left unread and
                    // makes Execute throw.
                    Accept("ASC");
                } while (Accept(","));
            }
            return q;
        }

        // ---- conditions and operands

        private Func<Record[], bool> Or(Select q)
        {
            var left = And(q);
            while (Accept("OR"))
            {
                var a = left;
                var b = And(q);
                left = r => a(r) || b(r);
            }
            return left;
        }

        private Func<Record[], bool> And(Select q)
        {
            var left = Condition(q);
            while (Accept("AND"))
            {
                var a = left;
                var b = Condition(q);
                left = r => a(r) && b(r);
            }
            return left;
        }

        private Func<Record[], bool> Condition(Select q)
        {
            if (Accept("("))
            {
                var c = Or(q);
                Expect(")");
                return c;
            }
            if (Accept("FOLDER"))
            {
                Expect("(");
                // FOLDER takes only ID('...') here; DQL's FOLDER('/path') and the DESCEND option
                // fail as syntax errors.
                Expect("ID");
                Expect("(");
                string folderId = String();
                Expect(")");
                Expect(")");
                return r => Values.List(Column(q, r, null, "i_folder_id")).Any(v => Values.Str(v) == folderId);
            }
            string name;
            if (Accept("ANY"))
            {
                var attr = Operand(q, out name);
                Expect("IN");
                var set = Set(q);
                return r => Values.List(attr(r)).Any(v => set(r).Any(s => Values.Compare(v, s) == 0));
            }
            var left = Operand(q, out name);
            if (Accept("IS"))
            {
                // IS is read only as IS NOT NULLSTRING; DQL's IS NULLSTRING, IS NULL and IS NOT
                // NULL fail here.
                Expect("NOT");
                Expect("NULLSTRING");
                return r => Values.Str(left(r)).Length > 0;
            }
            if (Accept("LIKE"))
            {
                var pattern = Operand(q, out name);
                return r => Like(Values.Str(left(r)), Values.Str(pattern(r)));
            }
            if (Accept("IN"))
            {
                var set = Set(q);
                return r => set(r).Any(s => Values.Compare(left(r), s) == 0);
            }
            // Only = compares here; DQL's <>, !=, <, >, <= and >= fail as syntax errors.
            Expect("=");
            var right = Operand(q, out name);
            return r => Values.Compare(left(r), right(r)) == 0;
        }

        /// <summary>
        /// The values of IN ( ... ): a list of literals, or a subquery whose first column gives
        /// every value it holds, repeating ones included. A subquery runs once.
        /// </summary>
        private Func<Record[], List<object>> Set(Select q)
        {
            Expect("(");
            List<object> values;
            if (Accept("SELECT"))
            {
                Select sub = SelectBody();
                values = null;
                Expect(")");
                return r => values ?? (values = sub.Run().SelectMany(row => Values.List(row[sub.Items[0].Name])).ToList());
            }
            values = new List<object>();
            do values.Add(Literal()); while (Accept(","));
            Expect(")");
            return r => values;
        }

        private Func<Record[], object> Operand(Select q, out string name)
        {
            name = null;
            if (Accept("USER")) return r => user;
            if (Is("LOWER") && Is("(", 1))
            {
                pos += 2;
                var inner = Operand(q, out name);
                Expect(")");
                return r => Values.Str(inner(r)).ToLowerInvariant();
            }
            if (IsString() || char.IsDigit(Peek().FirstOrDefault()) || Is("TRUE") || Is("FALSE") || Is("DATE"))
            {
                object value = Literal();
                return r => value;
            }
            string qualifier = null;
            name = Word();
            if (Accept("."))
            {
                qualifier = name;
                name = Word();
            }
            string attr = name;
            return r => Column(q, r, qualifier, attr);
        }

        /// <summary>
        /// A column of a row: the source named by the qualifier (alias or type), else the first
        /// source whose object has the attribute.
        /// </summary>
        private static object Column(Select q, Record[] row, string qualifier, string name)
        {
            for (int i = 0; i < row.Length; i++)
            {
                Source s = q.Sources[i];
                bool named = qualifier == null || qualifier.Equals(s.Alias, StringComparison.OrdinalIgnoreCase) || qualifier.Equals(s.Type, StringComparison.OrdinalIgnoreCase);
                if (named && (qualifier != null || row[i].Has(name))) return row[i].Get(name);
            }
            return null;
        }

        private static bool Like(string value, string pattern)
        {
            string regex = "^" + string.Concat(pattern.Select(c => c == '%' ? ".*" : c == '_' ? "." : Regex.Escape(c.ToString()))) + "$";
            return Regex.IsMatch(value, regex, RegexOptions.Singleline);
        }

        // ---- CREATE, UPDATE, DELETE

        private List<Dictionary<string, object>> Create()
        {
            var r = new Record(Word());
            db.CheckType(r.Type);
            Expect("OBJECT");
            List<Action<Record>> changes = Changes();
            foreach (var change in changes) change(r);
            db.Insert(r, user);
            return Result("object_created", r.Id);
        }

        private List<Dictionary<string, object>> Change(bool update)
        {
            var q = new Select { Owner = this };
            var s = new Source { Type = Word() };
            db.CheckType(s.Type);
            if (Accept("("))
            {
                Expect("ALL");
                Expect(")");
                s.All = true;
            }
            q.Sources.Add(s);
            if (!Accept("OBJECT")) Expect("OBJECTS");
            List<Action<Record>> changes = update ? Changes() : null;
            if (Accept("WHERE")) q.Where = Or(q);
            // Matching objects are changed or removed with no write or delete permit check,
            // whereas the Content Server would apply one.
            List<Record> matching = Candidates(s).Where(o => q.Where(new[] { o })).ToList();
            foreach (Record o in matching)
            {
                if (update) changes.ForEach(c => c(o));
                else db.Objects.Remove(o);
            }
            return Result(update ? "objects_updated" : "objects_deleted", matching.Count);
        }

        /// <summary>
        /// SET a = v, SET a[i] = v, REMOVE a[i] and SETFILE 'path' WITH CONTENT_FORMAT = 'format'
        /// (the first file is the primary content, later ones renditions), commas optional.
        /// </summary>
        private List<Action<Record>> Changes()
        {
            var changes = new List<Action<Record>>();
            while (true)
            {
                Accept(",");
                // DQL's APPEND, INSERT and TRUNCATE are not read here: they end the change list,
                // and the unread tokens make Execute throw.
                if (Accept("SET"))
                {
                    string name = Word();
                    int? index = Index();
                    Expect("=");
                    object value = Literal();
                    changes.Add(r => SetValue(r, name, index, value));
                }
                else if (Accept("REMOVE"))
                {
                    string name = Word();
                    int index = Index() ?? 0;
                    changes.Add(r =>
                    {
                        List<object> list = r.List(name);
                        if (index < list.Count) list.RemoveAt(index);
                        r.Set(name, list);
                    });
                }
                else if (Accept("SETFILE"))
                {
                    string file = Path.Combine(folder ?? "", String());
                    Expect("WITH");
                    Expect("CONTENT_FORMAT");
                    Expect("=");
                    string format = String();
                    changes.Add(r =>
                    {
                        if (r.Contents.Count == 0) r.Set("a_content_type", format);
                        r.Contents[format] = File.ReadAllBytes(file);
                    });
                }
                else return changes;
            }
        }

        private static void SetValue(Record r, string name, int? index, object value)
        {
            if (index == null)
            {
                r.Set(name, value);
                return;
            }
            List<object> list = r.List(name);
            while (list.Count <= index.Value) list.Add("");
            list[index.Value] = value;
            r.Set(name, list);
        }

        private static List<Dictionary<string, object>> Result(string name, object value)
        {
            return new List<Dictionary<string, object>> { new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { name, value } } };
        }
    }
}
