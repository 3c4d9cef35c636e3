/*
 * Turns a script's text into a list of batch strings and hands them out one at a time through an
 * enumerator interface. The first MoveNext runs Scan, which walks the text once as a state machine
 * and records runs of each kind. Split then cuts the text at the separator runs. Both results are
 * cached in fields, so later calls and Reset only move position. Current is readable only after a
 * MoveNext that returned true.
 */
using System;
using System.Collections.Generic;

namespace ZalriLio.SQLMultiScript.Engine
{
    /// <summary>
    /// Splits a script into the batches between its separator lines. A separator line holds
    /// only GO (any case, white space around it allowed) and counts only outside comments
    /// (-- and /* */, which nest), strings ('...') and identifiers ("..." and [...]).
    /// The script is read on the first MoveNext, which throws ScriptBatchSplittingException
    /// when a comment, string or identifier is not closed. Blank batches come back as the
    /// empty string.
    /// </summary>
    public sealed partial class ScriptBatchSplitter
    {
        private enum StateType
        {
            Code,
            LineComment,
            BlockComment,
            String,
            QuotedIdentifier,
            BracketedIdentifier,
            /// <summary>
            /// Never a scanning state: the state variable is never set to it, and it only labels
            /// the runs that hold a separator line.
            /// </summary>
            Separator
        }

        private partial struct pair
        {
            public StateType type;
            /// <summary>
            /// startIndex and length are character offsets into the script.
            /// </summary>
            public int startIndex;
            public int length;
        }

        private readonly string script;
        private List<pair> parts;
        private List<string> batches;
        /// <summary>
        /// -1 means before the first batch. MoveNext raises it at most to batches.Count, which
        /// means past the last batch.
        /// </summary>
        private int position = -1;

        public ScriptBatchSplitter(string script)
        {
            this.script = script ?? string.Empty;
        }

        public string Current
        {
            get
            {
                // Throws before the first MoveNext, after MoveNext has returned false, and when
                // scanning failed and left batches null.
                if (batches == null || position < 0 || position >= batches.Count)
                {
                    throw new InvalidOperationException();
                }
                return batches[position];
            }
        }

        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            // Scanning is lazy. If Scan throws, batches stays null, so each later MoveNext scans
            // again and throws again.
            if (batches == null)
            {
                parts = Scan(script);
                batches = Split(script, parts);
            }

            // Stopping at Count keeps calls after the end returning false without position growing
            // further.
            if (position < batches.Count)
            {
                ++position;
            }
            return position < batches.Count;
        }

