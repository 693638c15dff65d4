using System.Collections.Generic;
using System.IO;
using FireFormInterfaces;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace LanviLor
{
    /// <summary>
    /// Fills a PDF template page by page. Each ApplyDataToPage adds one flattened copy of the
    /// template's first page with its fields set from the data.
    /// </summary>
    public class Generate
    {
        private readonly byte[] template;
        private readonly bool isDraft;
        private readonly bool isMemoryOnly;
        // Each page is held as its PDF bytes when isMemoryOnly, otherwise as a temporary file.
        private readonly List<byte[]> pages = new List<byte[]>();
        private readonly List<string> pageFiles = new List<string>();

        public Generate(Stream template, bool isDraft, bool isMemoryOnly)
        {
            using (var copy = new MemoryStream())
            {
                template.CopyTo(copy);
                this.template = copy.ToArray();
            }
            this.isDraft = isDraft;
            this.isMemoryOnly = isMemoryOnly;
        }

        /// <summary>
        /// Adds one page. Fields the template lacks are skipped; an empty list gives the template
        /// page unfilled.
        /// </summary>
        public void ApplyDataToPage(List<FieldData> data)
        {
            var reader = new PdfReader(template);
            var output = new MemoryStream();
            var stamper = new PdfStamper(reader, output);
            var fields = stamper.AcroFields;
            foreach (var field in data)
            {
                if (fields.Fields.ContainsKey(field.Name))
                {
                    fields.SetField(field.Name, field.Value);
                }
            }
            stamper.FormFlattening = true;
            if (isDraft)
            {
                var size = reader.GetPageSize(1);
                var content = stamper.GetOverContent(1);
                content.BeginText();
                content.SetFontAndSize(BaseFont.CreateFont(BaseFont.HELVETICA_BOLD, BaseFont.WINANSI, false), 96);
                content.SetRgbColorFill(200, 0, 0);
                content.ShowTextAligned(Element.ALIGN_CENTER, "DRAFT", size.Width / 2, size.Height / 2, 45);
                content.EndText();
            }
            stamper.Close();
            reader.Close();

            if (isMemoryOnly)
            {
                pages.Add(output.ToArray());
            }
            else
            {
                var file = Path.GetTempFileName();
                File.WriteAllBytes(file, output.ToArray());
                pageFiles.Add(file);
            }
        }

        private IEnumerable<byte[]> Pages()
        {
            if (isMemoryOnly)
            {
                return pages;
            }
            var read = new List<byte[]>();
            foreach (var file in pageFiles)
            {
                read.Add(File.ReadAllBytes(file));
            }
            return read;
        }

        /// <summary>
        /// Writes all pages, in order, as one PDF over the file at path.
        /// </summary>
        public void Save(string path)
        {
            using (var file = new FileStream(path, FileMode.Create))
            {
                var document = new Document();
                var copy = new PdfCopy(document, file);
                document.Open();
                foreach (var page in Pages())
                {
                    var reader = new PdfReader(page);
                    // The pages are flattened: without this PdfCopy points the catalog at an
                    // AcroForm that it never writes.
                    reader.Catalog.Remove(PdfName.Acroform);
                    copy.AddPage(copy.GetImportedPage(reader, 1));
                    reader.Close();
                }
                document.Close();
            }
        }

        /// <summary>
        /// Writes each page as a PDF file of its own and returns the paths in page order.
        /// </summary>
        public List<string> SaveToFiles()
        {
            if (!isMemoryOnly)
            {
                return new List<string>(pageFiles);
            }
            var files = new List<string>();
            foreach (var page in pages)
            {
                var file = Path.GetTempFileName();
                File.WriteAllBytes(file, page);
                files.Add(file);
            }
            return files;
        }
    }
}
