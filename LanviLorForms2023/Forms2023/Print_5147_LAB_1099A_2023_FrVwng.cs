/*
 * Fills a 2023 1099-A PDF template, embedded in the assembly under RESOURCE_NAME, with form data
 * and either returns the result as a stream (PrintToPDF) or hands saved files to Render (Print).
 * Both entry points run the same chain. ExtractOperableItems filters the input, each form becomes
 * a field list, FillFormsData groups those lists into pages, and Generate applies each page to the
 * template. Only the final save step differs between them.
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
    /// The attributes tag the class with form type 1099-A, year 2023 and a PDF name; the code
    /// itself loads the template by RESOURCE_NAME, not by that name.
    /// </summary>
    [FormType("1099-A")]
    [FormYear(2023)]
    [Print("5147_LAB-1099A-2023-FrVwng.pdf")]
    public class Print_5147_LAB_1099A_2023_FrVwng : IPrint
    {
        /// <summary>
        /// Manifest resource name of the template loaded from the executing assembly by both
        /// PrintToPDF and Print.
        /// </summary>
        public const string RESOURCE_NAME = "2e1e2523-8097-424a-935a-313546ee2538";
        /// <summary>
        /// Passed to FillFormsData as numberOfFormsPerPage; with 1, each form gets its own page and
        /// every "#" field gets the suffix 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Keeps, in input order, the items whose runtime type is assignable to I_1099_A and drops
        /// the rest; elements must be non-null since GetType is called on each.
        /// </summary>
        public List<I_1099_A> ExtractOperableItems(List<object> objects)
        {
            var t = typeof(I_1099_A);
            return objects.Where(q => t.IsAssignableFrom(q.GetType())).Select(q => (I_1099_A)q).ToList();
        }

        public System.IO.Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var f = ExtractOperableItems(forms);

            // Input with no I_1099_A items stops here, before the template is loaded.
            if (f.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> map = new List<List<FieldData>>();
            foreach (var form in f)
            {
                // Field data comes from the concrete FireFormData.Forms2023._1099_A type, one list
                // per form, in input order.
                var internalForm = form as FireFormData.Forms2023._1099_A;
                var fd = internalForm.ToFieldData();
                map.Add(fd);
            }

            // A FederalReturn kind selects FillFormsData's per-form branch, where all default data
            // is added unfiltered; any other kind uses the paging branch.
            var filledMap = FillFormsData(map, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.FederalReturn, parameters.DefaultData);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            // isMemoryOnly is true only for the Normal print type; IsDraft is passed through
            // unchanged.
            var generator = new Generate(stream, isDraft: parameters.IsDraft, isMemoryOnly: parameters.PrintType == PrintParameters.PrintTypeEnum.Normal);

            foreach (var fields in filledMap)
            {
                generator.ApplyDataToPage(fields);
            }
            
            // Save writes to a path, so the output goes through a temp file whose bytes are copied
            // into memory; the file is deleted afterwards and the returned stream does not depend
            // on it.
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
            // Unlike PrintToPDF, the pages are saved as files and passed with the pre-printed
            // offsets to Render.
            var render = new Render(files, PrePrintedOffset: parameters.PrePrintedOffset, PrePrintedSizeOffset: parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Turns one field list per form into one field list per page; sameRecipientPerPage chooses
        /// between repeating each form across every slot of its own page and packing consecutive
        /// forms onto shared pages.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
        {
            List<List<FieldData>> output = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var item in data)
                {
                    List<FieldData> temp = new List<FieldData>();

                    // With FORMS_PER_PAGE of 1 this runs once, so a field named "A#" becomes "A#1"
                    // and the whole default list is appended once per page.
                    for (int formNo = 1; formNo <= numberOfFormsPerPage; formNo++)
                    {
                        foreach (var field in item)
                        {
                            // Renaming is applied to the value returned by Clone rather than to
                            // the entry in data.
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

                        // Only default fields whose names end with the slot number are added; with
                        // slot 1, "Size1" is kept and "Size2" is dropped.
                        temp.AddRange(customDefaultData);
                    }

                    // Trace with one form per page: after each form formNo is 1, so the page is
                    // emitted, formNo resets to 0 and the increment below makes it 1 again.
                    if (formNo >= numberOfFormsPerPage)
                    {
                        output.Add(temp);
                        formNo = 0;
                        temp = new List<FieldData>();
                    }

                    formNo++;
                }

                // Emits a last, partly filled page; with one form per page temp is always empty
                // here, so nothing is added.
                if (temp.Count > 0)
                {
                    output.Add(temp);
                }
            }

            return output;
        }
    }
}
