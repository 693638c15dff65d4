/*
 * Produces filled pages of an embedded PDF template from W-2G records, placing two records on each
 * page. A shared preparation runs in both public methods: ExtractOperableItems selects the W-2G
 * objects, each is converted to FieldData, and FillFormsData arranges the results into page lists
 * with slot numbers appended to '#' names. Those pages are applied in sequence to a Generate over
 * the template. PrintToPDF returns the document in memory, while Print saves it to files and sends
 * them to Render with the pre-printed offsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using FireFormInterfaces;

namespace LanviLor.Forms2023
{
    [FireFormInterfaces.FormType("W-2G"), FireFormInterfaces.FormYear(2023), FireFormInterfaces.Print("5233_LW2GD-W2G-2023-OUTPUT.pdf")]
    public class Print_5233_LW2GD_W2G_2023_OUTPUT : IPrint
    {
        /// <summary>
        /// Name of the embedded template resource; an exact match is needed, otherwise
        /// GetManifestResourceStream yields null.
        /// </summary>
        public const string RESOURCE_NAME = "83f151ba-7b7f-406e-88b6-51cae33c9d50";
        /// <summary>
        /// Two slots per page set both the page break in grouping mode and the repeat count in
        /// same-recipient mode.
        /// </summary>
        public const int FORMS_PER_PAGE = 2;

        /// <summary>
        /// Objects not implementing IW_2G at runtime are skipped; the kept ones stay in their
        /// original order.
        /// </summary>
        public List<FireFormInterfaces.Forms2023.IW_2G> ExtractOperableItems(List<object> objects)
        {
            var wantedType = typeof(FireFormInterfaces.Forms2023.IW_2G);
            var found = objects.Where(q => wantedType.IsAssignableFrom(q.GetType())).
                Select(q => (FireFormInterfaces.Forms2023.IW_2G)q).
                ToList();
            return found;
        }


        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<FireFormInterfaces.Forms2023.IW_2G> operableItems = ExtractOperableItems(forms);
            if (operableItems.Count == 0) { throw new Exception("No printable forms found"); }

            var data = new List<List<FieldData>>();
            foreach (var form in operableItems)
            {
                var internalForm = form as FireFormData.Forms2023.W_2G;
                var dataRow = internalForm.ToFieldData();
                data.Add(dataRow);
            }
            // A FormKind of SameRecipientPerPage duplicates each record across its page; any other
            // value packs records consecutively.
            var newData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage, parameters.DefaultData);

            //load the resource to a resource stream
            Assembly assembly = Assembly.GetExecutingAssembly();
            var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            // The draft flag and an interactive flag, true only for PrintTypeEnum.Interactive, are
            // passed alongside the template stream.
            var generator = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Interactive);

            //loop and distribute data for this form/page
            foreach (var page in newData)
            {
                generator.ApplyDataToPage(page);
            }

            //save out the files
            var fn = Path.GetTempFileName();
            // Going through a temp file lets the saved document be copied into a MemoryStream and
            // the file removed before returning.
            generator.Save(fn);
            var positionableStream = new MemoryStream(File.ReadAllBytes(fn));
            positionableStream.Position = 0;
            File.Delete(fn);

            return positionableStream;
        }

        /// <summary>
        /// Uses the same page preparation as PrintToPDF, but sends the files from SaveToFiles to
        /// Render for printing.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            List<FireFormInterfaces.Forms2023.IW_2G> operableItems = ExtractOperableItems(forms);
            if (operableItems.Count == 0) { throw new Exception("No printable forms found"); }

            var data = new List<List<FieldData>>();
            foreach (var form in operableItems)
            {
                var internalForm = form as FireFormData.Forms2023.W_2G;
                var dataRow = internalForm.ToFieldData();
                data.Add(dataRow);
            }
            var newData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage, parameters.DefaultData);

            //load the resource to a resource stream
            Assembly assembly = Assembly.GetExecutingAssembly();
            var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generator = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Interactive);

            //loop and distribute data for this form/page
            foreach (var page in newData)
            {
                generator.ApplyDataToPage(page);
            }

            //save out the files
            var fileNames = generator.SaveToFiles();

            //compensate for offset when printing
            var renderer = new Render(fileNames, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            renderer.PrintPdf();

        }

        /// <summary>
        /// Builds one field list per page from cloned fields, so the input is never modified. Only
        /// names containing '#' are suffixed with the slot number, and an empty input gives an
        /// empty result.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
        {
            var returnValue = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var datum in data)
                {
                    var pageData = new List<FieldData>();
                    // Two passes per record: the first appends 1 to '#' names and the second
                    // appends 2, so each record fills one whole page.
                    for (int i = 1; i <= FORMS_PER_PAGE; i++)
                    {
                        //throw on the data
                        foreach (var d in datum)
                        {
                            var npd = d.Clone();
                            if (npd.Name.Contains("#"))
                            {
                                npd.Name += i;
                            }
                            pageData.Add(npd);
                        }
                        if (defaultData.Count > 0)
                        {
                            // Every default field goes in unchanged on each pass, so each page
                            // carries the default list twice.
                            pageData.AddRange(defaultData);
                        }
                    }
                    returnValue.Add(pageData);
                }
            }
            else
            {
                int formNo = 1;
                List<FieldData> pageData = new List<FieldData>();

                //throw on the data
                foreach (var datum in data)
                {
                    foreach (var d in datum)
                    {
                        var npd = d.Clone();
                        if (npd.Name.Contains("#"))
                        {
                            npd.Name += formNo;
                        }
                        pageData.Add(npd);
                    }
                    //throw on any relevant static data
                    if (defaultData.Count > 0)
                    {
                        // Adds only the defaults ending in the slot number; for slot 2, 'C2' and
                        // 'C12' qualify but 'C1' does not.
                        List<FieldData> ddata = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        pageData.AddRange(ddata);
                    }

                    // Four records give two full pages: records 1 and 3 use slot 1, records 2 and
                    // 4 use slot 2, and formNo cycles 1, 2, 1, 2.
                    if (formNo >= numberOfFormsPerPage)
                    {
                        returnValue.Add(pageData);
                        formNo = 0;
                        pageData = new List<FieldData>();
                    }
                    formNo++;
                }
                // A page is still open only when the record count is odd; with four records
                // pageData is empty here, so nothing is added.
                if (pageData.Count > 0)
                {
                    returnValue.Add(pageData);
                }

            }

            return returnValue;
        }

    }
}
