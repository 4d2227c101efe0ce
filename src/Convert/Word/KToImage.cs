/*
 * Turns a Word file into one JPEG file per page. ProcessImpl parses the input, uses a temporary
 * copy of the source when it is not writable, saves the document as PDF into a memory stream with
 * Aspose.Words, and reloads that stream with Aspose.Pdf. ConvertPdfToImagesWithSizeLimit then
 * renders the chosen pages at a DPI capped so the longer side stays within 4500 pixels. Progress
 * is reported as 0 at the start, rises to 90 over the pages, and reaches 100 at the end.
 * CheckAbort runs before loading and after every page.
 */
using Aspose.Pdf.Devices;
using Aspose.Pdf.Forms;
using Aspose.Words;
using Aspose.Words.Saving;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.App;
using Pdfcore.Src.Log;
using Pdfcore.Src.Protocol;
using Pdfcore.Src.Protocol.Convert;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Pdfcore.Src.Convert.Word
{
    class KToImage : KConvertWorkBase
    {
        public KToImage(IDispatcher dispatcher) : base(dispatcher)
        {
        }

        /// <summary>
        /// Returns true once at least one page image has been written. An abort thrown by
        /// CheckAbort passes every catch filter and leaves the method early, so the final progress
        /// update of 100 is skipped.
        /// </summary>
        protected override bool ProcessImpl(Int32 nTaskId, JObject json, out string strError)
        {
            strError = "";
            var stopwatch = Stopwatch.StartNew();
            KLog.WriteLog("=== Word to Image conversion started ===");

            KWordToImageInput input = KWordToImageInput.Parse(json);
            if (input == null)
            {
                strError = "param is incorrect.";
                return false;
            }

            // 更新进度：开始
            UpdateProgress(0, "");
            CheckAbort();

            // 检查文件写权限
            if (!KUtils.IsFileWritable(input.source_path))
            {
                // An empty result means the copy failed, and the original path is kept.
                string tmp_source_path = KUtils.CopyToTempFolder(input.source_path);
                if (tmp_source_path.Length > 0)
                    input.source_path = tmp_source_path;
            }

            if (!Directory.Exists(input.target_path))
            {
                Directory.CreateDirectory(input.target_path);
            }

            bool bConvertRet = false;

            try
            {
                // 使用 Aspose.Words 转换
                Document doc = new Document(input.source_path);

                using (MemoryStream stream = new MemoryStream())
                {
                    // 使用 PdfSaveOptions - 提高图片质量
                    PdfSaveOptions options = new PdfSaveOptions();
                    options.OptimizeOutput = false;
                    options.PreserveFormFields = true;
                    options.ImageCompression = PdfImageCompression.Auto;  // 自动选择压缩方式
                    options.JpegQuality = 95;  // 提高JPEG质量到95%

                    doc.Save(stream, options);
                    // Drops the Word model and collects garbage before the PDF copy is loaded, so
                    // both are not held in memory at once.
                    doc = null;
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    // 加载PDF
                    Aspose.Pdf.Document pdfDoc = new Aspose.Pdf.Document(stream);

                    // 获取要转换的页面范围
                    List<int> pagesToConvert = input.pages;
                    // With no pages given, every page is rendered; the numbers run from 1 because
                    // Aspose.Pdf pages are 1-based.
                    if (pagesToConvert == null || pagesToConvert.Count == 0)
                    {
                        pagesToConvert = new List<int>();
                        for (int i = 1; i <= pdfDoc.Pages.Count; i++)
                        {
                            pagesToConvert.Add(i);
                        }
                    }

                    // 转换为图片 - 带尺寸限制
                    ConvertPdfToImagesWithSizeLimit(pdfDoc, input, pagesToConvert, ref bConvertRet, ref strError);

                    pdfDoc.FreeMemory();
                    pdfDoc.Dispose();
                }
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                // Any failure but an abort in loading or rendering the whole document ends as false
                // with the message in strError; progress still reaches 100.
                KLog.WriteLog("Word to PDF to image convert failed: " + e.Message);
                strError = e.Message;
                bConvertRet = false;
            }

            // 更新进度：完成
            UpdateProgress(100, "");

            return bConvertRet;
        }

        /// <summary>
        /// Renders each requested page on its own, so a failing page is logged and skipped and the
        /// rest still render. As a result, strError can hold a page error while bConvertRet is
        /// true.
        /// </summary>
        private void ConvertPdfToImagesWithSizeLimit(Aspose.Pdf.Document pdfDoc, KWordToImageInput input,
            List<int> pagesToConvert, ref bool bConvertRet, ref string strError)
        {
            try
            {
                // 配置：最大边长限制（一张图片的最长边）
                int maxDimension = 4500; // 最长边的限制

                // 尝试使用更高质量的配置
                float desiredDPI = 96f; // PDF 默认分辨率
                // The 96 DPI base is multiplied by this factor unless the 4500 pixel cap forces a
                // smaller one.
                float upscaleFactor = 3.5f; // 放大系数

                // 创建自定义渲染选项
                Aspose.Pdf.RenderingOptions renderingOptions = new Aspose.Pdf.RenderingOptions();
                renderingOptions.SystemFontsNativeRendering = true;
                renderingOptions.ConvertFontsToUnicodeTTF = true;

                // 逐页转换PDF为图片
                for (int i = 0; i < pagesToConvert.Count; i++)
                {
                    Resolution resolution = null;
                    JpegDevice jpegDevice = null;
                    try
                    {
                        int pageNum = pagesToConvert[i];
                        // Page numbers from the input are used as given, so a number of 0 or one
                        // beyond Pages.Count throws into the per-page catch.
                        Aspose.Pdf.Page page = pdfDoc.Pages[pageNum];

                        // 使用 GetPageRect 获取实际渲染的页面尺寸（考虑裁剪框）
                        var mediaBox = page.GetPageRect(true);
                        float pageWidthPt = (float)mediaBox.Width;
                        float pageHeightPt = (float)mediaBox.Height;

                        // 点到像素的换算系数
                        float pointToPixel = desiredDPI / 72f;

                        // 计算放大后的图片尺寸
                        float predictedWidthPx = pageWidthPt * pointToPixel * upscaleFactor;
                        float predictedHeightPx = pageHeightPt * pointToPixel * upscaleFactor;

                        // 计算基于最长边限制的缩放比例
                        float scaleX = Math.Min(maxDimension, predictedWidthPx) / (pageWidthPt * pointToPixel);
                        // For A4 (595 by 842 pt), the predicted sizes are 2777 by 3929 px, both
                        // scales are 3.5, and the DPI is 336. For A3 (842 by 1191 pt), the height
                        // would be 5558 px, so scaleY becomes 4500 / 1588 = 2.834 and the DPI is
                        // 272, which gives a height of about 4499 px.
                        float scaleY = Math.Min(maxDimension, predictedHeightPx) / (pageHeightPt * pointToPixel);

                        // 取较小的缩放比例，确保图片长边不超过限制
                        float safeScale = Math.Min(scaleX, scaleY);

                        // 计算最终DPI
                        int finalDPI = (int)(desiredDPI * safeScale);

                        // 创建分辨率对象
                        resolution = new Resolution(finalDPI);

                        // 创建JPEG设备
                        jpegDevice = new JpegDevice(resolution);
                        jpegDevice.RenderingOptions = renderingOptions;

                        // 生成输出文件名
                        string filename = (pageNum + input.offsetNo).ToString();
                        // The file name is the page number plus offsetNo, with no extension; for
                        // example, page 1 with offsetNo 10 is written as "11".
                        string img_path = Path.Combine(input.target_path, filename);

                        // 转换单页
                        using (FileStream outputStream = new FileStream(img_path, FileMode.Create))
                        {
                            jpegDevice.Process(page, outputStream);
                            outputStream.Flush();
                        }

                        // Stays true after a later page fails; only the outer catch resets it.
                        bConvertRet = true;

                        // 显式释放当前循环的对象
                        jpegDevice = null;
                        resolution = null;

                        // 每转换3页强制垃圾回收一次
                        if (i % 3 == 2)
                        {
                            // Runs after every third page (i = 2, 5, 8…), which limits memory
                            // growth on long documents.
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            GC.Collect();
                            KLog.WriteLog($"Memory cleaned after page {pageNum}");
                        }
                    }
                    catch (Exception e)
                    {
                        // This is a page-level failure, so the loop carries on with the next page
                        // and progress still advances.
                        KLog.WriteLog($"Page {pagesToConvert[i]} failed: " + e.Message);
                        strError = e.Message;
                    }
                    finally
                    {
                        // 确保无论成功还是失败都释放资源
                        jpegDevice = null;
                        resolution = null;
                    }

                    // Integer division spreads the pages over 0–90; for 4 pages the values are 22,
                    // 45, 67 and 90.
                    UpdateProgress((i + 1) * 90 / pagesToConvert.Count, "");
                    // This call sits outside the per-page try, so an abort is not swallowed as a
                    // page failure.
                    CheckAbort();
                }
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                // Handles failures outside a single page, such as setting up the rendering
                // options.
                strError = e.Message;
                bConvertRet = false;
            }
            finally
            {
                // 方法结束前强制垃圾回收
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                KLog.WriteLog("ConvertPdfToImagesWithSizeLimit completed, memory cleaned");
            }
        }
    }
}
