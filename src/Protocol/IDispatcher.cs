using System;

namespace Pdfcore.Src.Protocol
{
    /// <summary>
    /// What a work reports its progress to and asks whether its task is aborted.
    /// </summary>
    interface IDispatcher
    {
        void OnProgress(Int32 nTaskId, int nProgress, string strMsg);
        bool IsAborted(Int32 nTaskId);
    }
}
