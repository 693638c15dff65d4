/*
 * Fills the 2023 1099-A backer template held in the assembly under RESOURCE_NAME and either
 * returns the PDF as a stream (PrintToPDF) or passes saved files to Render (Print). Both methods
 * follow the same order. ExtractOperableItems selects I_1099_A items, each item becomes a field
 * list, FillFormsData groups the lists into pages, and Generate applies every page. Only the way
 * the output is saved differs.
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
    /// The attributes declare form type 1099-A, year 2023 and a PDF name; loading uses
    /// RESOURCE_NAME instead.
    /// </summary>
    [FormType("1099-A")]
    [FormYear(2023)]
    [Print("5148_LAC-1099A-2023-Backer.pdf")]
    public class Print_5148_LAC_1099A_2023_Backer : IPrint
    {
        /// <summary>
        /// Embedded resource name of the template read by both PrintToPDF and Print.
        /// </summary>
        public const string RESOURCE_NAME = "3e76147b-f5fe-46fb-80ca-55bfaeaefc03";
        /// <summary>
        /// Used by FillFormsData as the slot count per page; at 1 each form is its own page with
        /// "#" fields suffixed 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Filters to items whose runtime type is assignable to I_1099_A, keeping input order;
        /// every element must be non-null because GetType is called on it.
        /// </summary>
        public List<I_1099_A> ExtractOperableItems(List<object> objects)
        {
            var t = typeof(I_1099_A);
            return objects.Where(q => t.IsAssignableFrom(q.GetType())).Select(q => (I_1099_A)q).ToList();
        }

        public System.IO.Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var f = ExtractOperableItems(forms);

            // The exception comes before the template is opened when no I_1099_A item is present.
            if (f.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> map = new List<List<FieldData>>();
            foreach (var form in f)
            {
                // ToFieldData on the concrete FireFormData.Forms2023._1099_A type supplies one
                // field list per form, in order.
                var internalForm = form as FireFormData.Forms2023._1099_A;
                var fd = internalForm.ToFieldData();
                map.Add(fd);
            }

            // FederalReturn means every form gets all default data; other kinds get only defaults
            // ending with the slot number.
            var filledMap = FillFormsData(map, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.FederalReturn, parameters.DefaultData);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            // isMemoryOnly holds only for the Normal print type; IsDraft passes through.
            var generator = new Generate(stream, isDraft: parameters.IsDraft, isMemoryOnly: parameters.PrintType == PrintParameters.PrintTypeEnum.Normal);

            foreach (var fields in filledMap)
            {
                generator.ApplyDataToPage(fields);
            }
            
            // Save takes a path, so the PDF is written to a temp file, copied into memory and the
            // file removed; the returned stream stands on its own.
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
            // Instead of returning a stream, the saved page files go to Render with the
            // pre-printed offsets.
            var render = new Render(files, PrePrintedOffset: parameters.PrePrintedOffset, PrePrintedSizeOffset: parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Builds per-page field lists from per-form lists, either giving each form its own page
        /// with all slots filled or packing forms in sequence.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
        {
            List<List<FieldData>> output = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var item in data)
                {
                    List<FieldData> temp = new List<FieldData>();

                    // At FORMS_PER_PAGE 1 this loop runs once: "A#" becomes "A#1" and the full
                    // default list is added once.
                    for (int formNo = 1; formNo <= numberOfFormsPerPage; formNo++)
                    {
                        foreach (var field in item)
                        {
                            // The rename touches the value Clone returns, not the field stored in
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

                        // Defaults are filtered by the slot number suffix; for slot 1, "Size1" is
                        // included and "Size2" excluded.
                        temp.AddRange(customDefaultData);
                    }

                    // At one form per page the check passes after every form, emitting the page
                    // and cycling formNo through 0 back to 1.
                    if (formNo >= numberOfFormsPerPage)
                    {
                        output.Add(temp);
                        formNo = 0;
                        temp = new List<FieldData>();
                    }

                    formNo++;
                }

                // Adds a last partial page; at one form per page nothing remains here.
                if (temp.Count > 0)
                {
                    output.Add(temp);
                }
            }

            return output;
        }
    }
}
