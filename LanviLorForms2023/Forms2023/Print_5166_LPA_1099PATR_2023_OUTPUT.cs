/*
 * Turns 1099-PATR form objects into filled PDF pages, which are either returned as an in-memory
 * stream or sent to a printer. PrintToPDF and Print run the same steps. Each keeps only
 * I_1099_PATR items and converts each one to a field list. FillFormsData then groups those lists
 * into pages of three slots, appending the slot number to every field name that contains "#". Each
 * page is applied to a template loaded from an embedded resource. In copy mode one form fills
 * every slot of its own page; otherwise consecutive forms are tiled across pages.
 */
using System;
using FireFormInterfaces;
using FireFormInterfaces.Forms2023;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FireFormData.Forms2023;

namespace LanviLor.Forms2023
{
    [FormYear(2023), FormType("1099-PATR"), Print("5166_LPA-1099PATR-2023-OUTPUT.pdf")]
    public class Print_5166_LPA_1099PATR_2023_OUTPUT : IPrint
    {
        /// <summary>
        /// Name of the embedded PDF template in this assembly's manifest; GetManifestResourceStream
        /// returns null when no resource has this name.
        /// </summary>
        public const string RESOURCE_NAME = "8186bd03-d1c1-4811-9da0-dbbdb8492da6";

        /// <summary>
        /// Serves FillFormsData as both the highest slot suffix and the page-break point.
        /// </summary>
        public const int FORMS_PER_PAGE = 3;

        public List<I_1099_PATR> ExtractOperableItems(List<object> objects)
        {
            Type type = typeof(I_1099_PATR);
            // Objects whose runtime type does not implement I_1099_PATR are dropped without error,
            // and input order is kept.
            List<I_1099_PATR> items = (from q in objects where type.IsAssignableFrom(q.GetType()) select (I_1099_PATR)q).ToList();
            return items;
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_PATR> items = ExtractOperableItems(forms);
            if (items.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            List<List<FieldData>> data = new List<List<FieldData>>();
            foreach (I_1099_PATR form in items)
            {
                // Field data comes from the concrete _1099_PATR type, so an interface implementer
                // of another type gives null here.
                _1099_PATR formData = form as _1099_PATR;
                List<FieldData> fd = formData.ToFieldData();
                data.Add(fd);
            }
            // A Copy form kind selects the repeat-per-page layout; any other kind tiles forms.
            List<List<FieldData>> dataToPrint = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Copy, parameters.DefaultData);
            var thisAssembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = thisAssembly.GetManifestResourceStream(RESOURCE_NAME);
            var generator = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Browser);
            foreach (List<FieldData> dataItem in dataToPrint)
            {
                generator.ApplyDataToPage(dataItem);
            }
            // The generator saves to a file path, so the PDF is read back into memory and the temp
            // file deleted, leaving the caller a stream at position 0 that depends on no file.
            var tempFile = Path.GetTempFileName();
            generator.Save(tempFile);
            var outStream = new MemoryStream(File.ReadAllBytes(tempFile));
            outStream.Position = 0;
            File.Delete(tempFile);
            return outStream;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_PATR> items = ExtractOperableItems(forms);
            if (items.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            List<List<FieldData>> data = new List<List<FieldData>>();
            foreach (I_1099_PATR form in items)
            {
                _1099_PATR formData = form as _1099_PATR;
                List<FieldData> fd = formData.ToFieldData();
                data.Add(fd);
            }
            List<List<FieldData>> dataToPrint = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Copy, parameters.DefaultData);
            var thisAssembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = thisAssembly.GetManifestResourceStream(RESOURCE_NAME);
            var generator = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Browser);
            foreach (List<FieldData> dataItem in dataToPrint)
            {
                generator.ApplyDataToPage(dataItem);
            }
            var filePaths = generator.SaveToFiles();
            // Unlike PrintToPDF, the pages are saved as files and rendered with the pre-printed
            // position and size offsets.
            var renderer = new Render(filePaths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            renderer.PrintPdf();

        }

        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
        {
            List<List<FieldData>> dataToPrint = new List<List<FieldData>>();
            if (sameRecipientPerPage)
            {
                //Set same data once per form slot on the page
                foreach (var form in data)
                {
                    List<FieldData> filledData = new List<FieldData>();
                    // Each form is cloned once per slot. For example, "Payer#" becomes "Payer#1",
                    // "Payer#2" and "Payer#3", while names without "#" are added unchanged in
                    // every slot.
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (FieldData d in form)
                        {
                            FieldData clone = d.Clone();
                            if (clone.Name.Contains("#"))
                            {
                                clone.Name = clone.Name + i;
                            }
                            filledData.Add(clone);
                        }
                        if (defaultData.Count > 0)
                        {
                            // All default fields are added once per slot, so with three slots each
                            // one appears three times on the page.
                            filledData.AddRange(defaultData);
                        }
                    }
                    dataToPrint.Add(filledData);
                }
            }
            else
            {
                //Different forms are tiled onto each page
                List<FieldData> filledData = new List<FieldData>();
                // Slot numbers run from 1 to numberOfFormsPerPage.
                int formNo = 1;
                foreach (var form in data)
                {
                    foreach (FieldData d in form)
                    {
                        FieldData clone = d.Clone();
                        if (clone.Name.Contains("#"))
                        {
                            clone.Name = clone.Name + formNo;
                        }
                        filledData.Add(clone);
                    }
                    if (defaultData.Count > 0)
                    {
                        // Only default fields whose name ends with the slot's digits are added.
                        // For slot 2 that matches "Box#2", but also "Box12".
                        List<FieldData> customData = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        filledData.AddRange(customData);
                    }
                    // With four forms, the first three fill page 1, which is added here at formNo
                    // 3. The reset to 0 plus the increment below puts form four in slot 1 of page
                    // 2.
                    if (formNo >= numberOfFormsPerPage) //form page is full, start new one
                    {
                        dataToPrint.Add(filledData);
                        formNo = 0;
                        filledData = new List<FieldData>();
                    }
                    formNo++;
                }
                // A partly filled last page is added. When the form count is a multiple of the
                // slot count, the list is empty and nothing is added.
                if (filledData.Count > 0)
                {
                    dataToPrint.Add(filledData);
                }
            }
            return dataToPrint;
        }
    }
}
