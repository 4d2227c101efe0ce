// Stand-in for Aspose.Words (paid licence, not used here): LibreOffice (soffice) renders the
// document to PDF.
using System;
using System.IO;

namespace Aspose.Words
{
    class Document
    {
        private string m_strPath;

        public Document(string strPath)
        {
            if (!File.Exists(strPath))
            {
                throw new FileNotFoundException("file not found: " + strPath);
            }
            m_strPath = strPath;
        }

        /// <summary>
        /// options is ignored in this stub, unlike Aspose.Words, which applies settings such as
        /// JpegQuality and ImageCompression to the PDF it saves.
        /// </summary>
        public void Save(Stream stream, Saving.PdfSaveOptions options)
        {
            // A throwaway profile in the same folder lets conversions run side by side.
            string strFolder = Directory.CreateTempSubdirectory().FullName;
            try
            {
                KTool.Run("soffice", "-env:UserInstallation=" + new Uri(Path.Combine(strFolder, "profile")).AbsoluteUri,
                    "--headless", "--convert-to", "pdf", "--outdir", strFolder, m_strPath);
                string strPdf = Path.Combine(strFolder, Path.GetFileNameWithoutExtension(m_strPath) + ".pdf");
                if (!File.Exists(strPdf))
                {
                    throw new InvalidOperationException("soffice made no PDF of " + m_strPath);
                }
                using (FileStream pdf = File.OpenRead(strPdf))
                {
                    pdf.CopyTo(stream);
                }
            }
            finally
            {
                Directory.Delete(strFolder, true);
            }
        }
    }
}

namespace Aspose.Words.Saving
{
    enum PdfImageCompression
    {
        Auto,
    }

    class PdfSaveOptions
    {
        public bool OptimizeOutput { get; set; }
        public bool PreserveFormFields { get; set; }
        public PdfImageCompression ImageCompression { get; set; }
        public int JpegQuality { get; set; }
    }
}
