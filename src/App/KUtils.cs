using Pdfcore.Src.Log;
using System;
using System.IO;

namespace Pdfcore.Src.App
{
    static class KUtils
    {
        public static bool IsFileWritable(string strPath)
        {
            try
            {
                using (FileStream stream = new FileStream(strPath, FileMode.Open, FileAccess.Write))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the file into a new folder under the temp folder, keeping its name; returns the
        /// copy's path, or "" when the copy fails.
        /// </summary>
        public static string CopyToTempFolder(string strPath)
        {
            try
            {
                string strCopy = Path.Combine(Directory.CreateTempSubdirectory().FullName, Path.GetFileName(strPath));
                File.Copy(strPath, strCopy);
                return strCopy;
            }
            catch (Exception e)
            {
                KLog.WriteLog("CopyToTempFolder failed: " + e.Message);
                return "";
            }
        }
    }
}
