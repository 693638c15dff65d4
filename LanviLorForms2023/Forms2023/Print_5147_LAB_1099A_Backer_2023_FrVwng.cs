/*
 * Loads the 2023 1099-A template stored in the assembly under RESOURCE_NAME, fills it with form
 * data, and returns it as a stream (PrintToPDF) or passes saved files to Render (Print). Both
 * methods share one path. ExtractOperableItems picks out I_1099_A items, each becomes a field
 * list, FillFormsData arranges those lists into pages, and Generate applies one page at a time.
 * The two methods part ways only when the output is saved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using FireFormInterfaces;
using FireFormInterfaces.Forms2023;

namespace LanviLor.Forms2023
{
    /// <summary>
    /// The attributes mark the class as form type 1099-A for 2023 with a PDF name; the template is
    /// actually loaded through RESOURCE_NAME.
    /// </summary>
    [FormType("1099-A")]
    [FormYear(2023)]
    [Print("5147_LAB-1099A-Backer-2023-FrVwng.pdf")]
    public class Print_5147_LAB_1099A_Backer_2023_FrVwng : IPrint
    {
        /// <summary>
        /// Name of the embedded resource read by GetManifestResourceStream in both PrintToPDF and
        /// Print.
        /// </summary>
        public const string RESOURCE_NAME = "8c2a274f-b74a-4325-8f4b-8ba47d2282b8";
        /// <summary>
        /// Given to FillFormsData as numberOfFormsPerPage; at 1 every form fills one page and "#"
        /// fields end in 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Returns the items assignable to I_1099_A, in their input order; a null element would
        /// reach GetType, so the list must hold none.
        /// </summary>
        public List<I_1099_A> ExtractOperableItems(List<object> objects)
        {
            var t = typeof(I_1099_A);
            return objects.Where(q => t.IsAssignableFrom(q.GetType())).Select(q => (I_1099_A)q).ToList();
        }

        public System.IO.Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var f = ExtractOperableItems(forms);

            // With nothing printable the method throws before touching the template.
            if (f.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> map = new List<List<FieldData>>();
            foreach (var form in f)
            {
                // Each form's fields come from the concrete FireFormData.Forms2023._1099_A type's
                // ToFieldData, in input order.
                var internalForm = form as FireFormData.Forms2023._1099_A;
                var fd = internalForm.ToFieldData();
                map.Add(fd);
            }

            // FederalReturn turns on sameRecipientPerPage, which adds the whole default list per
            // form; other kinds filter defaults by slot number.
            var filledMap = FillFormsData(map, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.FederalReturn, parameters.DefaultData);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            // Only the Normal print type sets isMemoryOnly; IsDraft goes through as given.
            var generator = new Generate(stream, isDraft: parameters.IsDraft, isMemoryOnly: parameters.PrintType == PrintParameters.PrintTypeEnum.Normal);

            foreach (var fields in filledMap)
            {
                generator.ApplyDataToPage(fields);
            }
            
            // Save needs a file path, so output is written to a temp file, read fully into a
            // MemoryStream and the file deleted; the caller gets the in-memory copy.
            var p = System.IO.Path.GetTempFileName() ;
            generator.Save( p);
            MemoryStream mem = new MemoryStream(System.IO.File.ReadAllBytes(p));
            mem.Position = 0;
            File.Delete(p);
            
            return mem;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            var f = ExtractOperableItems(forms);

            if (f.Count == 0)
                throw new Exception("No printable forms found");


            List<List<FieldData>> map = new List<List<FieldData>>();
            foreach (var form in f)
            {
                var internalForm = form as FireFormData.Forms2023._1099_A;
                var fd = internalForm.ToFieldData();
                map.Add(fd);
            }

            var filledMap = FillFormsData(map, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.FederalReturn, parameters.DefaultData);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generator = new Generate(stream, isDraft: parameters.IsDraft, isMemoryOnly: parameters.PrintType == PrintParameters.PrintTypeEnum.Normal);

            foreach (var fields in filledMap)
            {
                generator.ApplyDataToPage(fields);
            }

            var files = generator.SaveToFiles();
            // Here the pages are written with SaveToFiles and printed by Render using the
            // pre-printed offsets, instead of being returned.
            var render = new Render(files, PrePrintedOffset: parameters.PrePrintedOffset, PrePrintedSizeOffset: parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Produces one field list per page from one list per form, either by repeating a form
        /// across every slot of its own page or by packing successive forms onto pages.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
        {
            List<List<FieldData>> output = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var item in data)
                {
                    List<FieldData> temp = new List<FieldData>();

                    // Runs once with FORMS_PER_PAGE 1, so "A#" becomes "A#1" and all default
                    // fields are appended once per page.
                    for (int formNo = 1; formNo <= numberOfFormsPerPage; formNo++)
                    {
                        foreach (var field in item)
                        {
                            // The name change is made on what Clone returns, not on the entry held
                            // in data.
                            FieldData newField = field.Clone();

                            if (newField.Name.Contains("#"))
                            {
                                //Multiple forms per page will have the index appended to the field name
                                newField.Name = newField.Name + formNo;
                            }

                            //Append the cloned field for the current form on the page
                            temp.Add(newField);
                        }

                        if (defaultData.Count > 0)
                        {
                            //Add all default values for each form placed on the page
                            temp.AddRange(defaultData);
                        }
                    }

                    output.Add(temp);
                }

                //Have to add the default data in the FOR EACH LOOP ABOVE ^ since there could possibly 
                //be more than 1 form on the page. If we only added it after, it would add it to the last
                //page and not give it to the other forms that are printed above the default data
            }
            else
            {
                int formNo = 1;
                List<FieldData> temp = new List<FieldData>();

                foreach (var form in data)
                {
                    foreach (var field in form)
                    {
                        FieldData newField = field.Clone();

                        if (newField.Name.Contains("#"))
                        {
                            //Multiple forms per page will have the index appended to the field name
                            newField.Name = newField.Name + formNo;
                        }

                        temp.Add(newField);
                    }

                    if (defaultData.Count > 0)
                    {
                        //Filter default data based on the current index.. font size is 4_0, formNo is 1. Filtering will match where it
                        //ends in 1
                        var customDefaultData = defaultData.Where(q => q.Name.EndsWith(formNo + ""));

                        // Only default fields ending with the slot number are kept; for slot 1,
                        // "Size1" passes and "Size2" does not.
                        temp.AddRange(customDefaultData);
                    }

                    // With one form per page, formNo is 1 after every form, so each page is
                    // emitted at once and formNo goes 0 then back to 1.
                    if (formNo >= numberOfFormsPerPage)
                    {
                        output.Add(temp);
                        formNo = 0;
                        temp = new List<FieldData>();
                    }

                    formNo++;
                }

                // Catches a partly filled last page; with one form per page temp is always empty
                // by now.
                if (temp.Count > 0)
                {
                    output.Add(temp);
                }
            }

            return output;
        }
    }
}
