/*
 * Four IPrint classes turn W-2C form objects into filled PDF pages. Each class is bound to its own
 * embedded template through RESOURCE_NAME and otherwise runs identical code. Both entry points
 * filter the incoming objects with ExtractOperableItems, convert each W_2C to a list of FieldData,
 * and group those lists into pages with FillFormsData. Every page is then applied to a Generate
 * built from the template stream. PrintToPDF returns the result as an in-memory stream, while
 * Print saves files and hands them to Render; no state is kept between calls apart from the two
 * constants.
 */
using System;
using System.Collections.Generic;
using FireFormInterfaces;
using System.Linq;

namespace LanviLor.Forms2023
{
    /**************************************************************************/

	#region W_2C PDF's

	/**************************************************************************/
	/// <summary>Prints a W_2C 5314-LW2CB-2023-Backer-FrVwing.pdf</summary>
	[FireFormInterfaces.FormType("W-2C")]
	[FireFormInterfaces.FormYear(FormYear.Year_2023)]
	[FireFormInterfaces.Print("5314-LW2CB-2023-Backer-FrVwing.pdf")]
	public class Print_5314_LW2CB_2023_Backer_FrVwing : FireFormInterfaces.IPrint
		{
		/// <summary>
		/// Manifest resource name of the template PDF, read from the executing assembly;
		/// GetManifestResourceStream returns null when no resource carries this exact name.
		/// </summary>
		public const string RESOURCE_NAME = "5ec9b105-7727-468b-91ae-7977a175d5b8";
		/// <summary>
		/// Page grouping size passed to FillFormsData; with 1, every form gets a page of its own
		/// and each "#" field name receives the suffix "1".
		/// </summary>
		public const int FORMS_PER_PAGE = 1;

		/// <summary>
		/// Keeps only the objects whose runtime type implements IW_2C, in their original order, and
		/// casts them; a null element makes q.GetType() throw.
		/// </summary>
		public System.Collections.Generic.List<FireFormInterfaces.Forms2023.IW_2C> ExtractOperableItems(List<object> objects)
			{
			Type type = typeof(FireFormInterfaces.Forms2023.IW_2C);
			List<FireFormInterfaces.Forms2023.IW_2C> operableItems = objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (FireFormInterfaces.Forms2023.IW_2C) q).ToList();
			return operableItems;
			}

		/// <summary>
		/// Builds the filled PDF and returns it as a stream positioned at its start, without
		/// sending anything to a printer.
		/// </summary>
		public System.IO.Stream PrintToPDF(List<object> forms, FireFormInterfaces.PrintParameters parameters)
			{
			var formsToPrint = ExtractOperableItems(forms);
			// Input with no IW_2C objects stops here, before the template resource is opened.
			if (formsToPrint.Count == 0) { throw new Exception("No printable forms found"); }

			List<List<FieldData>> fieldDataArrays = new List<List<FieldData>>();
			// Each form contributes one field list, so fieldDataArrays keeps the order of
			// formsToPrint.
			foreach (FireFormInterfaces.Forms2023.IW_2C form in formsToPrint)
					{
					FireFormData.Forms2023.W_2C instance = form as FireFormData.Forms2023.W_2C;
					var fields = instance.ToFieldData();
					fieldDataArrays.Add(fields);
					}
			// The SameRecipient form kind selects the branch that repeats each form across the
			// page; any other kind packs consecutive forms into pages of FORMS_PER_PAGE.
			var fieldsToPrint = FillFormsData(fieldDataArrays, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipient, parameters.DefaultData);


			var assembly = System.Reflection.Assembly.GetExecutingAssembly();
			var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);

