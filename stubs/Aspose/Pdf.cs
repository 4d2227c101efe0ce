// Stand-in for Aspose.Pdf (paid licence, not used here): poppler's pdfinfo reads the pages and
// pdftoppm renders them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Aspose.Pdf
{
    class Document : IDisposable
    {
        private string m_strPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");

        public PageCollection Pages { get; } = new PageCollection();

        public Document(Stream stream)
        {
            stream.Position = 0;
            using (FileStream file = File.Create(m_strPath))
            {
                stream.CopyTo(file);
            }
            string strInfo = Encoding.UTF8.GetString(KTool.Run("pdfinfo", "-f", "1", "-l", int.MaxValue.ToString(), m_strPath));
            foreach (Match match in Regex.Matches(strInfo, @"^Page +\d+ size: +([\d.]+) x ([\d.]+)", RegexOptions.Multiline))
            {
                Pages.Add(new Page(m_strPath, Pages.Count + 1, double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture),
                    double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture)));
            }
        }

        /// <summary>
        /// The body is empty in this stub, unlike Aspose.Pdf, where FreeMemory releases the
        /// document's cached resources.
        /// </summary>
        public void FreeMemory()
        {
        }

        public void Dispose()
        {
            File.Delete(m_strPath);
        }
    }

    class PageCollection
    {
        private List<Page> m_pages = new List<Page>();

        public int Count => m_pages.Count;

        /// <summary>
        /// 1-based; throws outside 1..Count.
        /// </summary>
        public Page this[int index]
        {
            get
            {
                if (index < 1 || index > Count)
                {
                    throw new IndexOutOfRangeException($"page {index} is not in 1..{Count}");
                }
                return m_pages[index - 1];
            }
        }

        public void Add(Page page)
        {
            m_pages.Add(page);
        }
    }

    class Page
    {
        public string PdfPath { get; }
        public int Number { get; }
        private Rectangle m_rect;

        public Page(string strPdfPath, int nNumber, double width, double height)
        {
            PdfPath = strPdfPath;
            Number = nNumber;
            m_rect = new Rectangle { Width = width, Height = height };
        }

        /// <summary>
        /// considerRotation is ignored in this stub, which always returns the size pdfinfo printed.
        /// Aspose.Pdf gives the rotated width and height when the argument is true.
        /// </summary>
        public Rectangle GetPageRect(bool considerRotation)
        {
            return m_rect;
        }
    }

    class Rectangle
    {
        public double Width { get; set; }
        public double Height { get; set; }
    }

    class RenderingOptions
    {
        public bool SystemFontsNativeRendering { get; set; }
        public bool ConvertFontsToUnicodeTTF { get; set; }
    }
}

namespace Aspose.Pdf.Devices
{
    class Resolution
    {
        public int Dpi { get; }

        public Resolution(int dpi)
        {
            Dpi = dpi;
        }
    }

    class JpegDevice
    {
        private Resolution m_resolution;

        public RenderingOptions RenderingOptions { get; set; }

        public JpegDevice(Resolution resolution)
        {
            m_resolution = resolution;
        }

        /// <summary>
        /// RenderingOptions is never read in this stub, so its font settings have no effect on the
        /// JPEG that pdftoppm makes, unlike Aspose.Pdf, which applies them.
        /// </summary>
        public void Process(Page page, Stream output)
        {
            string strPage = page.Number.ToString();
            byte[] jpeg = KTool.Run("pdftoppm", "-jpeg", "-r", m_resolution.Dpi.ToString(), "-f", strPage, "-l", strPage,
                "-singlefile", page.PdfPath);
            output.Write(jpeg, 0, jpeg.Length);
        }
    }
}

// Imported by the first commit, which uses nothing in them.
namespace Aspose.Pdf.Forms
{
}

namespace Aspose.Pdf.Annotations
{
}
