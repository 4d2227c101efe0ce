using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Convert;
using Pdfcore.Src.Convert.Word;
using Pdfcore.Src.Protocol;
using System;
using System.IO;

namespace Pdfcore.Src.App
{
    /// <summary>
    /// Reads tasks, one JSON object a line, runs each with the work its cmd names, and writes
    /// one JSON line per progress report and one result line per task.
    /// </summary>
    class KDispatcher : IDispatcher
    {
        private TextWriter m_writer;
        private volatile int m_nRunningTaskId = 0;
        private volatile int m_nAbortedTaskId = 0;

        public void Run(TextReader reader, TextWriter writer)
        {
            m_writer = writer;
            string strLine;
            while ((strLine = reader.ReadLine()) != null)
            {
                Int32 nTaskId = ++m_nRunningTaskId;
                bool bRet = false;
                string strError = "";
                try
                {
                    JObject json = JObject.Parse(strLine);
                    string strCmd = json.Value<string>("cmd");
                    if (strCmd == KCommandType.word_to_image.ToString())
                    {
                        bRet = new KToImage(this).Process(nTaskId, json, out strError);
                    }
                    else
                    {
                        strError = "unknown cmd: " + strCmd;
                    }
                }
                catch (Exception e)
                {
                    strError = e.Message;
                }
                Write(new JObject { ["task_id"] = nTaskId, ["result"] = bRet, ["error"] = strError });
            }
        }

        /// <summary>
        /// Marks the running task aborted; the next task starts unmarked.
        /// </summary>
        public void Abort()
        {
            m_nAbortedTaskId = m_nRunningTaskId;
        }

        public void OnProgress(Int32 nTaskId, int nProgress, string strMsg)
        {
            Write(new JObject { ["task_id"] = nTaskId, ["progress"] = nProgress, ["msg"] = strMsg });
        }

        public bool IsAborted(Int32 nTaskId)
        {
            return nTaskId == m_nAbortedTaskId;
        }

        private void Write(JObject json)
        {
            m_writer.WriteLine(json.ToString(Formatting.None));
            m_writer.Flush();
        }
    }
}
