/*
 * Fills an embedded 1099-A template with one or more records, three form slots per page, and
 * either returns the filled document as an in-memory stream or sends it to Render for printing.
 * Both public methods run the same steps in the same order. ExtractOperableItems filters the
 * input, and each record is converted to a FieldData list. FillFormsData then groups those lists
 * into pages, and a Generate built over the manifest resource applies the pages in order. The
 * methods differ only in how the output leaves Generate: one saved temp file read back into
 * memory, or a set of saved files passed to Render.
 */
using FireFormData.Forms2023;
using FireFormInterfaces;
using FireFormInterfaces.Forms2023;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LanviLor.Forms2023
{

    [FormType("1099-A")]
    [FormYear(2023)]
    [Print("5147_LAB-1099A-2022-OUTPUT.pdf")]
    public class Print_5147_LAB_1099A_2022_OUTPUT : IPrint
    {
        /// <summary>
        /// Manifest resource name of the template stream given to Generate; it has to match a
        /// resource embedded in this assembly.
        /// </summary>
        public const string RESOURCE_NAME = "308efdb3-e6ac-4caf-bb26-98e6ca242433";
        /// <summary>
        /// Slot count per page; FillFormsData appends a slot number from 1 to 3 to each field name
        /// containing "#".
        /// </summary>
        public const int FORMS_PER_PAGE = 3;

        /// <summary>
        /// Keeps only the objects whose runtime type implements I_1099_A, in their input order; any
        /// other object is dropped silently rather than rejected.
        /// </summary>
        public List<I_1099_A> ExtractOperableItems(List<object> objects)
        {
            var targetType = typeof(I_1099_A);
            var results = objects.Where(q => targetType.IsAssignableFrom(q.GetType())).Select(q => (I_1099_A)q).ToList();
            return results;
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var operableForms = ExtractOperableItems(forms);
            // An empty input list, or one holding no 1099-A items, stops here before the template
            // is opened.
            if (operableForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            List<List<FieldData>> fieldDatas = [];
            foreach (var form in operableForms)
            {
                var convertedForm = (form as _1099_A);
                var formData = convertedForm.ToFieldData();
                fieldDatas.Add(formData);
            }


            // SameRecipientPerPage repeats each record in every slot of its own page; any other
            // kind packs consecutive records into the slots.
            var data = FillFormsData(fieldDatas, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage, parameters.DefaultData);


            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream stream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.HighDPI);
            foreach (var page in data)
            {
                generate.ApplyDataToPage(page);
            }

            // Generate saves to a path, so the output goes through a temp file that is read back
            // whole and then deleted, leaving only the in-memory copy.
            string tempFile = Path.GetTempFileName();
            generate.Save(tempFile);

            var memory = new MemoryStream(File.ReadAllBytes(tempFile));
            // Rewound so the caller reads the document from its first byte.
            memory.Position = 0;
            File.Delete(tempFile);

            return memory;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            var operableForms = ExtractOperableItems(forms);
            if (operableForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            List<List<FieldData>> fieldDatas = [];
            foreach (var form in operableForms)
            {
                var convertedForm = (form as _1099_A);
                var formData = convertedForm.ToFieldData();
                fieldDatas.Add(formData);
            }
            var data = FillFormsData(fieldDatas, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage, parameters.DefaultData);


            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream stream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.HighDPI);
            foreach (var page in data)
            {
                generate.ApplyDataToPage(page);
            }
        
            // Here the filled output is saved as files, and their names go to Render together with
            // the pre-printed position and size offsets.
            List<string> savedFileNames = generate.SaveToFiles();

            Render render = new Render(savedFileNames, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }
        /// <summary>
        /// Returns one FieldData list per page, in which each field's name carries the number of
        /// the slot it fills.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
        {
            var results = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var record in data)
                {
                    var page = new List<FieldData>();
                    for (var i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in record)
                        {
                            // The rename is done on the clone, so the same record can be written
                            // again with another suffix for the next slot. For example, with three
                            // slots "X#" becomes "X#1", "X#2" and "X#3" on one page.
                            var newField = field.Clone();
                            if (newField.Name.Contains("#"))
                            {
                                newField.Name = newField.Name + i;
                            }
                            page.Add(newField);

                        }
                        if (defaultData.Count > 0)
                        {
                            // The whole default list is added once per slot, so three times per
                            // page here, and none of it is suffixed.
                            page.AddRange(defaultData);
                        }
                    }
                    results.Add(page);
                }
            }
            else
            {
                // formNo is the 1-based slot that the current record takes on the page being
                // built.
                int formNo = 1;
                var page = new List<FieldData>();
                foreach (var record in data)
                {
                    foreach (var field in record)
                    {
                        var newField = field.Clone();
                        if (newField.Name.Contains("#"))
                        {
                            newField.Name = newField.Name + formNo;
                        }
                        page.Add(newField);

                    }
                    if (defaultData.Count > 0)
                    {
                        // Only defaults whose names end with the current slot number are added, so
                        // slot 2 picks up the defaults whose names end in "2".
                        var endswithForm = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        page.AddRange(endswithForm);
                    }
                    // A full page is emitted, and formNo is set to 0 so that the increment below
                    // restarts it at 1. For example, 7 records give pages of 3, 3 and 1 records,
                    // and the seventh record takes slot 1.
                    if (formNo >= numberOfFormsPerPage)
                    {
                        results.Add(page);
                        formNo = 0;
                        page = [];
                    }
                    formNo++;

                }
                // Adds a partly filled last page. With no records at all nothing is added, and the
                // result is an empty list.
                if (page.Count > 0)
                {
                    results.Add(page);
                }
            }

            return results;
        }

    }
}
