namespace LanviLor.Forms2023
{ 
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using FireFormData;
    using FireFormInterfaces;
    
    /// <summary>
    /// W-2C 2023 layout, filled from the embedded template named by RESOURCE_NAME.
    /// </summary>
    [FormTypeAttribute("W-2C")]
    [FormYearAttribute(2023)]
    [Print("5315_Copy1-2023-FrVwng.pdf")]
    public class Print_5315_Copy1_2023_FrVwng : IPrint
    {
        /// <summary>
        /// Must match the manifest name of the embedded PDF; GetManifestResourceStream returns null
        /// for an unknown name.
        /// </summary>
        public const string RESOURCE_NAME = "d7c3c898-fb5f-40fa-a81f-73b99afa8463";
        /// <summary>
        /// At 1 every recipient gets a page of its own in both modes, and every "#" field name ends
        /// in 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        public System.Collections.Generic.List<FireFormInterfaces.Forms2023.IW_2C> ExtractOperableItems(System.Collections.Generic.List<object> objects)
        {
            Type operableType = typeof(FireFormInterfaces.Forms2023.IW_2C);
            // Keeps input order; a null entry throws at GetType.
            List<FireFormInterfaces.Forms2023.IW_2C> items = objects.Where(q => operableType.IsAssignableFrom(q.GetType())).Select(q => (FireFormInterfaces.Forms2023.IW_2C)q).ToList();
            return items;
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var allWForms = this.ExtractOperableItems(forms);

            if (allWForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> allData = new List<List<FieldData>>();

            foreach (var iw_2C in allWForms)
            {
                // Items must be W_2C; any other IW_2C implementation leaves cform null and
                // ToFieldData throws.
                var cform = iw_2C as FireFormData.Forms2023.W_2C;
                List<FieldData> data = cform.ToFieldData();
                allData.Add(data);
            }

            // Each group returned becomes one page, applied in order below.
            var ndata = this.FillFormsData(allData, Print_5315_Copy1_2023_FrVwng.FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage, parameters.DefaultData);

            // Get the current assembly
            Assembly assembly = Assembly.GetExecutingAssembly();

            // Load the binary data from the embedded resource
            Stream fs = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // Create a generator engine
            Generate gen = new Generate(fs, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Scan);

            foreach (var singleData in ndata)
            {
                // Apply the data to the page
                gen.ApplyDataToPage(singleData);
            }

            // GetTempFileName creates an empty file for Save; its bytes are copied into memory so
            // the file can be deleted before returning.
            string tfile = Path.GetTempFileName();
            // Save to file
            gen.Save(tfile);
            MemoryStream retStream = new MemoryStream(File.ReadAllBytes(tfile));
            retStream.Position = 0;
            File.Delete(tfile);

            // Return to the caller
            return retStream;
        }

        /// <summary>
        /// Builds the same pages as PrintToPDF, but hands the saved files to Render for printing.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            var allWForms = this.ExtractOperableItems(forms);

            if (allWForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> allData = new List<List<FieldData>>();

            foreach (var iw_2C in allWForms)
            {
                var cform = iw_2C as FireFormData.Forms2023.W_2C;
                List<FieldData> data = cform.ToFieldData();
                allData.Add(data);
            }

            var ndata = this.FillFormsData(allData, Print_5315_Copy1_2023_FrVwng.FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage, parameters.DefaultData);

            // Get the current assembly
            Assembly assembly = Assembly.GetExecutingAssembly();

            // Load the binary data from the embedded resource
            Stream fs = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // Create a generator engine
            Generate gen = new Generate(fs, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Scan);

            foreach (var singleData in ndata)
            {
                // Apply the data to the page
                gen.ApplyDataToPage(singleData);
            }

            // Save to file
            var files = gen.SaveToFiles();

            // Create a render
            Render render = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Splits the recipients' field lists into pages; defaultData must not be null.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
        {
            List<List<FieldData>> nData = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                // We will take the recipients one by one, and repeat the whole information to the number
                // of forms per page

                foreach (List<FieldData> formData in data)
                {
                    var newData = new List<FieldData>();
                    for (int currentForm = 1; currentForm <= numberOfFormsPerPage; currentForm++)
                    {
                        // Add all the data
                        foreach (FieldData fd in formData)
                        {
                            var nfd = fd.Clone();

                            // Appends the slot number to names containing "#", e.g. "Box1#"
                            // becomes "Box1#2" in slot 2, so slots on one page do not share
                            // fields.
                            if (nfd.Name.Contains("#"))
                                nfd.Name = nfd.Name + currentForm;

                            newData.Add(nfd);
                        }

                        // Add the default data
                        if (defaultData.Count > 0)
                        {
                            // The whole default list is added once per slot, the same instances
                            // each time and not renamed.
                            newData.AddRange(defaultData);
                        }
                    }

                    // At this point we have a single group of forms, and must add this to the nData, to return to the caller
                    nData.Add(newData);
                }
            }
            else
            {
                // Otherwise we will take each recipient and go one by one filling
                int formNo = 1;
                var newData = new List<FieldData>();

                foreach (List<FieldData> formData in data)
                {
                    // Add all the data
                    foreach (FieldData fd in formData)
                    {
                        var nfd = fd.Clone();

                        if (nfd.Name.Contains("#"))
                            nfd.Name = nfd.Name + formNo;

                        newData.Add(nfd);
                    }

                    // Add the default data
                    if (defaultData.Count > 0)
                    {
                        // Only defaults whose name ends with the slot number join this slot; slot
                        // 1 also matches names ending in 11.
                        var dfltD = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        newData.AddRange(dfltD);
                    }

                    // Update to next form
                    if (formNo >= numberOfFormsPerPage)
                    {
                        // At this point we have a single group of forms, and must add this to the nData, to return to the caller
                        nData.Add(newData);
                        // Reset to 0 so the increment below starts the next page at slot 1; with 3
                        // per page, 7 recipients give pages of 3, 3 and 1.
                        formNo = 0;
                        newData = new List<FieldData>();
                    }

                    formNo++;
                }

                // Keeps a last, partly filled page.
                if (newData.Count > 0)
                {
                    nData.Add(newData);
                }
            }

            return nData;
        }

    }
}