			// The third argument is true only for the Repeat8AndCutHalf print type; the draft flag
			// is passed through unchanged.
			Generate _generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Repeat8AndCutHalf);
			// Pages are applied in the order FillFormsData produced them, one call per page list.
			foreach (var page in fieldsToPrint)
				{
				_generate.ApplyDataToPage(page);
				}

			// Generate writes to a path, so the output goes through a temporary file that is read
			// back whole and deleted below.
			var tempPathWithFileName = System.IO.Path.GetTempFileName();
			_generate.Save(tempPathWithFileName);

			var final = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(tempPathWithFileName));
			// Resets the position so a reader of the returned stream starts at the first byte.
			final.Position = 0;

			// The file is removed only after its bytes are in memory, so the returned stream does
			// not depend on it.
			System.IO.File.Delete(tempPathWithFileName);

			return final;
			}

		/// <summary>
		/// Same preparation as PrintToPDF, but the output goes to the printer through Render
		/// instead of being returned.
		/// </summary>
		public void Print(List<object> forms, FireFormInterfaces.PrintParameters parameters)
			{
			var formsToPrint = ExtractOperableItems(forms);

			if (formsToPrint.Count == 0) { throw new Exception("No printable forms found"); }
			List<List<FieldData>> fieldDataArrays = new List<List<FieldData>>();
			foreach (FireFormInterfaces.Forms2023.IW_2C form in formsToPrint)
					{
					FireFormData.Forms2023.W_2C instance = form as FireFormData.Forms2023.W_2C;
					var fields = instance.ToFieldData();
					fieldDataArrays.Add(fields);
					}
			var fieldsToPrint = FillFormsData(fieldDataArrays, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipient, parameters.DefaultData);

			var assembly = System.Reflection.Assembly.GetExecutingAssembly();
			var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			Generate _generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Repeat8AndCutHalf);
			foreach (var page in fieldsToPrint)
				{
				_generate.ApplyDataToPage(page);
				}

			// SaveToFiles returns the file paths that Render prints, together with the pre-printed
			// position and size offsets from the parameters.
			List<string> sFiles = _generate.SaveToFiles();
			Render _render = new Render(sFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			_render.PrintPdf();
			}

		/// <summary>
		/// Groups per-form field lists into per-page field lists, appending a slot number to every
		/// field name containing "#" so that several forms can share one page template.
		/// </summary>
		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
			{
			List<List<FieldData>> fillForms = new List<List<FieldData>>();

			// Same-recipient mode: each form fills its own page, repeated once per slot.
			if (sameRecipientPerPage)
				{
				foreach (var item in data)
					{
					List<FieldData> itemFields = new List<FieldData>();
					// For example, with numberOfFormsPerPage 2 and a field "Box1#", the page gets
					// "Box1#1" and "Box1#2", and all of defaultData is appended after each copy.
					for (int j = 1; j <= numberOfFormsPerPage; j++)
						{
						foreach (FieldData d in item)
							{
							// Renaming is done on what Clone returns, not on d, so the lists in
							// data keep their original names.
							FieldData f = d.Clone();
							if (f.Name.Contains("#"))
								{
								f.Name += j.ToString();
								}

							itemFields.Add(f);
							}
						// Default fields are added as they are, neither cloned nor renamed.
						if (defaultData.Count > 0) { itemFields.AddRange(defaultData); }
						}
					fillForms.Add(itemFields);
					}
				}
			else
				{
				// formNo is the 1-based slot on the current page; it is set to 0 when a page
				// closes and then incremented back to 1.
				int formNo = 1;

				List<FieldData> itemFields = new List<FieldData>();

				foreach (var item in data)
					{
					foreach (FieldData d in item)
						{
						FieldData f = d.Clone();
						if (f.Name.Contains("#"))
							{
							f.Name += formNo.ToString();
							}
						itemFields.Add(f);
						}
					if (defaultData.Count > 0)
						{
						// Only defaults whose names end in the current slot number are added, so
						// slot-specific defaults follow their form.
						var defaults = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
						itemFields.AddRange(defaults);
						}

					// Trace with 2 per page and forms A, B, C: A gets slot 1, B slot 2 and closes
					// page one, C gets slot 1 and stays open for the check after the loop.
					if (formNo >= numberOfFormsPerPage)
						{
						fillForms.Add(itemFields);
						formNo = 0;
						itemFields = new List<FieldData>();
						}
					formNo++;
					}
				// A partly filled last page is still emitted; with one form per page every page
				// closes inside the loop and this list stays empty.
				if (itemFields.Count > 0)
					{
					fillForms.Add(itemFields);
					}
				}
			return fillForms;
			}
		}


	/// <summary>Prints a W_2C 5316-LW2CC-2023_OUTPUT.pdf</summary>
	[FireFormInterfaces.FormType("W-2C")]
	[FireFormInterfaces.FormYear(FormYear.Year_2023)]
	[FireFormInterfaces.Print("5316_LW2CC-2023_OUTPUT.pdf")]
	public class Print_5316_LW2CC_2023_OUTPUT : FireFormInterfaces.IPrint
		{
		/// <summary>
		/// Resource name of this class's embedded template; it is the only value that sets this
		/// printer apart from the other three in the file.
		/// </summary>
		public const string RESOURCE_NAME = "e4064ddf-839c-493a-9187-039f227f5f5b";
		/// <summary>
		/// One form per page, so FillFormsData gives every form a page of its own.
		/// </summary>
		public const int FORMS_PER_PAGE = 1;

		/// <summary>
		/// Filters by assignability to IW_2C rather than exact type, so implementing and derived
		/// types pass.
		/// </summary>
		public System.Collections.Generic.List<FireFormInterfaces.Forms2023.IW_2C> ExtractOperableItems(List<object> objects)
			{
			Type type = typeof(FireFormInterfaces.Forms2023.IW_2C);
			List<FireFormInterfaces.Forms2023.IW_2C> operableItems = objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (FireFormInterfaces.Forms2023.IW_2C) q).ToList();
			return operableItems;
			}

		/// <summary>
		/// Returns the filled template as a MemoryStream at position 0; nothing is printed.
		/// </summary>
		public System.IO.Stream PrintToPDF(List<object> forms, FireFormInterfaces.PrintParameters parameters)
			{
			var formsToPrint = ExtractOperableItems(forms);
			if (formsToPrint.Count == 0) { throw new Exception("No printable forms found"); }

			List<List<FieldData>> fieldDataArrays = new List<List<FieldData>>();
			foreach (FireFormInterfaces.Forms2023.IW_2C form in formsToPrint)
					{
					FireFormData.Forms2023.W_2C instance = form as FireFormData.Forms2023.W_2C;
					var fields = instance.ToFieldData();
					fieldDataArrays.Add(fields);
					}
			// Form kind and default data come from the caller's parameters unchanged.
			var fieldsToPrint = FillFormsData(fieldDataArrays, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipient, parameters.DefaultData);


			var assembly = System.Reflection.Assembly.GetExecutingAssembly();
			var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);

			Generate _generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Repeat8AndCutHalf);
			foreach (var page in fieldsToPrint)
				{
				_generate.ApplyDataToPage(page);
				}

			// The temporary file exists only between Save and Delete.
			var tempPathWithFileName = System.IO.Path.GetTempFileName();
			_generate.Save(tempPathWithFileName);

			var final = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(tempPathWithFileName));
			final.Position = 0;

			System.IO.File.Delete(tempPathWithFileName);

			return final;
			}

		/// <summary>
		/// Sends the filled pages to the printer; nothing is returned.
		/// </summary>
		public void Print(List<object> forms, FireFormInterfaces.PrintParameters parameters)
			{
			var formsToPrint = ExtractOperableItems(forms);

			if (formsToPrint.Count == 0) { throw new Exception("No printable forms found"); }
			List<List<FieldData>> fieldDataArrays = new List<List<FieldData>>();
			foreach (FireFormInterfaces.Forms2023.IW_2C form in formsToPrint)
					{
					FireFormData.Forms2023.W_2C instance = form as FireFormData.Forms2023.W_2C;
					var fields = instance.ToFieldData();
					fieldDataArrays.Add(fields);
					}
			var fieldsToPrint = FillFormsData(fieldDataArrays, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipient, parameters.DefaultData);

			var assembly = System.Reflection.Assembly.GetExecutingAssembly();
			var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			Generate _generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Repeat8AndCutHalf);
			foreach (var page in fieldsToPrint)
				{
				_generate.ApplyDataToPage(page);
				}

			List<string> sFiles = _generate.SaveToFiles();
			Render _render = new Render(sFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			_render.PrintPdf();
			}

		/// <summary>
		/// Same grouping as in the other printers: "#" fields get the slot number, same-recipient
		/// mode repeats each form per slot, and other modes pack forms in order.
		/// </summary>
		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
			{
			List<List<FieldData>> fillForms = new List<List<FieldData>>();

			if (sameRecipientPerPage)
				{
				foreach (var item in data)
					{
					List<FieldData> itemFields = new List<FieldData>();
					for (int j = 1; j <= numberOfFormsPerPage; j++)
						{
						foreach (FieldData d in item)
							{
							FieldData f = d.Clone();
							if (f.Name.Contains("#"))
								{
								f.Name += j.ToString();
								}

							itemFields.Add(f);
							}
						if (defaultData.Count > 0) { itemFields.AddRange(defaultData); }
						}
					fillForms.Add(itemFields);
					}
				}
			else
				{
				int formNo = 1;

				List<FieldData> itemFields = new List<FieldData>();

				foreach (var item in data)
					{
					foreach (FieldData d in item)
						{
						FieldData f = d.Clone();
						if (f.Name.Contains("#"))
							{
							f.Name += formNo.ToString();
							}
						itemFields.Add(f);
						}
					if (defaultData.Count > 0)
						{
						// With formNo 1, a default named "Copy1" is kept and one named "Copy2" is
						// dropped.
						var defaults = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
						itemFields.AddRange(defaults);
						}

					if (formNo >= numberOfFormsPerPage)
						{
						fillForms.Add(itemFields);
						formNo = 0;
						itemFields = new List<FieldData>();
						}
					formNo++;
					}
				// Leftover fields from an unfilled page become the last page.
				if (itemFields.Count > 0)
					{
					fillForms.Add(itemFields);
					}
				}
			return fillForms;
			}
		}


	/// <summary>Prints a W_2C 5315-LW2CD1-2023-Backer-FrVwing.pdf</summary>
	[FireFormInterfaces.FormType("W-2C")]
	[FireFormInterfaces.FormYear(FormYear.Year_2023)]
	[FireFormInterfaces.Print("5315-LW2CD1-2023-Backer-FrVwing.pdf")]
	public class Print_5315_LW2CD1_2023_Backer_FrVwing : FireFormInterfaces.IPrint
		{
		/// <summary>
		/// Embedded template name for this printer, looked up in the executing assembly.
		/// </summary>
		public const string RESOURCE_NAME = "24f018b8-299a-4ca8-8c35-7371e78fbf17";
		/// <summary>
		/// Slot count per page; changing it alters both page packing and the suffixes added to "#"
		/// names.
		/// </summary>
		public const int FORMS_PER_PAGE = 1;

		/// <summary>
		/// Returns a new list; the input list is not modified.
		/// </summary>
		public System.Collections.Generic.List<FireFormInterfaces.Forms2023.IW_2C> ExtractOperableItems(List<object> objects)
			{
			Type type = typeof(FireFormInterfaces.Forms2023.IW_2C);
			List<FireFormInterfaces.Forms2023.IW_2C> operableItems = objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (FireFormInterfaces.Forms2023.IW_2C) q).ToList();
			return operableItems;
			}

		public System.IO.Stream PrintToPDF(List<object> forms, FireFormInterfaces.PrintParameters parameters)
			{
			var formsToPrint = ExtractOperableItems(forms);
			// Empty input, or input without any IW_2C object, raises here with "No printable forms
			// found".
			if (formsToPrint.Count == 0) { throw new Exception("No printable forms found"); }

			List<List<FieldData>> fieldDataArrays = new List<List<FieldData>>();
			foreach (FireFormInterfaces.Forms2023.IW_2C form in formsToPrint)
					{
					FireFormData.Forms2023.W_2C instance = form as FireFormData.Forms2023.W_2C;
					var fields = instance.ToFieldData();
					fieldDataArrays.Add(fields);
					}
			var fieldsToPrint = FillFormsData(fieldDataArrays, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipient, parameters.DefaultData);


			var assembly = System.Reflection.Assembly.GetExecutingAssembly();
			var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);

			// Generate is created only after all pages are prepared, so a failing ToFieldData call
			// stops before the template is used.
			Generate _generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Repeat8AndCutHalf);
			foreach (var page in fieldsToPrint)
				{
				_generate.ApplyDataToPage(page);
				}

			var tempPathWithFileName = System.IO.Path.GetTempFileName();
			_generate.Save(tempPathWithFileName);

			var final = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(tempPathWithFileName));
			final.Position = 0;

			System.IO.File.Delete(tempPathWithFileName);

			return final;
			}

		/// <summary>
		/// Print path: shared preparation, then SaveToFiles and Render instead of a returned
		/// stream.
		/// </summary>
		public void Print(List<object> forms, FireFormInterfaces.PrintParameters parameters)
			{
			var formsToPrint = ExtractOperableItems(forms);

			if (formsToPrint.Count == 0) { throw new Exception("No printable forms found"); }
			List<List<FieldData>> fieldDataArrays = new List<List<FieldData>>();
			foreach (FireFormInterfaces.Forms2023.IW_2C form in formsToPrint)
					{
					FireFormData.Forms2023.W_2C instance = form as FireFormData.Forms2023.W_2C;
					var fields = instance.ToFieldData();
					fieldDataArrays.Add(fields);
					}
			var fieldsToPrint = FillFormsData(fieldDataArrays, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipient, parameters.DefaultData);

			var assembly = System.Reflection.Assembly.GetExecutingAssembly();
			var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			Generate _generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Repeat8AndCutHalf);
			foreach (var page in fieldsToPrint)
				{
				_generate.ApplyDataToPage(page);
				}

			List<string> sFiles = _generate.SaveToFiles();
			Render _render = new Render(sFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			_render.PrintPdf();
			}

		/// <summary>
		/// Produces one inner list per page, consumed in order by ApplyDataToPage.
		/// </summary>
		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
			{
			List<List<FieldData>> fillForms = new List<List<FieldData>>();

			if (sameRecipientPerPage)
				{
				foreach (var item in data)
					{
					List<FieldData> itemFields = new List<FieldData>();
					// j is the slot number for each repeated copy of the same form.
					for (int j = 1; j <= numberOfFormsPerPage; j++)
						{
						foreach (FieldData d in item)
							{
							FieldData f = d.Clone();
							if (f.Name.Contains("#"))
								{
								f.Name += j.ToString();
								}

							itemFields.Add(f);
							}
						if (defaultData.Count > 0) { itemFields.AddRange(defaultData); }
						}
					fillForms.Add(itemFields);
					}
				}
			else
				{
				int formNo = 1;

				List<FieldData> itemFields = new List<FieldData>();

				foreach (var item in data)
					{
					foreach (FieldData d in item)
						{
						FieldData f = d.Clone();
						if (f.Name.Contains("#"))
							{
							f.Name += formNo.ToString();
							}
						itemFields.Add(f);
						}
					if (defaultData.Count > 0)
						{
						var defaults = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
						itemFields.AddRange(defaults);
						}

					// A page closes as soon as its last slot is filled.
					if (formNo >= numberOfFormsPerPage)
						{
						fillForms.Add(itemFields);
						formNo = 0;
						itemFields = new List<FieldData>();
						}
					formNo++;
					}
				if (itemFields.Count > 0)
					{
					fillForms.Add(itemFields);
					}
				}
			return fillForms;
			}
		}


	/// <summary>Prints a W_2C 5316_Copy2-2023-Backer-FrVwng.pdf</summary>
	[FireFormInterfaces.FormType("W-2C")]
	[FireFormInterfaces.FormYear(FormYear.Year_2023)]
	[FireFormInterfaces.Print("5316_Copy2-2023-Backer-FrVwng.pdf")]
	public class Print_5316_Copy2_2023_Backer_FrVwng : FireFormInterfaces.IPrint
		{
		/// <summary>
		/// Template resource for this printer.
		/// </summary>
		public const string RESOURCE_NAME = "f5060074-8f7c-49e3-9899-74e064f0c5d5";
		public const int FORMS_PER_PAGE = 1;

		/// <summary>
		/// Same IW_2C filtering as in the other printers.
		/// </summary>
		public System.Collections.Generic.List<FireFormInterfaces.Forms2023.IW_2C> ExtractOperableItems(List<object> objects)
			{
			Type type = typeof(FireFormInterfaces.Forms2023.IW_2C);
			List<FireFormInterfaces.Forms2023.IW_2C> operableItems = objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (FireFormInterfaces.Forms2023.IW_2C) q).ToList();
			return operableItems;
			}

		/// <summary>
		/// Generates the PDF in memory; the returned stream is not disposed here.
		/// </summary>
		public System.IO.Stream PrintToPDF(List<object> forms, FireFormInterfaces.PrintParameters parameters)
			{
			var formsToPrint = ExtractOperableItems(forms);
			if (formsToPrint.Count == 0) { throw new Exception("No printable forms found"); }

			List<List<FieldData>> fieldDataArrays = new List<List<FieldData>>();
			foreach (FireFormInterfaces.Forms2023.IW_2C form in formsToPrint)
					{
					FireFormData.Forms2023.W_2C instance = form as FireFormData.Forms2023.W_2C;
					var fields = instance.ToFieldData();
					fieldDataArrays.Add(fields);
					}
			var fieldsToPrint = FillFormsData(fieldDataArrays, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipient, parameters.DefaultData);


			var assembly = System.Reflection.Assembly.GetExecutingAssembly();
			var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);

			Generate _generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Repeat8AndCutHalf);
			foreach (var page in fieldsToPrint)
				{
				_generate.ApplyDataToPage(page);
				}

			// GetTempFileName creates an empty file whose path Save then writes to.
			var tempPathWithFileName = System.IO.Path.GetTempFileName();
			_generate.Save(tempPathWithFileName);

			var final = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(tempPathWithFileName));
			final.Position = 0;

			System.IO.File.Delete(tempPathWithFileName);

			return final;
			}

		/// <summary>
		/// Prints directly through Render instead of returning a stream.
		/// </summary>
		public void Print(List<object> forms, FireFormInterfaces.PrintParameters parameters)
			{
			var formsToPrint = ExtractOperableItems(forms);

			if (formsToPrint.Count == 0) { throw new Exception("No printable forms found"); }
			List<List<FieldData>> fieldDataArrays = new List<List<FieldData>>();
			foreach (FireFormInterfaces.Forms2023.IW_2C form in formsToPrint)
					{
					FireFormData.Forms2023.W_2C instance = form as FireFormData.Forms2023.W_2C;
					var fields = instance.ToFieldData();
					fieldDataArrays.Add(fields);
					}
			var fieldsToPrint = FillFormsData(fieldDataArrays, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipient, parameters.DefaultData);

			var assembly = System.Reflection.Assembly.GetExecutingAssembly();
			var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			Generate _generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Repeat8AndCutHalf);
			foreach (var page in fieldsToPrint)
				{
				_generate.ApplyDataToPage(page);
				}

			List<string> sFiles = _generate.SaveToFiles();
			Render _render = new Render(sFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			_render.PrintPdf();
			}

		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
			{
			List<List<FieldData>> fillForms = new List<List<FieldData>>();

			if (sameRecipientPerPage)
				{
				foreach (var item in data)
					{
					List<FieldData> itemFields = new List<FieldData>();
					for (int j = 1; j <= numberOfFormsPerPage; j++)
						{
						foreach (FieldData d in item)
							{
							FieldData f = d.Clone();
							if (f.Name.Contains("#"))
								{
								f.Name += j.ToString();
								}

							itemFields.Add(f);
							}
						// In this mode every default field is appended after each repeated copy,
						// whatever its name.
						if (defaultData.Count > 0) { itemFields.AddRange(defaultData); }
						}
					fillForms.Add(itemFields);
					}
				}
			else
				{
				int formNo = 1;

				List<FieldData> itemFields = new List<FieldData>();

				foreach (var item in data)
					{
					foreach (FieldData d in item)
						{
						FieldData f = d.Clone();
						if (f.Name.Contains("#"))
							{
							f.Name += formNo.ToString();
							}
						itemFields.Add(f);
						}
					if (defaultData.Count > 0)
						{
						// In packed mode defaults are matched to the slot by the ending of their
						// name.
						var defaults = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
						itemFields.AddRange(defaults);
						}

					if (formNo >= numberOfFormsPerPage)
						{
						fillForms.Add(itemFields);
						formNo = 0;
						itemFields = new List<FieldData>();
						}
					formNo++;
					}
				// Keeps a final page that was not completely filled.
				if (itemFields.Count > 0)
					{
					fillForms.Add(itemFields);
					}
				}
			return fillForms;
			}
		}


	#endregion W_2C PDF's
    /**************************************************************************/
}
