/*
 * Base for one conversion work. Process first stores the task id and then runs the subclass's
 * ProcessImpl, which reports progress through UpdateProgress and calls CheckAbort between steps.
 * Both of these reach the dispatcher with the stored id. CheckAbort turns an abort into
 * OperationCanceledException, and Process catches that exception like any other, so the dispatcher
 * gets a false result instead of an exception.
 */
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Log;
using Pdfcore.Src.Protocol;
using System;

namespace Pdfcore.Src.Convert
{
    abstract class KConvertWorkBase
    {
        private IDispatcher m_dispatcher;
        private Int32 m_nTaskId = 0;

        public KConvertWorkBase(IDispatcher dispatcher)
        {
            m_dispatcher = dispatcher;
        }

        /// <summary>
        /// Runs the task; an exception that escapes it, an abort included, gives false with its message.
        /// </summary>
        public bool Process(Int32 nTaskId, JObject json, out string strError)
        {
            // The id is set before ProcessImpl runs, because UpdateProgress and CheckAbort take no
            // id and would otherwise report or check task 0.
            m_nTaskId = nTaskId;
            try
            {
                return ProcessImpl(nTaskId, json, out strError);
            }
            catch (Exception e)
            {
                KLog.WriteLog($"Task {nTaskId} failed: " + e.Message);
                strError = e.Message;
                return false;
            }
        }

        protected abstract bool ProcessImpl(Int32 nTaskId, JObject json, out string strError);

        protected void UpdateProgress(int nProgress, string strMsg)
        {
            m_dispatcher.OnProgress(m_nTaskId, nProgress, strMsg);
        }

        protected void CheckAbort()
        {
            if (m_dispatcher.IsAborted(m_nTaskId))
            {
                throw new OperationCanceledException("task aborted");
            }
        }
    }
}
