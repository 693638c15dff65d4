/*
 * Combines the first page of each listed PDF file into one temporary PDF and sends it to the
 * default printer with lp. Each output page keeps its source page's size, while the content is
 * scaled by the size offset and shifted by the position offset. The constructor only stores its
 * arguments, and PrintPdf does the whole job in one call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace LanviLor
{
    /// <summary>
    /// Prints saved page files as one job on the default printer, with each page's content moved
    /// by the pre-printed offset (points, X to the right, Y up) and stretched by the size offset.
    /// </summary>
    public class Render
    {
        private readonly List<string> files;
        private readonly PointF prePrintedOffset;
        private readonly SizeF prePrintedSizeOffset;

        public Render(List<string> files, PointF PrePrintedOffset, SizeF PrePrintedSizeOffset)
        {
            this.files = files;
            prePrintedOffset = PrePrintedOffset;
            prePrintedSizeOffset = PrePrintedSizeOffset;
        }

        public void PrintPdf()
        {
            var job = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
            using (var output = new FileStream(job, FileMode.Create))
            {
                var document = new Document();
                var writer = PdfWriter.GetInstance(document, output);
                foreach (var file in files)
                {
                    var reader = new PdfReader(file);
                    var size = reader.GetPageSize(1);
                    // iTextSharp applies the page size to the next page it starts, so the size is
                    // set before Open and before each NewPage.
                    document.SetPageSize(size);
                    if (!document.IsOpen())
                    {
                        document.Open();
                    }
                    document.NewPage();
                    // For a 612 x 792 page with size offset (61.2, -79.2), scaleX = 673.2 / 612 =
                    // 1.1 and scaleY = 712.8 / 792 = 0.9. A zero offset gives 1.
                    var scaleX = (size.Width + prePrintedSizeOffset.Width) / size.Width;
                    var scaleY = (size.Height + prePrintedSizeOffset.Height) / size.Height;
                    // The matrix maps (x, y) to (x * scaleX + X, y * scaleY + Y), so with offset
                    // (18, -9) the point (100, 700) lands at (128, 621).
                    writer.DirectContent.AddTemplate(writer.GetImportedPage(reader, 1), scaleX, 0, 0, scaleY, prePrintedOffset.X, prePrintedOffset.Y);
                    reader.Close();
                }
                document.Close();
            }

            var lp = Process.Start(new ProcessStartInfo("lp", "\"" + job + "\"") { RedirectStandardOutput = true, RedirectStandardError = true });
            var error = lp.StandardError.ReadToEnd();
            lp.StandardOutput.ReadToEnd();
            lp.WaitForExit();
            // The job file is deleted before the exit code is checked, so it is removed after a
            // failed print as well.
            File.Delete(job);
            if (lp.ExitCode != 0)
            {
                throw new Exception("Printing failed: " + error.Trim());
            }
        }
    }
}
