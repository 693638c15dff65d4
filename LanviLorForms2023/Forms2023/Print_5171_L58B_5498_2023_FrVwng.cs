/*
 * Fills an embedded PDF template with field data from 5498 form objects, then either returns the
 * filled PDF as an in-memory stream or prints it through Render. PrintToPDF and Print share one
 * path: pick out the I_5498 items, turn each into a field list, group the lists into pages with
 * FillFormsData, and apply each page to a Generate built from the template. Only the final output
 * step differs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FireFormData;
using FireFormData.Forms2023;
using FireFormInterfaces;
using FireFormInterfaces.Forms2023;

namespace LanviLor.Forms2023
{
	[PrintAttribute("5171_L58B-5498-2023-FrVwng.pdf")]
	[FormYearAttribute(2023)]
	[FormTypeAttribute("5498")]
	public class Print_5171_L58B_5498_2023_FrVwng : IPrint
	{
		public const string RESOURCE_NAME = "6728da31-dcc1-4456-b942-3eac21a55c82";
		public const int FORMS_PER_PAGE = 1;
		/// <summary>
		/// Keeps, in input order, only objects whose runtime type implements I_5498; others are
		/// dropped silently, and a null entry throws at GetType.
		/// </summary>
		public List<I_5498> ExtractOperableItems(List<object> objects)
		{
			Type type = typeof(I_5498);
			var items = objects
						  .Where(q => type.IsAssignableFrom(q.GetType()))
						  .Select(q => (I_5498)q)
						  .ToList();
			return items;
		}
		///<inheritdoc/>
		public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
		{
			List<I_5498> items = ExtractOperableItems(forms);
			if (items.Count == 0)
			{
				throw new Exception("No printable forms found");
			}
			var formsFieldData = new List<List<FieldData>>();
			foreach (I_5498 entry in items)
			{
				// Field data comes from the concrete _5498 class, so each item must be that type;
				// any other I_5498 implementation is null here.
				var internalForm = entry as _5498;
				var data = internalForm.ToFieldData();
				formsFieldData.Add(data);
			}
			var pagesFieldData = FillFormsData(formsFieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient, parameters.DefaultData);

			Assembly assembly = Assembly.GetExecutingAssembly();
			var resourceStream = assembly.GetManifestResourceStream(Print_5171_L58B_5498_2023_FrVwng.RESOURCE_NAME);

			Generate generate = new Generate(resourceStream,parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.AO_PDF);
			foreach (var entry in pagesFieldData)
			{
				generate.ApplyDataToPage(entry);
			}

			string tempFilePath = Path.GetTempFileName();
			generate.Save(tempFilePath);
			// The whole file is read into memory before it is deleted, so the returned stream does
			// not depend on the temporary file.
			MemoryStream ms = new MemoryStream(File.ReadAllBytes(tempFilePath));
			ms.Position = 0;
			File.Delete(tempFilePath);
			return ms;
		}
		///<inheritdoc/>
		public void Print(List<object> forms, PrintParameters parameters)
		{
			List<I_5498> items = ExtractOperableItems(forms);
			if (items.Count == 0)
			{
				throw new Exception("No printable forms found");
			}
			var formsFieldData = new List<List<FieldData>>();
			foreach (I_5498 entry in items)
			{
				var internalForm = entry as _5498;
				var data = internalForm.ToFieldData();
				formsFieldData.Add(data);
			}
			var pagesFieldData = FillFormsData(formsFieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient, parameters.DefaultData);

			Assembly assembly = Assembly.GetExecutingAssembly();
			var resourceStream = assembly.GetManifestResourceStream(Print_5171_L58B_5498_2023_FrVwng.RESOURCE_NAME);

			Generate generate = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.AO_PDF);
			foreach (var entry in pagesFieldData)
			{
				generate.ApplyDataToPage(entry);
			}

            var tempFilePaths = generate.SaveToFiles();

            Render render = new Render(tempFilePaths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Turns per-form field lists into per-page lists. Cloned fields whose names contain '#'
        /// get the form's slot number appended, so with one form per page 'Amount#' becomes
        /// 'Amount#1'.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
		{
			var result = new List<List<FieldData>>();
			if (sameRecipientPerPage)
			{
				foreach (var entry in data)
				{
					var form = new List<FieldData>();
					for (int formNo = 1; formNo <= numberOfFormsPerPage; formNo++)
					{
						foreach (var field in entry)
						{
							var f = field.Clone();
							if (f.Name.Contains("#")) { f.Name += formNo; }
							form.Add(f);
						}
                        if(defaultData.Count>0){form.AddRange(defaultData);}
					}
					result.Add(form);
				}
			}
			else
			{
				int formNo = 1;
				var form = new List<FieldData>();
				foreach (var entry in data)
				{
					foreach (var field in entry)
					{
						var f = field.Clone();
						if (f.Name.Contains("#")) { f.Name += formNo; }
						form.Add(f);
					}
                    if(defaultData.Count>0)
                    {
                        // Only default fields whose names end in the current slot number go with
                        // this form; for slot 1 that includes a name ending in '11'.
                        var d = defaultData.Where(q=>q.Name.EndsWith(formNo.ToString())).ToList();
                        form.AddRange(d);
                    }
					// A full page is closed, and the counter is set to 0 so the increment below
					// restarts it at 1; with one form per page, a page closes after every form.
					if (formNo >= numberOfFormsPerPage)
					{
						result.Add(form);
						formNo = 0;
						form = new List<FieldData>();
					}
					formNo++;
				}
				if (form.Count > 0) { result.Add(form); }
			}
			return result;
		}
	}
}
