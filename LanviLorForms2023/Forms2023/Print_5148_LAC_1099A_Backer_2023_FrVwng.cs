/*
 * Fills the 2023 1099-A backer template embedded under RESOURCE_NAME with form data, returning the
 * PDF as a stream (PrintToPDF) or printing saved files through Render (Print). The two methods
 * share a pipeline. ExtractOperableItems keeps I_1099_A items, each item yields a field list,
 * FillFormsData arranges the lists into pages, and Generate writes each page onto the template.
 * The methods differ only in how output leaves Generate.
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
    /// The attributes give form type 1099-A, year 2023 and a PDF name; the template stream itself
    /// is found through RESOURCE_NAME.
    /// </summary>
    [FormType("1099-A")]
    [FormYear(2023)]
    [Print("5148_LAC-1099A-Backer-2023-FrVwng.pdf")]
    public class Print_5148_LAC_1099A_Backer_2023_FrVwng : IPrint
    {
        /// <summary>
        /// Resource name passed to GetManifestResourceStream by PrintToPDF and Print.
        /// </summary>
        public const string RESOURCE_NAME = "43d5f061-54e1-4ed8-bdad-38e7fe541a85";
        /// <summary>
        /// The per-page slot count for FillFormsData; with 1, forms never share a page and "#"
        /// fields end in 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Returns, in input order, the items assignable to I_1099_A; the input may not hold null,
        /// as GetType runs on each element.
        /// </summary>
        public List<I_1099_A> ExtractOperableItems(List<object> objects)
        {
            var t = typeof(I_1099_A);
            return objects.Where(q => t.IsAssignableFrom(q.GetType())).Select(q => (I_1099_A)q).ToList();
        }

        public System.IO.Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var f = ExtractOperableItems(forms);

            // No I_1099_A items means this throws before any template work.
            if (f.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> map = new List<List<FieldData>>();
            foreach (var form in f)
            {
                // The concrete FireFormData.Forms2023._1099_A type supplies each form's field
                // list, in input order.
                var internalForm = form as FireFormData.Forms2023._1099_A;
                var fd = internalForm.ToFieldData();
                map.Add(fd);
            }

            // With FederalReturn, each page gets all default fields; otherwise defaults are
            // matched to the slot number.
            var filledMap = FillFormsData(map, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.FederalReturn, parameters.DefaultData);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            // isMemoryOnly is set only for the Normal print type; IsDraft is forwarded.
            var generator = new Generate(stream, isDraft: parameters.IsDraft, isMemoryOnly: parameters.PrintType == PrintParameters.PrintTypeEnum.Normal);

            foreach (var fields in filledMap)
            {
                generator.ApplyDataToPage(fields);
            }
            
            // Output passes through a temp file because Save takes a path; its bytes become the
            // returned MemoryStream and the file is deleted.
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
            // Rather than returning a stream, Print saves page files and lets Render print them
            // with the pre-printed offsets.
            var render = new Render(files, PrePrintedOffset: parameters.PrePrintedOffset, PrePrintedSizeOffset: parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Groups per-form field lists into per-page lists, either one form repeated across its
        /// page's slots or successive forms packed together.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
        {
            List<List<FieldData>> output = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var item in data)
                {
                    List<FieldData> temp = new List<FieldData>();

                    // With FORMS_PER_PAGE 1 there is one pass, renaming "A#" to "A#1" and adding
                    // every default field once.
                    for (int formNo = 1; formNo <= numberOfFormsPerPage; formNo++)
                    {
                        foreach (var field in item)
                        {
                            // Renaming is done on the Clone result instead of the field kept in
                            // data.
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

                        // Only defaults ending with the slot number are added; in slot 1, "Size1"
                        // qualifies while "Size2" does not.
                        temp.AddRange(customDefaultData);
                    }

                    // At one form per page this is true after every form, so each page closes
                    // immediately and formNo cycles 1, 0, 1.
                    if (formNo >= numberOfFormsPerPage)
                    {
                        output.Add(temp);
                        formNo = 0;
                        temp = new List<FieldData>();
                    }

                    formNo++;
                }

                // Handles a partial last page; at one form per page temp is empty by this point.
                if (temp.Count > 0)
                {
                    output.Add(temp);
                }
            }

            return output;
        }
    }
}
