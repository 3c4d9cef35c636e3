// Stands in for Microsoft SQL Server: the few T-SQL rules it needs on top of SQLite — cutting a
// batch into statements, mapping some T-SQL forms to SQLite, and SQL Server-like error numbers.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal struct Statement { public string Text; public int Line; }

    internal static class TSql
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        // A line that begins with one of these starts a new statement when the one before is
        // complete, so statements need not end with ';'.
        private static readonly HashSet<string> Starters = new HashSet<string>
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "DROP", "ALTER", "PRINT", "SET", "USE", "WITH",
            "BEGIN", "COMMIT", "ROLLBACK",
        };

        // Words after which the next line still belongs to the same statement.
        private static readonly HashSet<string> Joiners = new HashSet<string> { "UNION", "ALL", "EXCEPT", "INTERSECT", "AS", ",", "(" };

        // Statements whose first word leaves room for a SELECT/SET/... on a later line.
        private static readonly HashSet<string> Openers = new HashSet<string> { "INSERT", "UPDATE", "WITH" };
        private static readonly HashSet<string> Bodies = new HashSet<string> { "SELECT", "VALUES", "SET", "INSERT", "UPDATE", "DELETE" };

        private static readonly string[][] Errors =
        {
            new[] { "(?:near|unrecognized token:) \"(.*)\"", "102", "Incorrect syntax near '{0}'." },
            new[] { "incomplete input()", "102", "Incorrect syntax near the end of the statement.{0}" },
            new[] { "no such table: (.*)", "208", "Invalid object name '{0}'." },
            new[] { "no such column: (.*)", "207", "Invalid column name '{0}'." },
            new[] { "table (\\S+) already exists", "2714", "There is already an object named '{0}' in the database." },
            new[] { "UNIQUE constraint failed: (.*)", "2627", "Violation of UNIQUE KEY constraint. Cannot insert duplicate key in object '{0}'." },
            new[] { "NOT NULL constraint failed: (.*)", "515", "Cannot insert the value NULL into column '{0}'." },
        };

        /// <summary>Index just past the string, quoted name or comment starting at i; i when none starts there.</summary>
        private static int SkipQuoted(string s, int i)
        {
            char c = s[i], n = i + 1 < s.Length ? s[i + 1] : '\0';
            if (c == '-' && n == '-')
            {
                int end = s.IndexOf('\n', i);
                return end < 0 ? s.Length : end;
            }
            if (c == '/' && n == '*')
            {
                int end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                return end < 0 ? s.Length : end + 2;
            }
            char close = c == '\'' ? '\'' : c == '"' ? '"' : c == '[' ? ']' : '\0';
            if (close == '\0')
            {
                return i;
            }
            for (int j = i + 1; j < s.Length; j++)
            {
                if (s[j] == close)
                {
                    if (j + 1 < s.Length && s[j + 1] == close) j++;
                    else return j + 1;
                }
            }
            return s.Length;
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';
        }

        /// <summary>Cuts a batch into statements at ';' and at lines that start a new statement.</summary>
        public static List<Statement> Split(string text)
        {
            List<Statement> list = new List<Statement>();
            int start = -1, startLine = 0, line = 1, depth = 0;
            string first = "", last = "";
            bool lineStart = true, bodySeen = false;
            Action<int> close = end =>
            {
                if (start >= 0) list.Add(new Statement { Text = text.Substring(start, end - start).TrimEnd(), Line = startLine });
                start = -1;
            };
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\n') { line++; lineStart = true; continue; }
                if (char.IsWhiteSpace(c)) continue;
                int skip = SkipQuoted(text, i);
                bool comment = skip > i && (c == '-' || c == '/');
                if (comment)
                {
                    for (int j = i; j < skip; j++) if (text[j] == '\n') line++;
                    i = skip - 1;
                    continue;
                }
                if (c == ';')
                {
                    close(i);
                    lineStart = false;
                    continue;
                }
                string word = c.ToString();
                int next = Math.Max(skip, i + 1);
                if (IsWordChar(c))
                {
                    while (next < text.Length && IsWordChar(text[next])) next++;
                    word = text.Substring(i, next - i).ToUpperInvariant();
                    bool joined = Joiners.Contains(last) || (Openers.Contains(first) && !bodySeen);
                    // SQL Server parses the whole batch. Here a statement ends only at ';' or at a
                    // starter word at the start of a line outside parentheses, so other layouts
                    // may be cut differently.
                    if (start >= 0 && lineStart && depth == 0 && Starters.Contains(word) && !joined) close(i);
                }
                if (start < 0)
                {
                    start = i; startLine = line; first = word; depth = 0; bodySeen = false;
                }
                else if (depth == 0 && Bodies.Contains(word))
                {
                    bodySeen = true;
                }
                if (c == '(') depth++;
                if (c == ')') depth--;
                for (int j = i; j < next; j++) if (text[j] == '\n') line++;
                last = word;
                lineStart = false;
                i = next - 1;
            }
            close(text.Length);
            return list;
        }

        /// <summary>Applies code to the parts of sql outside strings, quoted names and comments; drops the N of N'...'.</summary>
        public static string Rewrite(string sql, Func<string, string> code)
        {
            StringBuilder result = new StringBuilder();
            int segment = 0;
            for (int i = 0; i < sql.Length;)
            {
                int end = SkipQuoted(sql, i);
                if (end == i)
                {
                    i++;
                    continue;
                }
                string part = code(sql.Substring(segment, i - segment));
                int n = part.Length;
                if (sql[i] == '\'' && n > 0 && char.ToUpperInvariant(part[n - 1]) == 'N' && (n == 1 || !IsWordChar(part[n - 2])))
                {
                    part = part.Substring(0, n - 1);
                }
                result.Append(part).Append(sql, i, end - i);
                segment = i = end;
            }
            return result.Append(code(sql.Substring(segment))).ToString();
        }

        /// <summary>T-SQL forms SQLite lacks: TOP n, BEGIN/COMMIT/ROLLBACK TRAN[SACTION] name, GETDATE().</summary>
        public static string ToSqlite(string sql)
        {
            // GETDATE() becomes SQLite's local time as text, while in SQL Server it returns a
            // datetime value.
            sql = Rewrite(sql, s => Regex.Replace(s, @"\bGETDATE\s*\(\s*\)", "datetime('now','localtime')", Options));
            // TOP is recognised only at the very start of a SELECT, whereas SQL Server also
            // accepts it in subqueries and in INSERT, UPDATE and DELETE.
            Match top = Regex.Match(sql, @"^(SELECT\s+(?:DISTINCT\s+)?)TOP\s*\(?\s*(\d+)\s*\)?", Options);
            if (top.Success)
            {
                sql = top.Groups[1].Value + sql.Substring(top.Length) + "\nLIMIT " + top.Groups[2].Value;
            }
            return Regex.Replace(sql, @"^(BEGIN|COMMIT|ROLLBACK)\s+TRAN(SACTION)?\b.*$", "$1", Options);
        }

        /// <summary>The SQL Server error number and message for a SQLite error message.</summary>
        public static int Translate(string sqliteMessage, out string message)
        {
            string[] lines = sqliteMessage.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            message = lines.Length == 0 ? sqliteMessage : lines[lines.Length - 1];
            foreach (string[] error in Errors)
            {
                Match m = Regex.Match(message, error[0]);
                if (m.Success)
                {
                    message = string.Format(error[2], m.Groups[1].Value);
                    return int.Parse(error[1]);
                }
            }
            // Every SQLite error that matches none of the patterns gets number 50000, the number
            // SQL Server gives to ad hoc RAISERROR messages, instead of a real engine error
            // number.
            return 50000;
        }
    }
}
