/*
 * Fills an embedded 1099-A template with one record per page and either returns the filled
 * document as an in-memory stream or sends it to Render for printing. Both public methods first
 * filter the input with ExtractOperableItems and turn each record into a FieldData list.
 * FillFormsData then builds the page lists, and a Generate created over the manifest resource
 * applies each page in order. PrintToPDF saves the result through a temp file into memory. Print
 * saves it to files and passes their names to Render with the pre-printed offsets.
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
    [Print("5147_LAB-1099A-2023-Backer.pdf")]
    public class Print_5147_LAB_1099A_2023_Backer : IPrint
    {
        /// <summary>
        /// Manifest resource name of the template stream used by Generate; it has to match a
        /// resource embedded in this assembly.
        /// </summary>
        public const string RESOURCE_NAME = "a52bdc2f-9729-4e3c-862e-9f34fa112317";
        /// <summary>
        /// One slot per page: each record gets its own page with slot suffix 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Filters by runtime type against I_1099_A and keeps the input order; other objects are
        /// left out without any error.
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
            // An empty input list, or one without a 1099-A item, throws here before any resource
            // is loaded.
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


            // With a single slot, both layouts give one page per record with the suffix 1. They
            // differ only in the defaults: SameRecipientPerPage adds the whole default list, while
            // the other kind adds only defaults whose names end in "1".
            var data = FillFormsData(fieldDatas, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage, parameters.DefaultData);


            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream stream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.HighDPI);
            foreach (var page in data)
            {
                generate.ApplyDataToPage(page);
            }

            // Save writes to a path, so the bytes are read back from a temp file that is deleted
            // once they are in memory.
            string tempFile = Path.GetTempFileName();
            generate.Save(tempFile);

            var memory = new MemoryStream(File.ReadAllBytes(tempFile));
            // Rewound so the caller reads from the start of the stream.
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
          
            // Saving to files instead of to one path gives Render the file names it prints, along
            // with the pre-printed position and size offsets.
            List<string> savedFileNames = generate.SaveToFiles();

            Render render = new Render(savedFileNames, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }
        /// <summary>
        /// Returns one FieldData list per page; field names containing "#" get the number of the
        /// slot they fill.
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
                            // The suffix is added to the clone, so a record written into several
                            // slots keeps its own names unchanged. With numberOfFormsPerPage of 1,
                            // "X#" becomes "X#1".
                            var newField = field.Clone();
                            if (newField.Name.Contains("#"))
                            {
                                newField.Name = newField.Name + i;
                            }
                            page.Add(newField);

                        }
                        if (defaultData.Count > 0)
                        {
                            // Defaults are added in full once per slot and are not suffixed.
                            page.AddRange(defaultData);
                        }
                    }
                    results.Add(page);
                }
            }
            else
            {
                // formNo tracks the 1-based slot of the current record on the page being built.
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
                        // Only defaults whose names end in the current slot number are kept; with
                        // one slot that means names ending in "1".
                        var endswithForm = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        page.AddRange(endswithForm);
                    }
                    // With one slot per page this is true after every record, so each record is
                    // emitted as its own page, and formNo goes to 0 and then back to 1.
                    if (formNo >= numberOfFormsPerPage)
                    {
                        results.Add(page);
                        formNo = 0;
                        page = [];
                    }
                    formNo++;

                }
                // With one slot the loop has already emitted every page, so page is empty at this
                // point. Empty input also gives an empty result.
                if (page.Count > 0)
                {
                    results.Add(page);
                }
            }

            return results;
        }

    }
}
