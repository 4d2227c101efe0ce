/*
 * Runs KDispatcher end to end: task lines go in through a StringReader, and every line written
 * back is parsed as JSON. The two-page RTF source covers rendering each page, skipping a page that
 * does not exist, and aborting after the first page. Results separates the one result line of each
 * task from the progress lines. The abort test uses a writer that calls Abort from inside the
 * dispatcher's own progress write, so the abort lands in the middle of a task on the same thread.
 */
using Newtonsoft.Json.Linq;
using Pdfcore.Src.App;
using Pdfcore.Src.Protocol.Convert;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Pdfcore.Tests
{
    public class KDispatcherTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test writes into a fresh temp folder
        /// and the "images" folders of different tests never collide.
        /// </summary>
        private readonly string m_strFolder = Directory.CreateTempSubdirectory().FullName;

        // Calls Abort() on the first progress line after the start, once a page is done.
        private class KAbortingWriter : StringWriter
        {
            public KDispatcher dispatcher;

            public override void WriteLine(string value)
            {
                base.WriteLine(value);
                // Formatting.None writes the starting report as "progress":0 followed by a comma,
                // so that report is skipped. Setting dispatcher to null afterwards means Abort is
                // called once only.
                if (value.Contains("progress") && !value.Contains("\"progress\":0,") && dispatcher != null)
                {
                    dispatcher.Abort();
                    dispatcher = null;
                }
            }
        }

        private string WriteTwoPageDocument()
        {
            string strPath = Path.Combine(m_strFolder, "two pages.rtf");
            // \page forces a page break, so the document renders as exactly two pages.
            File.WriteAllText(strPath, @"{\rtf1\ansi first page\page second page\par}");
            return strPath;
        }

        private static string Task(string strSource, string strTarget, string strPages)
        {
            // With offsetNo 10, the tests below expect the images of pages 1 and 2 to be named 11
            // and 12. An empty pages array asks for every page.
            return new JObject { ["cmd"] = "word_to_image", ["source_path"] = strSource, ["target_path"] = strTarget,
                ["offsetNo"] = 10, ["pages"] = JArray.Parse(strPages) }.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static List<JObject> Run(string strInput, StringWriter writer = null, KDispatcher dispatcher = null)
        {
            writer = writer ?? new StringWriter();
            (dispatcher ?? new KDispatcher()).Run(new StringReader(strInput), writer);
            // The dispatcher writes each JSON object on one line, so splitting on \n gives one
            // object per piece. RemoveEmptyEntries drops the empty piece after the last newline.
            return writer.ToString().Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Select(JObject.Parse).ToList();
        }

        private static List<JObject> Results(List<JObject> lines)
        {
            // Progress lines carry no "result" key, so this keeps exactly one line per task, in
            // the order the tasks ran.
            return lines.Where(line => line["result"] != null).ToList();
        }

        [Fact]
        public void WordToImageWritesEveryPageAsJpeg()
        {
            string strTarget = Path.Combine(m_strFolder, "images");
            List<JObject> lines = Run(Task(WriteTwoPageDocument(), strTarget, "[]"));

            foreach (string strName in new[] { "11", "12" })
            {
                byte[] jpeg = File.ReadAllBytes(Path.Combine(strTarget, strName));
                // FF D8 is the JPEG start-of-image marker.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2));
            }
            Assert.Equal(2, Directory.GetFiles(strTarget).Length);
            // The last progress report must reach 100 once both pages are done.
            Assert.Equal(100, (int)lines.Last(line => line["progress"] != null)["progress"]);
            Assert.True((bool)Results(lines).Single()["result"]);
        }

        [Fact]
        public void ParseFailsOnUnknownCmdOrBadPageAndDefaultsToNoPages()
        {
            Assert.Null(KWordToImageInput.Parse(JObject.Parse(@"{""cmd"":""nope"",""pages"":[1]}")));
            Assert.Null(KWordToImageInput.Parse(JObject.Parse(@"{""cmd"":""word_to_image"",""pages"":[""x""]}")));
            Assert.Empty(KWordToImageInput.Parse(JObject.Parse(@"{""cmd"":""word_to_image""}")).pages);
        }

        [Fact]
        public void PageOutsideDocumentIsSkippedAndReported()
        {
            string strTarget = Path.Combine(m_strFolder, "images");
            // Page 5 is beyond the two-page document. Only page 2's image is written, the task
            // still succeeds, and its error names the skipped page.
            JObject result = Results(Run(Task(WriteTwoPageDocument(), strTarget, "[2, 5]"))).Single();

            Assert.Equal(new[] { "12" }, Directory.GetFiles(strTarget).Select(Path.GetFileName));
            Assert.True((bool)result["result"]);
            Assert.Contains("5", (string)result["error"]);
        }

        [Fact]
        public void BadLinesGiveFalseWithReasonAndNextLineRuns()
        {
            string strMissing = Path.Combine(m_strFolder, "missing.docx");
            // The input has three bad lines: text that is not JSON, an unknown cmd, and a missing
            // source. The dispatcher increments the task id before parsing, so even the unparsable
            // line gets id 1 and its own result.
            List<JObject> results = Results(Run("not json\n{\"cmd\":\"nope\"}\n" + Task(strMissing, m_strFolder, "[]")));

            Assert.Equal(new[] { 1, 2, 3 }, results.Select(result => (int)result["task_id"]));
            Assert.All(results, result => Assert.False((bool)result["result"]));
            Assert.All(results, result => Assert.NotEmpty((string)result["error"]));
            Assert.Contains("missing.docx", (string)results[2]["error"]);
        }

        [Fact]
        public void AbortEndsTheRunningTaskOnly()
        {
            string strMissing = Path.Combine(m_strFolder, "missing.docx");
            KDispatcher dispatcher = new KDispatcher();
            KAbortingWriter writer = new KAbortingWriter { dispatcher = dispatcher };
            // Task 1 is aborted after its first page. Task 2 then fails on its missing source, and
            // because IsAborted compares against the stored id 1, task 2 must not report "task
            // aborted".
            List<JObject> lines = Run(Task(WriteTwoPageDocument(), m_strFolder, "[]") + "\n" + Task(strMissing, m_strFolder, "[]"),
                writer, dispatcher);
            List<JObject> results = Results(lines);

            // If task 1 never reports progress 100, the abort stopped it before it finished.
            Assert.DoesNotContain(lines, line => (int?)line["task_id"] == 1 && (int?)line["progress"] == 100);
            Assert.False((bool)results[0]["result"]);
            Assert.Equal("task aborted", (string)results[0]["error"]);
            Assert.NotEqual("task aborted", (string)results[1]["error"]);
        }
    }
}
