/*
 * Fills an embedded 1099-PATR PDF template with form data, and either returns the result as an
 * in-memory stream or sends it to a printer. PrintToPDF and Print share one path:
 * ExtractOperableItems filters the input, each form's ToFieldData list is collected, FillFormsData
 * groups those lists into pages, and Generate applies each page in order. Because FORMS_PER_PAGE
 * is 0, an Original print yields one empty page list per form. Any other kind puts each form alone
 * on its own page, with "#" fields suffixed by 1.
 */
using FireFormData.Forms2023;
using FireFormInterfaces;
using FireFormInterfaces.Forms2023;
using LanviLor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LanviLor.Forms2023
{
    /// <summary>
    /// Class that handles printing of forms in the Federal PDF output documents.
    /// </summary>
    [FormType("1099-PATR")]
    [FormYear(2023)]
    [Print("5167_LPB-1099PATR-2023-Backer.pdf")]
    public class Print_5167_LPB_1099PATR_2023_Backer : IPrint
    {
        /// <summary>
        /// Resource name in the assembly for the used PDF output document.
        /// </summary>
        public const string RESOURCE_NAME = "adf88c9a-72d5-44a2-a38e-326df45a921b";

        /// <summary>
        /// Number of forms on a single page in the output PDF.
        /// </summary>
        public const int FORMS_PER_PAGE = 0; //1099-PATR

        /// <summary>
        /// Extracts a list of the printable forms.
        /// </summary>
        /// <param name="objects">List of forms to extract from.</param>
        public List<I_1099_PATR> ExtractOperableItems(List<object> objects)
        {
            Type baseFormType = typeof(I_1099_PATR);
            // Keeps only objects whose runtime type implements I_1099_PATR, in input order; a null
            // entry throws when GetType is called on it.
            var forms = objects.Where(q => baseFormType.IsAssignableFrom(q.GetType()))
            .Select(q => (I_1099_PATR)q).ToList();
            return forms;
        }


        /// <inheritdoc/>
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var items = ExtractOperableItems(forms);

            // Checked before the template is opened, so input without any 1099-PATR object fails
            // at once.
            if (items.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            /*** PREPARE FIELDS FROM ALL FORMS ***/
            var filledForms = new List<List<FieldData>>();

            foreach (var _form in items)
            {
                I_1099_PATR form = _form;
                // Only the concrete _1099_PATR class yields fields here; for any other
                // implementation of the interface, the as-cast gives null and ToFieldData throws.
                _1099_PATR f = form as FireFormData.Forms2023._1099_PATR;
                List<FieldData> fieldsData = f.ToFieldData();


                filledForms.Add(fieldsData);
            }

            // Original forms select the mode that repeats each form across a page; every other
            // kind groups consecutive forms.
            var joinFormsInPage = FillFormsData(filledForms, FORMS_PER_PAGE, (parameters.FormKind == PrintParameters.FormKindEnum.Original?  true : false), parameters.DefaultData);

            /*** GENERATE PDF ***/

            Assembly assembly = Assembly.GetExecutingAssembly();
            // GetManifestResourceStream returns null when no embedded resource has this name.
            var pdfStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            var pdf = new Generate(pdfStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Fill);
          
            foreach (var filledForm in joinFormsInPage)
            {
                pdf.ApplyDataToPage(filledForm);
            }
            

            // GetTempFileName creates an empty, uniquely named file for Save to write into. Its
            // bytes are copied into memory so the file can be deleted before the stream is
            // returned.
            string tempFile = Path.GetTempFileName();
            pdf.Save(tempFile);
            MemoryStream ms = new MemoryStream(File.ReadAllBytes(tempFile));
            // Rewound so the caller reads from the first byte.
            ms.Position = 0;
            File.Delete(tempFile);
            return ms;
           
        }

        /// <inheritdoc/>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            var items = ExtractOperableItems(forms);

            if (items.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            /*** PREPARE FIELDS FROM ALL FORMS ***/
            var filledForms = new List<List<FieldData>>();

            foreach (var _form in items)
            {
                I_1099_PATR form = _form;
                _1099_PATR f = form as FireFormData.Forms2023._1099_PATR;
                List<FieldData> fieldsData = f.ToFieldData();


                filledForms.Add(fieldsData);
            }

            var joinFormsInPage = FillFormsData(filledForms, FORMS_PER_PAGE, (parameters.FormKind == PrintParameters.FormKindEnum.Original ? true : false), parameters.DefaultData);

            /*** GENERATE PDF ***/

            Assembly assembly = Assembly.GetExecutingAssembly();
            var pdfStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            var pdf = new Generate(pdfStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Fill);
         
            foreach (var filledForm in joinFormsInPage)
            {
                pdf.ApplyDataToPage(filledForm);
            }

            /*** RENDER PDF ***/
            var files = pdf.SaveToFiles();

            // Printing works from the files saved above, not from a stream, and passes the
            // pre-printed offsets through unchanged.
            var render = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }


        /// <summary>
        /// Returns one field list per output page. Every field is cloned, so renaming never alters
        /// the caller's lists. Names containing "#" get a slot number appended, so one template
        /// field can be filled once per form position on the page.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
        {
            List<List<FieldData>> FormData = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var fields in data)
                {
                    List<FieldData> currentPage = new List<FieldData>();

                    // With numberOfFormsPerPage at 0, this loop never runs, so each form adds an
                    // empty page.
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in fields)
                        {
                            FieldData cloned = field.Clone();
                            if (cloned.Name.Contains("#"))
                                cloned.Name = cloned.Name + i;

                            currentPage.Add(cloned);
                        }

                        if (defaultData.Count > 0)
                        {
                            currentPage.AddRange(defaultData);

                        }

                    }

                    FormData.Add(currentPage);

                }

            }
            else
            {
                // The slot counter starts at 1. With a limit of 0, the first form already meets
                // formNo >= 0, so every form closes its own page and formNo goes 0 then back to 1.
                int formNo = 1;
                var currentPage = new List<FieldData>();

                foreach (var fields in data)
                {
                    foreach (var field in fields)
                    {
                        FieldData cloned = field.Clone();
                        if (cloned.Name.Contains("#"))
                            cloned.Name = cloned.Name + formNo;

                        currentPage.Add(cloned);

                    }

                    if (defaultData.Count > 0)
                    {
                        // Only defaults whose names end with the slot number's text are added. For
                        // slot 1, that matches a name ending in "1", which includes one ending in
                        // "11".
                        List<FieldData> formDefaultData = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        currentPage.AddRange(formDefaultData);

                    }

                    if (formNo >= numberOfFormsPerPage)
                    {
                        FormData.Add(currentPage);
                        formNo = 0;
                        currentPage = new List<FieldData>();
                    }

                    formNo++;
                }
                // Adds a final page left open by the loop; it stays empty when the last form
                // already closed its page.
                if (currentPage.Count > 0)
                {
                    FormData.Add(currentPage);
                }

            }

            return FormData;

        }


    }

}
