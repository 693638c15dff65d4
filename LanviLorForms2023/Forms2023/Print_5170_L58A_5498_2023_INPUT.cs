/*
 * Fills an embedded PDF template with 5498 form data, and either returns the result as a stream or
 * sends it to print. PrintToPDF and Print follow the same path: ExtractOperableItems keeps the
 * I_5498 items, each item becomes one field list, FillFormsData groups those lists into pages, and
 * a Generate built on the template receives the pages in order. Each call loads its own template
 * stream, and no state is kept between calls.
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
	[Print("5170_L58A-5498-2023-INPUT.pdf")]
	public class Print_5170_L58A_5498_2023_INPUT : IPrint
    {
        public const string RESOURCE_NAME = "ec98d1e1-9866-440c-bb37-dd230f35846d";
        /// <summary>
        /// With one form per page, every page holds a single form and every "#" field ends in slot
        /// number 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        public List<I_5498> ExtractOperableItems(List<object> objects)
        {
            var wantedType = typeof(I_5498);
            // Keeps items whose runtime type implements I_5498, in input order. Items of any other
            // type are dropped without an error.
            var results = objects.Where(q => wantedType.IsAssignableFrom(q.GetType())).Select(q => (I_5498)q).ToList();
            return results;
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            //extract the parameters and filter out any of the wrong type
            var operableForms = ExtractOperableItems(forms);

            // An empty selection throws before any template is opened or any file is written.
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

            // When FormKind is SeperateForAddress, each form is copied into every slot of its own
            // page. Any other kind packs successive forms into the slots.
            var allData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SeperateForAddress, parameters.DefaultData);

            var _assembly = Assembly.GetExecutingAssembly();
            var _templateStream = _assembly.GetManifestResourceStream(RESOURCE_NAME);

            var generator = new Generate(_templateStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.WithText);

            foreach (var formData in allData)
            {
                generator.ApplyDataToPage(formData);
            }

            // The PDF is saved to a temp file and read fully into memory, and the file is then
            // deleted, so the returned stream does not depend on it.
            var tempFileName = Path.GetTempFileName();

            generator.Save(tempFileName);


            var returnStream = new MemoryStream(File.ReadAllBytes(tempFileName));
            returnStream.Position = 0;

            System.IO.File.Delete(tempFileName);

            return returnStream;
        }

        /// <summary>
        /// Repeats the PrintToPDF steps up to filling the pages. The generator's files then go to
        /// Render with the pre-printed offsets instead of being returned.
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
		/// Returns one field list per page. For example, with FORMS_PER_PAGE 1 and two forms, both
		/// branches yield two pages, and a field "Box#" becomes "Box#1" on each.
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

							// Only names containing "#" get the slot number appended, which keeps
							// field names distinct between slots on one page.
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
                        // Adds only the defaults whose names end with the current slot number,
                        // which is always "1" here.
                        var defaults = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        newList.AddRange(defaults);
                    }

					if (formNo >= numberOfFormsPerPage)
                    {
                        result.Add(newList);
                        // Set to 0 because the formNo++ below brings it back to 1 for the next
                        // page.
                        formNo = 0;
						newList = new List<FieldData>();

					}

                    formNo++;
				}

                // Adds a last page that was not filled up. With one form per page this list is
                // always empty here.
                if (newList.Count > 0)
                {
                    result.Add(newList);
                }

			}

			return result;

		}
    }
}
