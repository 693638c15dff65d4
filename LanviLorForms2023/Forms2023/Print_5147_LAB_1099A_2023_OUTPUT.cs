/*
 * Produces filled 1099-A output, three forms to a page, as a PDF stream or a print job.
 * ExtractOperableItems selects the I_1099_A items, and each item's ToFieldData list is collected
 * in input order. FillFormsData lays those lists onto pages and renames '#' fields with their slot
 * number. Each resulting page list is applied to a Generate instance loaded from an embedded
 * resource. From there PrintToPDF copies a temp file into a MemoryStream, while Print hands the
 * saved file paths to Render.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FireFormData.Forms2023;
using FireFormInterfaces;
using FireFormInterfaces.Forms2023;

namespace LanviLor.Forms2023
{
    [FormType("1099-A")]
    [FormYear(2023)]
    [Print("5147_LAB-1099A-2023-OUTPUT.pdf")]
    public class Print_5147_LAB_1099A_2023_OUTPUT : IPrint
    {
        /// <summary>
        /// Embedded resource name passed to GetManifestResourceStream; a name that matches no
        /// resource yields null, which is then given to Generate.
        /// </summary>
        public const string RESOURCE_NAME = "649b20a8-c1be-403a-a74d-601eb48d1c78";
        /// <summary>
        /// Three slots per page: '#' fields are numbered 1 to 3, and packing mode starts a new page
        /// after every third record.
        /// </summary>
        public const int FORMS_PER_PAGE = 3;

        /// <summary>
        /// Order-preserving filter on the runtime type; entries not implementing I_1099_A are
        /// skipped without error.
        /// </summary>
        public List<I_1099_A> ExtractOperableItems(List<object> objects)
        {
            var interfaceType = typeof(I_1099_A);

            // Filtering and mapping the list of objects
            var extractedItems = objects
                .Where(q => interfaceType.IsAssignableFrom(q.GetType()))
                .Select(q => (I_1099_A)q)
                .ToList();

            return extractedItems;
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var operableList = ExtractOperableItems(forms);

            if (operableList.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            var listOfFieldData = new List<List<FieldData>>();

            foreach (var i1099A in operableList)
            {
                // Requires each item to be a _1099_A instance; otherwise the as cast gives null
                // and the ToFieldData call throws.
                var _1099A = i1099A as _1099_A;
                var fieldData = _1099A.ToFieldData();
                listOfFieldData.Add(fieldData);
            }

            // FormKind chooses between one record repeated over a page and consecutive records
            // sharing a page; DefaultData supplies extra fields in either case.
            var groupedForms = FillFormsData(listOfFieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SingleRecipientMultiplePages, parameters.DefaultData);

            var file = System.Reflection.Assembly.GetExecutingAssembly();
            Stream stream = file.GetManifestResourceStream(RESOURCE_NAME);

            var generator = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.FillOnly);

            foreach (var page in groupedForms)
            {
                generator.ApplyDataToPage(page);
            }

            // Save Generated Form To File
            var tempPath = Path.GetTempFileName();
            generator.Save(tempPath);

            // The whole file is read into memory so the temp file can be deleted before the stream
            // is returned.
            var finalStream = new MemoryStream(File.ReadAllBytes(tempPath));

            finalStream.Position = 0;

            File.Delete(tempPath);

            return finalStream;
        }

        /// <summary>
        /// Same filtering, grouping and page application as PrintToPDF; output goes to Render
        /// rather than back to the caller.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            var operableList = ExtractOperableItems(forms);

            if (operableList.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            var listOfFieldData = new List<List<FieldData>>();

            foreach (var i1099A in operableList)
            {
                var _1099A = i1099A as _1099_A;
                var fieldData = _1099A.ToFieldData();
                listOfFieldData.Add(fieldData);
            }

            var groupedForms = FillFormsData(listOfFieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SingleRecipientMultiplePages, parameters.DefaultData);

            var file = System.Reflection.Assembly.GetExecutingAssembly();
            Stream stream = file.GetManifestResourceStream(RESOURCE_NAME);

            var generator = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.FillOnly);

            foreach (var page in groupedForms)
            {
                generator.ApplyDataToPage(page);
            }


            // Save Generated Form To File
            var tempPaths = generator.SaveToFiles();

            // Print Generated Form
            Render render = new Render(tempPaths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            // Render is built from the paths returned by SaveToFiles and the two pre-printed
            // offsets in the parameters.
            render.PrintPdf();
        }

        /// <summary>
        /// Produces one FieldData list per page from per-record lists. Names containing '#' get the
        /// slot number appended to a clone; "Amt#" in slot 1 becomes "Amt#1".
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
        {
            var mapped = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var list in data)
                {
                    var tempList = new List<FieldData>();
                    // With three slots the same record appears three times on its page, as slots
                    // 1, 2 and 3, and each record gets its own page.
                    for (var formNo = 1; formNo <= numberOfFormsPerPage; formNo++)
                    {
                        foreach (var record in list)
                        {
                            var newRecord = record.Clone();

                            // If the field name contains #
                            if (newRecord.Name.Contains("#"))
                            {
                                // Appends the form number
                                newRecord.Name = newRecord.Name + formNo;
                            }

                            tempList.Add(newRecord);
                        }

                        if (defaultData.Count > 0)
                        {
                            // The full defaultData list is added after each slot copy, so a page
                            // holds it three times.
                            tempList.AddRange(defaultData);
                        }
                    }

                    mapped.Add(tempList);
                }
            }
            else
            {
                // formNo is the slot the next record will occupy; it starts at 1 and is carried
                // across records until a page closes.
                var formNo = 1;
                var tempList = new List<FieldData>();

                foreach (var list in data)
                {
                    foreach (var record in list)
                    {
                        var newRecord = record.Clone();

                        // If the field name contains #
                        if (newRecord.Name.Contains("#"))
                        {
                            // Appends the form number
                            newRecord.Name = newRecord.Name + formNo;
                        }

                        tempList.Add(newRecord);
                    }

                    if (defaultData.Count > 0)
                    {
                        // Only entries ending with the current slot number are taken; in slot 1
                        // this means names ending in "1".
                        var defaultDataList = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        tempList.AddRange(defaultDataList);
                    }

                    // On reaching slot 3 the page is stored and a new one begun. formNo goes to 0
                    // here and back to 1 at the increment, so four records give pages of 3 and 1.
                    if (formNo >= numberOfFormsPerPage)
                    {
                        mapped.Add(tempList);
                        formNo = 0;
                        tempList = new List<FieldData>();
                    }

                    formNo++;
                }
                // Keeps the last page when it has fewer than three records.
                if (tempList.Count > 0)
                {
                    mapped.Add(tempList);
                }
            }

            return mapped;
        }
    }
}
