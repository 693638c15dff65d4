/*
 * Places two 5498 forms per page on an embedded PDF template, and either returns the PDF as a
 * stream or prints it. Both entry points select I_5498 items, turn each into fields, group them
 * into pages with FillFormsData, and feed the pages in order to a Generate opened on the template.
 * The "#" suffix on field names tells the two slots on a page apart.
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
    [FormType("5498")]
	[FormYear(2023)]
	[Print("5171_L58B-5498-2023-OUTPUT.pdf")]
	public class Print_5171_L58B_5498_2023_OUTPUT : IPrint
    {
        public const string RESOURCE_NAME = "f187aa91-e47a-43e3-b0de-f53902ea41cf";

         /// <summary>
         /// With two slots per page, "#" fields end in 1 for the upper slot and 2 for the lower
         /// slot.
         /// </summary>
         public const int FORMS_PER_PAGE = 2;

        public List<I_5498> ExtractOperableItems(List<object> objects)
        {
            var wantedType = typeof(I_5498);
            // Keeps the I_5498 items in their input order and silently drops everything else.
            var results = objects.Where(q => wantedType.IsAssignableFrom(q.GetType())).Select(q => (I_5498)q).ToList();
            return results;
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            //extract the parameters and filter out any of the wrong type
            var operableForms = ExtractOperableItems(forms);

            // Throws before loading the template when no item qualifies.
            if (operableForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            var data = new List<List<FieldData>>();
            foreach (I_5498 obj in operableForms)
            {
                var pform = obj as _5498;
                var fields = pform.ToFieldData();

                data.Add(fields);
			}

            // SeperateForAddress repeats each form in both slots of its own page. Other kinds pair
            // consecutive forms on one page.
            var allData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SeperateForAddress, parameters.DefaultData);

            var _assembly = Assembly.GetExecutingAssembly();
            var _templateStream = _assembly.GetManifestResourceStream(RESOURCE_NAME);

            var generator = new Generate(_templateStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.WithText);

            foreach (var formData in allData)
            {
                generator.ApplyDataToPage(formData);
            }

            var tempFileName = Path.GetTempFileName();

            generator.Save(tempFileName);


            // The saved file is loaded into memory and deleted, so the returned stream stands
            // alone.
            var returnStream = new MemoryStream(File.ReadAllBytes(tempFileName));
            returnStream.Position = 0;

            System.IO.File.Delete(tempFileName);

            return returnStream;
        }

        /// <summary>
        /// Follows PrintToPDF up to page filling, then sends the generator's files to Render with
        /// the pre-printed offsets.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            var operableForms = ExtractOperableItems(forms);

            if (operableForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            var data = new List<List<FieldData>>();
            foreach(I_5498 obj in operableForms)
            {
                var pform = obj as _5498;
                var fields = pform.ToFieldData();

                data.Add(fields);
            }

            var allData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SeperateForAddress, parameters.DefaultData);

            var _assembly = Assembly.GetExecutingAssembly();
            var _templateStream = _assembly.GetManifestResourceStream(RESOURCE_NAME);

			var generator = new Generate(_templateStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.WithText); 
          
			foreach (var formData in allData)
            {
                generator.ApplyDataToPage(formData);
            }
           
            var tempFiles = generator.SaveToFiles();

			var doc = new Render(tempFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            doc.PrintPdf();
		}

		/// <summary>
		/// Returns one field list per page. For example, packing three forms gives two pages: forms
		/// 1 and 2 take slots 1 and 2 of page one, and form 3 takes slot 1 of page two.
		/// </summary>
		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
        {
			var result = new List<List<FieldData>>();

			if (sameRecipientPerPage)
            {
                //Print the same forms multiple times in the same page
				foreach (var pageData in data)
				{
					var newList = new List<FieldData>();

					// Copies each form twice onto its own page, so "Box#" appears as "Box#1" and
					// "Box#2". The defaults are appended after each copy, so they appear twice on
					// the page.
					for (int formNo = 1; formNo <= numberOfFormsPerPage; formNo++)
					{
						foreach (var fieldData in pageData)
						{
							var newFieldData = fieldData.Clone();

							if (newFieldData.Name.Contains("#")) newFieldData.Name = newFieldData.Name + formNo;

							newList.Add(newFieldData);
						}

						if (defaultData.Count > 0) newList.AddRange(defaultData);
					}

					result.Add(newList);
				}

			}
            else
            {
                //Print different forms from different payers in the same page
                var formNo = 1;
                var newList = new List<FieldData>();

				foreach (var pageData in data)
				{
					foreach (var fieldData in pageData)
					{
						var newFieldData = fieldData.Clone();

						if (newFieldData.Name.Contains("#")) newFieldData.Name = newFieldData.Name + formNo;

						newList.Add(newFieldData);
					}

                    if (defaultData.Count > 0)
                    {
                        // The form in slot 2 receives only the defaults whose names end in "2",
                        // and the form in slot 1 only those ending in "1".
                        var defaults = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        newList.AddRange(defaults);
                    }

					// A page is closed after slot 2 is filled.
					if (formNo >= numberOfFormsPerPage)
                    {
                        result.Add(newList);
                        // Set to 0 because the formNo++ below makes it 1 for the first slot of the
                        // next page.
                        formNo = 0;
						newList = new List<FieldData>();

					}

                    formNo++;
				}

                // With an odd number of forms, the last form sits alone in slot 1 and is added
                // here as a half-filled page.
                if (newList.Count > 0)
                {
                    result.Add(newList);
                }

			}

			return result;

		}
    }
}
