/*
 * Fills an embedded 5498 backer template with form data, either as a PDF stream or as a print job.
 * Both public methods select the I_5498 items, turn each into a field list, let FillFormsData
 * arrange the lists into pages, and pass every page in order to a Generate opened on the template
 * stream. PrintToPDF returns the saved bytes, while Print hands the saved files to Render.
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
	[Print("5171_L58B-5498-2023-Backer-FrVwng.pdf")]
	public class Print_5171_L58B_5498_2023_Backer_FrVwng : IPrint
    {
        public const string RESOURCE_NAME = "a8f05ffd-59ba-4980-ab71-2bea59e42313";
        /// <summary>
        /// Allows one form per page, so slot numbering never goes past 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        public List<I_5498> ExtractOperableItems(List<object> objects)
        {
            var wantedType = typeof(I_5498);
            // Filters on the runtime type and keeps the input order. Non-matching objects are
            // skipped silently.
            var results = objects.Where(q => wantedType.IsAssignableFrom(q.GetType())).Select(q => (I_5498)q).ToList();
            return results;
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            //extract the parameters and filter out any of the wrong type
            var operableForms = ExtractOperableItems(forms);

            // Throws when nothing printable remains, so neither a template nor a temp file is
            // touched.
            if (operableForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            var data = new List<List<FieldData>>();
            foreach (I_5498 obj in operableForms)
            {
                // Each form's ToFieldData result becomes one entry in data, in input order, so
                // pages follow the order of the forms.
                var pform = obj as _5498;
                var fields = pform.ToFieldData();

                data.Add(fields);
			}

            // The SeperateForAddress kind selects per-form pages with repeated copies. Other kinds
            // pack different forms slot by slot.
            var allData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SeperateForAddress, parameters.DefaultData);

            var _assembly = Assembly.GetExecutingAssembly();
            var _templateStream = _assembly.GetManifestResourceStream(RESOURCE_NAME);

            // The generator receives the template stream, the draft flag, and whether PrintType is
            // WithText.
            var generator = new Generate(_templateStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.WithText);

            foreach (var formData in allData)
            {
                generator.ApplyDataToPage(formData);
            }

            var tempFileName = Path.GetTempFileName();

            generator.Save(tempFileName);


            // The bytes are copied out before the temp file is deleted, so the caller gets a
            // stream that does not depend on the file.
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

			// The pre-printed offsets are applied only on this print path. PrintToPDF does not use
			// them.
			var doc = new Render(tempFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            doc.PrintPdf();
		}

		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
        {
			var result = new List<List<FieldData>>();

			if (sameRecipientPerPage)
            {
                //Print the same forms multiple times in the same page
				foreach (var pageData in data)
				{
					var newList = new List<FieldData>();

					// Copies the form's fields once per slot, adding the slot number to each "#"
					// name. With one slot per page this is a single copy.
					for (int formNo = 1; formNo <= numberOfFormsPerPage; formNo++)
					{
						foreach (var fieldData in pageData)
						{
							var newFieldData = fieldData.Clone();

							if (newFieldData.Name.Contains("#")) newFieldData.Name = newFieldData.Name + formNo;

							newList.Add(newFieldData);
						}

						// The whole default list is appended after every copy without suffixes.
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
                        // Selects defaults by their trailing slot number, here "1".
                        var defaults = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        newList.AddRange(defaults);
                    }

					// Closes the page once its last slot is filled, which happens after every form
					// when FORMS_PER_PAGE is 1.
					if (formNo >= numberOfFormsPerPage)
                    {
                        result.Add(newList);
                        formNo = 0;
						newList = new List<FieldData>();

					}

                    formNo++;
				}

                // Adds a last page that was not completely filled.
                if (newList.Count > 0)
                {
                    result.Add(newList);
                }

			}

			return result;

		}
    }
}
