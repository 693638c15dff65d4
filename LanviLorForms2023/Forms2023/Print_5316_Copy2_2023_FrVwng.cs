/*
 * Maps W-2C form objects onto an embedded PDF template and either returns the filled PDF as a
 * stream or sends it to a printer. Both paths share one pipeline: ExtractOperableItems selects
 * IW_2C objects, each W_2C yields its field list, FillFormsData groups the lists per page, and a
 * Generate opened on the template receives each page list in turn. PrintToPDF ends with a
 * temporary file read into memory, and Print ends with Render printing the generator's saved
 * files.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using FireFormData;
using FireFormData.Forms2023;
using FireFormInterfaces;
using FireFormInterfaces.Forms2023;

namespace LanviLor.Forms2023
{
    ///<summary>Print_5316_Copy2-2023-FrVwng implements printing for the W-2C form</summary>
    [FormType("W-2C"), FormYear(2023)]
    [Print("5316_Copy2-2023-FrVwng.pdf")]
    public class Print_5316_Copy2_2023_FrVwng : IPrint
    {

        /// <summary>
        /// Name under which the template is embedded; GetManifestResourceStream returns null when
        /// no such resource exists in the executing assembly.
        /// </summary>
        public const string RESOURCE_NAME = "f30e674b-08d7-4fbb-ace6-ea51a4dbec89";

        /// <summary>
        /// A single slot per page, so each form fills one page alone, and '#' field names end up
        /// with a "1" suffix.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Filters the list down to objects whose runtime type implements IW_2C, in their original
        /// order; a null entry would throw at GetType.
        /// </summary>
        public List<IW_2C> ExtractOperableItems(List<object> objects)
        {
            var wantedType = typeof(IW_2C);
            var items = objects.Where(q => wantedType.IsAssignableFrom(q.GetType())).Select(q => (IW_2C)q).ToList();
            return items;
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var selected = ExtractOperableItems(forms);
            // Stops with an error when the input contains no W-2C objects, before the template is
            // loaded.
            if (selected.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            var data = new List<List<FieldData>>();
            foreach (var f in selected)
            {
                // Expects a W_2C here. An IW_2C of any other type becomes null, and the
                // ToFieldData call then throws a NullReferenceException.
                var actual = f as W_2C;
                var fields = actual.ToFieldData();
                data.Add(fields);
            }


            // With the Single form kind, one form is repeated in every slot of its page; with any
            // other kind, forms fill slots one after another.
            var objectData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Single, parameters.DefaultData);
            var assembly = Assembly.GetExecutingAssembly();
            var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // Draft output requires IsDraft to be exactly true; paper stays on unless the print
            // type is Electronic.
            var drafts = false;
            if (parameters.IsDraft == true)
                drafts = true;
            var paper = true;
            if (parameters.PrintType == PrintParameters.PrintTypeEnum.Electronic)
                paper = false;
            var generator = new Generate(stream, drafts, paper);

            foreach (var o in objectData)
            {
                generator.ApplyDataToPage(o);
            }

            var tempPDF = Path.GetTempFileName();
            generator.Save(tempPDF);
            
            // Loading the whole file into memory allows it to be deleted before returning, and the
            // stream handed back is read from its start.
            var returnThis=new MemoryStream(File.ReadAllBytes(tempPDF));
            returnThis.Position = 0;
            File.Delete(tempPDF);

            return returnThis;

        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            //Pass the data to the Page Generator
            //Get the List of string values of generated writable pdfs

            var selected = ExtractOperableItems(forms);
            if (selected.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            var data = new List<List<FieldData>>();
            foreach (var f in selected)
            {
                var actual = f as W_2C;
                var fields = actual.ToFieldData();
                data.Add(fields);
            }

            var objectData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Single, parameters.DefaultData);
            var assembly = Assembly.GetExecutingAssembly();
            var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            var drafts = false;
            if (parameters.IsDraft == true)
                drafts = true;
            var paper = true;
            if (parameters.PrintType == PrintParameters.PrintTypeEnum.Electronic)
                paper = false;
            var generator = new Generate(stream, drafts, paper);


            foreach (var o in objectData)
            {
                generator.ApplyDataToPage(o);
            }


            // Render takes the saved files plus the pre-printed position and size offsets, and
            // prints the result.
            var filesToShow = generator.SaveToFiles();
            var renderer = new Render(filesToShow, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);

            //Render File and Print
            renderer.PrintPdf();
        }

        /// <summary>
        /// Groups the forms' field lists into one field list per page
        /// </summary>
        /// <param name="data"> List of Printable Data</param>
        /// <param name="numberOfFormsPerPage"> Number of forms per Page</param>
        /// <param name="sameRecipientPerPage"> True to repeat each form in every slot of its own page</param>
        /// <param name="defaultData"> Default Values to Apply to All forms</param>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
        {
            var result = new List<List<FieldData>>();
            if (sameRecipientPerPage)
            {
                foreach (var dt in data)
                {
                    var items = new List<FieldData>();
                    // Each slot number from 1 to numberOfFormsPerPage is appended to '#' field
                    // names; for example, "Pay#" in slot 1 becomes "Pay#1".
                    for (var i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var d in dt)
                        {
                            // Only the object returned by Clone is renamed; d keeps its name.
                            var cloned = d.Clone();
                            if (cloned.Name.Contains("#"))
                            {
                                cloned.Name = cloned.Name + i;
                            }
                            items.Add(cloned);
                        }
                        if (defaultData.Count > 0)
                        {
                            // The entire default list is added after each slot, so a page with N
                            // slots carries each default field N times.
                            items.AddRange(defaultData);

                        }

                    }
                    result.Add(items);
                }
            }
            else
            {
                // formNo is the slot number the next form will take, starting from 1.
                var formNo = 1;
                var items = new List<FieldData>();
                foreach (var dt in data)
                {
                    foreach (var d in dt)
                    {
                        var cloned = d.Clone();
                        if (cloned.Name.Contains("#"))
                        {
                            cloned.Name = cloned.Name + formNo;
                        }
                        items.Add(cloned);
                    }
                    if (defaultData.Count > 0)
                    {
                        //Only add the default based on the numbers
                        var itemsToadd = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        // For slot 1 this keeps each default whose name ends with "1", including
                        // any ending with "11".
                        items.AddRange(itemsToadd);

                    }
                    // Once a page is full it is saved and formNo is reset to 0, so the increment
                    // below brings it back to 1. With one slot, each form completes its own page.
                    if (formNo >= numberOfFormsPerPage)
                    {
                        result.Add(items);
                        formNo = 0;
                        items = new List<FieldData>();
                    }
                    formNo++;
                }

                // Saves a trailing page with fewer forms than slots; with one slot per page, no
                // forms remain here.
                if (items.Count > 0)
                { result.Add(items); }
            }
            return result;
        }

    }//eoc

}//eon