        public void Reset()
        {
            // The cached batches are kept, so the script is not scanned again.
            position = -1;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Cuts the script into runs of code, comments, strings, identifiers and separator lines.
        /// A separator run covers its whole line, line break included.
        /// </summary>
        private static List<pair> Scan(string text)
        {
            List<pair> result = new List<pair>();
            StateType state = StateType.Code;
            int start = 0;
            int depth = 0;
            int i = 0;
            int n = text.Length;

            while (i < n)
            {
                char c = text[i];
                char next = i + 1 < n ? text[i + 1] : '\0';
                switch (state)
                {
                    case StateType.Code:
                        // A separator is looked for only at the start of a line while in code.
                        // Text inside a string or comment that spans lines is never taken as GO.
                        // After a separator run ends, i sits just past its '\n', so back-to-back
                        // GO lines are each found.
                        if (i == 0 || text[i - 1] == '\n')
                        {
                            int end = text.IndexOf('\n', i);
                            // end takes in the line break, or runs to the end of the text on a
                            // last line without one.
                            end = end < 0 ? n : end + 1;
                            // Trim drops spaces, tabs, '\r' and '\n', so "  go \r\n" matches,
                            // while "GO;" or "GO 2" does not.
                            if (string.Equals(text.Substring(i, end - i).Trim(), "GO", StringComparison.OrdinalIgnoreCase))
                            {
                                Add(result, StateType.Code, start, i);
                                Add(result, StateType.Separator, i, end);
                                start = i = end;
                                continue;
                            }
                        }

                        StateType opened = StateType.Code;
                        if (c == '-' && next == '-')
                        {
                            opened = StateType.LineComment;
                        }
                        else if (c == '/' && next == '*')
                        {
                            opened = StateType.BlockComment;
                            depth = 1;
                        }
                        else if (c == '\'')
                        {
                            opened = StateType.String;
                        }
                        else if (c == '"')
                        {
                            opened = StateType.QuotedIdentifier;
                        }
                        else if (c == '[')
                        {
                            opened = StateType.BracketedIdentifier;
                        }

                        if (opened != StateType.Code)
                        {
                            Add(result, StateType.Code, start, i);
                            state = opened;
                            start = i;
                            i += (opened == StateType.LineComment || opened == StateType.BlockComment) ? 2 : 1;
                        }
                        else
                        {
                            ++i;
                        }
                        break;

                    case StateType.LineComment:
                        if (c == '\n')
                        {
                            // The line break itself is code again, so the next line can be a separator.
                            Add(result, state, start, i);
                            state = StateType.Code;
                            start = i;
                        }
                        ++i;
                        break;

                    case StateType.BlockComment:
                        if (c == '/' && next == '*')
                        {
                            ++depth;
                            i += 2;
                        }
                        else if (c == '*' && next == '/')
                        {
                            i += 2;
                            if (--depth == 0)
                            {
                                Add(result, state, start, i);
                                state = StateType.Code;
                                start = i;
                            }
                        }
                        else
                        {
                            ++i;
                        }
                        break;

                    default:
                        // Strings and identifiers end at their closing character, which is
                        // written twice to stand for itself.
                        char close = state == StateType.String ? '\'' : state == StateType.QuotedIdentifier ? '"' : ']';
                        if (c == close)
                        {
                            // For 'a''b', the inner '' is skipped as a pair and the string ends at
                            // the last quote, so the run is the whole 'a''b'.
                            if (next == close)
                            {
                                i += 2;
                                break;
                            }
                            ++i;
                            Add(result, state, start, i);
                            state = StateType.Code;
                            start = i;
                        }
                        else
                        {
                            ++i;
                        }
                        break;
                }
            }

            // An unclosed line comment is accepted, since a script may end inside one with no line
            // break after it.
            if (state != StateType.Code && state != StateType.LineComment)
            {
                string what;
                switch (state)
                {
                    case StateType.BlockComment: what = "comment (/* without */)"; break;
                    case StateType.String: what = "string (' without closing ')"; break;
                    case StateType.QuotedIdentifier: what = "quoted identifier (\" without closing \")"; break;
                    default: what = "identifier ([ without closing ])"; break;
                }
                int line = 1;
                for (int k = 0; k < start; ++k)
                {
                    if (text[k] == '\n')
                    {
                        ++line;
                    }
                }
                throw new ScriptBatchSplittingException(string.Format("Unclosed {0} starting on line {1}.", what, line));
            }

            // The last run keeps its own kind, which is Code or LineComment. An empty script adds
            // nothing here.
            Add(result, state, start, n);
            return result;
        }

        private static void Add(List<pair> parts, StateType type, int start, int end)
        {
            // Zero-length runs are dropped. A separator on the first line therefore leaves no
            // empty Code run before it.
            if (end > start)
            {
                parts.Add(new pair(type, start, end - start));
            }
        }

        /// <summary>
        /// Joins the runs between separators into batches, leaving out the line break before each
        /// separator line. A script with n separators gives n + 1 batches.
        /// </summary>
        private static List<string> Split(string text, List<pair> parts)
        {
            List<string> result = new List<string>();
            int batchStart = 0;
            // Only separator runs matter here. The runs of other kinds between them are taken back
            // from the text as one span.
            foreach (pair part in parts)
            {
                if (part.type == StateType.Separator)
                {
                    result.Add(Batch(text, batchStart, part.startIndex, true));
                    batchStart = part.startIndex + part.length;
                }
            }
            // The batch after the last separator is always added. "A\nGO\nB" gives "A" and "B",
            // "GO" alone gives two empty batches, and an empty script gives one.
            result.Add(Batch(text, batchStart, text.Length, false));
            return result;
        }

        private static string Batch(string text, int start, int end, bool beforeSeparator)
        {
            // Only a batch ending at a separator loses its "\n" or "\r\n". The last batch keeps
            // its trailing line break.
            if (beforeSeparator && end > start && text[end - 1] == '\n')
            {
                --end;
                if (end > start && text[end - 1] == '\r')
                {
                    --end;
                }
            }

            string batch = text.Substring(start, end - start);
            // A batch of white space only becomes the empty string. Any other batch is returned
            // untrimmed, with its leading white space.
            return batch.Trim().Length == 0 ? string.Empty : batch;
        }
    }
}
