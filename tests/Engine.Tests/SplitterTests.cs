/*
 * Feeds scripts to ScriptBatchSplitter through its MoveNext and Current pair. It checks where
 * batches are cut at GO lines and which message an unclosed comment, string or identifier throws.
 */
using System.Collections.Generic;
using Xunit;
using ZalriLio.SQLMultiScript.Engine;

namespace Engine.Tests
{
    public class SplitterTests
    {
        /// <summary>
        /// In the second case, a line holding go with blanks around it splits a from b, and a final
        /// Go leaves an empty last batch, giving a|b|. Lines merely starting with or containing GO
        /// do not split.
        /// </summary>
        [Theory]
        [InlineData("a\nGO\nb", "a|b")]
        [InlineData("a\r\n  go \t\r\nb\r\nGo", "a|b|")]
        [InlineData("a\n-- GO\nGO\nb", "a\n-- GO|b")]
        [InlineData("a -- x\nGO", "a -- x|")]
        [InlineData("/* x\nGO\n*/ a", "/* x\nGO\n*/ a")]
        [InlineData("/* /* */\nGO\n*/", "/* /* */\nGO\n*/")]
        [InlineData("'it''s\nGO\n'", "'it''s\nGO\n'")]
        [InlineData("\"a\nGO\n\"", "\"a\nGO\n\"")]
        [InlineData("[a]]\nGO\n]", "[a]]\nGO\n]")]
        [InlineData("GOTO x\nGO x\na GO", "GOTO x\nGO x\na GO")]
        [InlineData("\nGO\n  \t\nGO\nb", "||b")]
        [InlineData("", "")]
        public void Batches_end_at_GO_lines_outside_comments_strings_and_identifiers(string script, string expected)
        {
            List<string> batches = new List<string>();
            // The loop ends when MoveNext returns false; the splitter is disposable, hence the
            // using block.
            using (ScriptBatchSplitter splitter = new ScriptBatchSplitter(script))
            {
                while (splitter.MoveNext())
                {
                    batches.Add(splitter.Current);
                }
            }
            // Joining with | lets each case state the whole split in one string, with an empty
            // batch showing as nothing between bars.
            Assert.Equal(expected, string.Join("|", batches));
        }

        [Theory]
        [InlineData("SELECT 1\nGO\nSELECT 'abc", "Unclosed string (' without closing ') starting on line 3.")]
        [InlineData("/* a /* b */\nGO", "Unclosed comment (/* without */) starting on line 1.")]
        [InlineData("SELECT \"a", "Unclosed quoted identifier (\" without closing \") starting on line 1.")]
        [InlineData("\nSELECT [a", "Unclosed identifier ([ without closing ]) starting on line 2.")]
        public void An_unclosed_comment_string_or_identifier_throws_from_MoveNext(string script, string message)
        {
            ScriptBatchSplitter splitter = new ScriptBatchSplitter(script);
            ScriptBatchSplittingException e = Assert.Throws<ScriptBatchSplittingException>(() => splitter.MoveNext());
            Assert.Equal(message, e.Message);
        }
    }
}
