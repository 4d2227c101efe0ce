/*
 * Pairs an integer document index with a page index that is kept as text; as a struct, both fields
 * start at 0 and null.
 */
using Aspose.Pdf;
using Aspose.Pdf.Annotations;
using Aspose.Pdf.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Log;
using System;


namespace Pdfcore.Src.Convert
{
    struct MERGE_PDF_ErrorSrt
    {
        public int error_doc_index; //文档错误索引
        public string error_page_index; //页码错误索引
    }
}
