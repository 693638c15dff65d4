/*
 * Test helpers that find layouts and build forms through reflection, the same way the example host
 * does. They also turn a PDF into per-page word lists with PdfPig. Layout requires exactly one
 * layout per template file name. Forms gives the i-th form the i-th name from Names and the amount
 * (i + 1) + "00.00" in Box1.
 */
using System.Reflection;
using FireFormInterfaces;
using UglyToad.PdfPig;

namespace LanviLorForms2023.Tests
{
    /// <summary>
    /// Finds layouts and builds forms as the host does, and reads PDFs back.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Tests find a form by the first word of its name. Asking Forms for more than these five
        /// forms throws an index error.
        /// </summary>
        public static readonly string[] Names = { "Ada Lovelace", "Alan Turing", "Grace Hopper", "Edsger Dijkstra", "Barbara Liskov" };

        public static IEnumerable<Type> Layouts()
        {
            return typeof(LanviLor.Generate).Assembly.GetTypes().Where(t => t.GetCustomAttribute<PrintAttribute>() != null);
        }

        public static IPrint Layout(string template)
        {
            return (IPrint)Activator.CreateInstance(Layouts().Single(t => t.GetCustomAttribute<PrintAttribute>().FileName == template));
        }

        public static int FormsPerPage(Type layout)
        {
            // Reads the layout's static FORMS_PER_PAGE field, which must exist and hold an int.
            return (int)layout.GetField("FORMS_PER_PAGE").GetValue(null);
        }

        /// <summary>One form of the layout's [FormType] for each name, in order.</summary>
        public static List<object> Forms(Type layout, int count = 5)
        {
            var formType = layout.GetCustomAttribute<FormTypeAttribute>().FormType.Replace('-', '_');
            var formClass = typeof(FireFormData.Forms2023.Form2023).Assembly
                .GetType("FireFormData.Forms2023." + (char.IsDigit(formType[0]) ? "_" : "") + formType);
            var forms = new List<object>();
            for (int i = 0; i < count; i++)
            {
                var form = (FireFormData.Forms2023.Form2023)Activator.CreateInstance(formClass);
                form.RecipientName = Names[i];
                // This gives "100.00", "200.00" and so on. The other fields stay null.
                form.Box1 = (i + 1) + "00.00";
                forms.Add(form);
            }
            return forms;
        }

        /// <summary>Each page's words, each with the height of its baseline.</summary>
        public static List<List<(string Text, double X, double Y)>> Pages(Stream pdf)
        {
            using (var copy = new MemoryStream())
            {
                pdf.CopyTo(copy);
                return Pages(copy.ToArray());
            }
        }

        public static List<List<(string Text, double X, double Y)>> Pages(byte[] pdf)
        {
            using (var document = PdfDocument.Open(pdf))
            {
                // The word lists are built with ToList inside the using block, so they are
                // complete before the document is disposed. Y grows upward, so a higher word has a
                // larger Y.
                return document.GetPages()
                    .Select(p => p.GetWords().Select(w => (w.Text, w.BoundingBox.Left, w.BoundingBox.Bottom)).ToList())
                    .ToList();
            }
        }

        public static string Text(List<(string Text, double X, double Y)> page)
        {
            // The template-name checks rely on this join putting the page's first extracted word
            // first.
            return string.Join(" ", page.Select(w => w.Text));
        }
    }
}
