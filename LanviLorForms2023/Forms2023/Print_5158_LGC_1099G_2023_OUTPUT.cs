/*
 * Builds 1099-G output pages that carry up to three forms each from a list of mixed objects. The
 * result is returned as a PDF stream or passed to a renderer for printing. ExtractOperableItems
 * filters the input to I_1099_G objects, and each one is converted to field data. FillFormsData
 * then assigns slot numbers and splits the fields into pages. Generate, opened on the embedded
 * template, applies each page in sequence. Both public methods repeat these steps in the same
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using System.Reflection;

using FireFormInterfaces;
using FireFormInterfaces.Forms2023;
using FireFormData.Forms2023;

namespace LanviLor.Forms2023
{
    /// <summary>
    /// These attributes tag the class with form type 1099-G, year 2023 and a PDF file name.
    /// </summary>
    [FormType("1099-G")]
    [FormYear(2023)]
    [Print("5158_LGC-1099G-2023-OUTPUT.pdf")]
    public class Print_5158_LGC_1099G_2023_OUTPUT : IPrint
    {
        /// <summary>
        /// This is the manifest resource name of the template inside this assembly.
        /// GetManifestResourceStream returns null if no resource has this name.
        /// </summary>
        public const string RESOURCE_NAME = "1e2bfa47-f757-4574-93f8-0a8299fec498";
        /// <summary>
        /// Three slots per page, so "#" field names end in 1, 2 or 3.
        /// </summary>
        public const int FORMS_PER_PAGE = 3;

        public List<I_1099_G> ExtractOperableItems(List<object> objects)
        {
            Type TargetForm = typeof(I_1099_G);

            // Keeps, in input order, every object whose runtime type implements I_1099_G. A null
            // element would throw on GetType.
            List<I_1099_G> OperableItems = objects
                .Where(q => TargetForm.IsAssignableFrom(q.GetType()))
                .Select(q => (I_1099_G)q)
                .ToList();

            return OperableItems;
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_G> OperableForms = ExtractOperableItems(forms);
            // An empty match, including an empty input list, throws before any template work
            // starts.
            if (OperableForms.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> formsFieldData = new List<List<FieldData>>();

            foreach (I_1099_G FormInfo in OperableForms)
            {
                _1099_G operable = FormInfo as _1099_G;
                List<FieldData> operableFieldData = operable.ToFieldData();
                formsFieldData.Add(operableFieldData);
            }

            // The layout mode comes from parameters.FormKind. DefaultData must not be null,
            // because FillFormsData reads its Count.
            var pagesFieldData = FillFormsData(formsFieldData, FORMS_PER_PAGE, parameters.FormKind==PrintParameters.FormKindEnum.SameRecipientPerPage, parameters.DefaultData);

            var thisAssembly = Assembly.GetExecutingAssembly();
            var FormStream = thisAssembly.GetManifestResourceStream(RESOURCE_NAME);

            // The third argument is true only for the DrawText print type. IsDraft is passed
            // through unchanged.
            Generate GenerateFile = new Generate(FormStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.DrawText);

            foreach (List<FieldData> pageInfo in pagesFieldData)
            {
                GenerateFile.ApplyDataToPage(pageInfo);
            }


            // GetTempFileName creates an empty, uniquely named file for Save. Its bytes are read
            // into memory so the file can be deleted before the stream is returned.
            string tmpFile = Path.GetTempFileName();
            GenerateFile.Save(tmpFile);

            MemoryStream ret = new MemoryStream(File.ReadAllBytes(tmpFile));
            ret.Position = 0;
            File.Delete(tmpFile);

            return ret;
        }


        public void Print(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_G> OperableForms = ExtractOperableItems(forms);
            if (OperableForms.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> formsFieldData = new List<List<FieldData>>();

            foreach (I_1099_G FormInfo in OperableForms)
            {
                _1099_G operable = FormInfo as _1099_G;
                List<FieldData> operableFieldData = operable.ToFieldData();
                formsFieldData.Add(operableFieldData);
            }

            var pagesFieldData = FillFormsData(formsFieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage, parameters.DefaultData);

            var thisAssembly = Assembly.GetExecutingAssembly();
            var FormStream = thisAssembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate GenerateFile = new Generate(FormStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.DrawText);

            foreach (List<FieldData> pageInfo in pagesFieldData)
            {
                GenerateFile.ApplyDataToPage(pageInfo);
            }

            // Here the output from SaveToFiles goes to Render with the pre-printed offsets rather
            // than back to the caller.
            var files = GenerateFile.SaveToFiles();

            var render = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);

            render.PrintPdf();
        }

        /// <summary>
        /// Returns one field list per page. In sequential mode, consecutive forms fill slots 1 to
        /// 3, and each picks up only the defaults ending in its slot number. In same-recipient
        /// mode, each form is repeated in all three slots of its own page, with the full
        /// defaultData list after each copy.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
        {
            List<List<FieldData>> ret = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var form in data)
                {
                    List<FieldData> formPage = new List<FieldData>();
                    // The copies of one form are numbered 1, 2 and 3 in turn.
                    for (int formNo = 1; formNo <= numberOfFormsPerPage; formNo++)
                    {
                        foreach (var item in form)
                        {
                            // The rename acts on the object returned by Clone, not on the item in
                            // the form's list.
                            var fd = item.Clone();
                            if (fd.Name.Contains("#"))
                            {
                                fd.Name = fd.Name + formNo;
                            }
                            formPage.Add(fd);
                        }

                        if (defaultData.Count > 0)
                            formPage.AddRange(defaultData);
                    }
                    ret.Add(formPage);
                }
            } else
            {
                // formNo is the 1-based slot of the current form on the page being built.
                int formNo = 1;
                List<FieldData> pageData = new List<FieldData>();
                foreach (var form in data)
                {
                    foreach (var item in form)
                    {
                        var fd = item.Clone();
                        if (fd.Name.Contains("#"))
                        {
                            fd.Name = fd.Name + formNo;
                        }
                        pageData.Add(fd);

                        
                    }

                    if (defaultData.Count > 0)
                    {
                        // This keeps only this slot's defaults. The test is a text suffix, so for
                        // slot 1 any name ending in 1 matches.
                        List<FieldData> formDefaultData = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        pageData.AddRange(formDefaultData);
                    }

                    // Trace with 4 forms: forms 1 to 3 take slots 1 to 3, and at 3 >= 3 the page
                    // closes. formNo is reset to 0 and then incremented to 1, so form 4 starts a
                    // new page in slot 1.
                    if (formNo >= numberOfFormsPerPage)
                    {
                        ret.Add(pageData);
                        formNo = 0;
                        pageData = new List<FieldData>();
                    }

                    formNo++;
                }

                // This flushes the trailing partial page, such as the one-form page in the 4-form
                // case. Nothing is added when the count is a multiple of three.
                if (pageData.Count > 0){
                    
                    ret.Add(pageData);
                }
                    
            }

            return ret;
        }
    }
}
