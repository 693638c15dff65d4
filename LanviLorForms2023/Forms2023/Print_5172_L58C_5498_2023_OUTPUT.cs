/*
 * Prints 5498 form data two forms to a page on an embedded PDF template, returning a stream or
 * sending the pages to print. PrintToPDF and Print share the same steps: filter to I_5498, convert
 * each form to a field list, group the lists into pages in FillFormsData, and apply each page in
 * order to a Generate on the template stream. Field names with "#" get a slot number so that both
 * forms on a page fill separate fields.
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
	[Print("5172_L58C-5498-2023-OUTPUT.pdf")]
	public class Print_5172_L58C_5498_2023_OUTPUT : IPrint
    {
        public const string RESOURCE_NAME = "d518197d-d16d-4016-a12c-8a37b427344a";

         /// <summary>
         /// Two slots per page, numbered 1 and 2 in the field name suffixes.
         /// </summary>
         public const int FORMS_PER_PAGE = 2;

        public List<I_5498> ExtractOperableItems(List<object> objects)
        {
            var wantedType = typeof(I_5498);
            // Only items whose runtime type implements I_5498 pass, and their order is kept.
            var results = objects.Where(q => wantedType.IsAssignableFrom(q.GetType())).Select(q => (I_5498)q).ToList();
            return results;
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            //extract the parameters and filter out any of the wrong type
            var operableForms = ExtractOperableItems(forms);

            // An empty selection ends the call with an exception before any output is made.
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

            // SeperateForAddress puts two copies of one form on each page. Other kinds place
            // consecutive forms in slots 1 and 2.
            var allData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SeperateForAddress, parameters.DefaultData);

            var _assembly = Assembly.GetExecutingAssembly();
            var _templateStream = _assembly.GetManifestResourceStream(RESOURCE_NAME);

            // The generator is given the template, the draft flag, and whether PrintType is
            // WithText.
            var generator = new Generate(_templateStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.WithText);

            foreach (var formData in allData)
            {
                generator.ApplyDataToPage(formData);
            }

            var tempFileName = Path.GetTempFileName();

            generator.Save(tempFileName);


            // After saving, the file's bytes are kept in memory and the temp file is removed
            // before returning.
            var returnStream = new MemoryStream(File.ReadAllBytes(tempFileName));
            returnStream.Position = 0;

            System.IO.File.Delete(tempFileName);

            return returnStream;
        }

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

			// The pre-printed position and size offsets are passed to Render, which then prints.
			var doc = new Render(tempFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            doc.PrintPdf();
		}

		/// <summary>
		/// Returns one field list per page. For example, with four forms in packing mode, forms 1
		/// and 2 fill page one and forms 3 and 4 fill page two, and no partial page is left.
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

					for (int formNo = 1; formNo <= numberOfFormsPerPage; formNo++)
					{
						foreach (var fieldData in pageData)
						{
							var newFieldData = fieldData.Clone();

							// "#" names get the slot number of the copy, giving distinct fields
							// for the two copies on a page.
							if (newFieldData.Name.Contains("#")) newFieldData.Name = newFieldData.Name + formNo;

							newList.Add(newFieldData);
						}

						// The full default list is added after each of the two copies.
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
                        // Defaults are matched to the slot by the last character of their name,
                        // for example "2" for the second form on a page.
                        var defaults = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        newList.AddRange(defaults);
                    }

					if (formNo >= numberOfFormsPerPage)
                    {
                        result.Add(newList);
                        // Set to 0 so that the increment below starts the next page at slot 1.
                        formNo = 0;
						newList = new List<FieldData>();

					}

                    formNo++;
				}

                // Adds the trailing single form as a final page when the number of forms is odd.
                if (newList.Count > 0)
                {
                    result.Add(newList);
                }

			}

			return result;

		}
    }
}
