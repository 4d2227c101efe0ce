// Stand-in for Aspose.Words and Aspose.Pdf (paid licence, not used here): runs the
// LibreOffice and poppler tools that do the real work.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Aspose
{
    static class KTool
    {
        /// <summary>
        /// Runs the tool and returns its standard output; throws with its stderr on a non-zero exit.
        /// </summary>
        public static byte[] Run(string strTool, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo(strTool);
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process process = Process.Start(info))
            using (MemoryStream output = new MemoryStream())
            {
                Task<string> error = process.StandardError.ReadToEndAsync();
                process.StandardOutput.BaseStream.CopyTo(output);
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(strTool + " failed: " + error.Result.Trim());
                }
                return output.ToArray();
            }
        }
    }
}
