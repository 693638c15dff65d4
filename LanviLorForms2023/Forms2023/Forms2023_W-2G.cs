/*
 * Prints W-2G forms onto PDF templates embedded in this assembly. There are four IPrint classes
 * with the same code; they differ only in the template resource, the template file named in
 * PrintAttribute, FORMS_PER_PAGE and the order of their attributes. Both entry points follow the
 * same path. They filter the input to IW_2G objects, turn each one into a FieldData list, group
 * those lists into pages with FillFormsData, and then apply each page to the template through
 * Generate. PrintToPDF returns the result as an in-memory stream, while Print saves it to files
 * and hands them to Render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FireFormData.Forms2023;
using System.IO;
using FireFormInterfaces;
using System.Reflection;

namespace LanviLor.Forms2023
{
    /// <summary>
    /// Two-slot template. FORMS_PER_PAGE is 2, so FillFormsData numbers the slots 1 and 2. The
    /// attributes tag the class with the form type, the template file name and the tax year.
    /// </summary>
    [FormType("W-2G")]
    [FireFormInterfaces.PrintAttribute("5232_LW2GC2-2023-Copy2.pdf")]
    [FormYear(2023)]
    public class Print_5232_LW2GC2_2023_Copy2 : IPrint
    {
             /// <summary>
             /// Manifest resource name of the PDF template. The print methods look it up in the
             /// assembly that contains this class, so the template must be embedded there under
             /// exactly this name.
             /// </summary>
             public const string RESOURCE_NAME = "85dbef00-176b-459f-97b3-d70c42728fef";
             /// <summary>
             /// Slots per printed page. FillFormsData uses it as the copy count in same-recipient
             /// mode and as the page-break threshold in packing mode.
             /// </summary>
             public const int FORMS_PER_PAGE = 2;
             /// <summary>
             /// Keeps only the inputs whose runtime type implements IW_2G, in their original order,
             /// and drops other objects without notice. A null element throws
             /// NullReferenceException from GetType. If nothing matches, an empty list comes back,
             /// and both callers turn that into an exception.
             /// </summary>
             public List<FireFormInterfaces.Forms2023.IW_2G> ExtractOperableItems(List<object> objects)
             {
                 var form2023Class = typeof(FireFormInterfaces.Forms2023.IW_2G);
                 List<FireFormInterfaces.Forms2023.IW_2G> forms = objects
                     .Where(q => form2023Class.IsAssignableFrom(q.GetType()))
                     .Select(q => (FireFormInterfaces.Forms2023.IW_2G)q)
                     .ToList();

                 return forms;
             }

             /// <summary>
             /// Builds the filled PDF entirely in memory. It filters the input, converts each form
             /// to field data, groups the fields into pages, applies each page to the template,
             /// saves through a temporary file and returns the bytes as a MemoryStream that the
             /// caller should dispose.
             /// </summary>
             public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
             {
                 List<FireFormInterfaces.Forms2023.IW_2G> operableForms = ExtractOperableItems(forms);
                 // Stops before the template is loaded when nothing in the input is a W-2G, so an
                 // empty or unrelated list never reaches Generate.
                 if (operableForms.Count == 0)
                 {
                     throw new Exception("No printable forms found");
                 }

                 List<List<FieldData>> data = new List<List<FieldData>>();
                 foreach (FireFormInterfaces.Forms2023.IW_2G form in operableForms)
                 {
                     // Each item must be a FireFormData W_2G instance. For any other IW_2G
                     // implementation the as-cast yields null, and the ToFieldData call then
                     // throws NullReferenceException.
                     FireFormData.Forms2023.W_2G internalForm = form as FireFormData.Forms2023.W_2G;
                     List <FieldData>formData = internalForm.ToFieldData();
                     data.Add(formData);
                 }

                 // The print mode picks the grouping. SameRecipientPerPage gives one page per form
                 // with that form repeated in every slot, and any other FormKind packs
                 // FORMS_PER_PAGE different forms onto each page.
                 List<List<FieldData>> fieldsList = FillFormsData(
                     data, 
                     FORMS_PER_PAGE, 
                     parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage, 
                     parameters.DefaultData);
                 
                 Assembly assembly = Assembly.GetExecutingAssembly();
                 // GetManifestResourceStream returns null instead of throwing when no resource has
                 // this name, and that result is passed to Generate as is.
                 Stream resource = assembly.GetManifestResourceStream(RESOURCE_NAME);

                 // The draft flag and whether PrintType is Normal are passed straight through, so
                 // what they change in the output depends on Generate.
                 Generate pdf = new Generate(
                     resource, 
                     parameters.IsDraft, 
                     parameters.PrintType == PrintParameters.PrintTypeEnum.Normal);

                 // Pages are applied in the order FillFormsData produced them, which follows the
                 // order of the input forms.
                 foreach (List<FieldData> pageData in fieldsList)
                 {
                     pdf.ApplyDataToPage(pageData);
                 }

                 // GetTempFileName creates an empty file and returns its path, and Save is given
                 // that path so the PDF bytes can be read back.
                 var tempFilePath = System.IO.Path.GetTempFileName();

                 pdf.Save(tempFilePath);

                 // The whole file is copied into memory before the delete, so the returned stream
                 // stays readable after the temporary file is gone. Position is set so the caller
                 // reads from the first byte.
                 MemoryStream ms = new MemoryStream(File.ReadAllBytes(tempFilePath));
                 ms.Position = 0;
                 File.Delete(tempFilePath);
                 return ms;
             }              

             /// <summary>
             /// Prepares the pages exactly as PrintToPDF does, but sends the result to SaveToFiles
             /// and Render instead of returning it. The pre-printed offset and size offset from the
             /// parameters are used only on this path.
             /// </summary>
             public void Print(List<object> forms, PrintParameters parameters)
             {
                 List<FireFormInterfaces.Forms2023.IW_2G> operableForms = ExtractOperableItems(forms);
                 if (operableForms.Count == 0)
                 {
                     throw new Exception("No printable forms found");
                 }

                 List<List<FieldData>> data = new List<List<FieldData>>();
                 foreach (FireFormInterfaces.Forms2023.IW_2G form in operableForms)
                 {
                     FireFormData.Forms2023.W_2G internalForm = form as FireFormData.Forms2023.W_2G;
                     List <FieldData>formData = internalForm.ToFieldData();
                     data.Add(formData);
                 }

                 List<List<FieldData>> fieldsList = FillFormsData(
                     data, 
                     FORMS_PER_PAGE, 
                     parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage, 
                     parameters.DefaultData);
                 
                 Assembly assembly = Assembly.GetExecutingAssembly();
                 Stream resource = assembly.GetManifestResourceStream(RESOURCE_NAME);

                 Generate pdf = new Generate(
                     resource, 
                     parameters.IsDraft, 
                     parameters.PrintType == PrintParameters.PrintTypeEnum.Normal);

                 foreach (List<FieldData> pageData in fieldsList)
                 {
                     pdf.ApplyDataToPage(pageData);
                 }

                 // The files from SaveToFiles go to Render together with both offsets, and
                 // PrintPdf is called once for the whole batch.
                 var files = pdf.SaveToFiles();               
                 Render print = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
                 print.PrintPdf();
             }


             /// <summary>
             /// Turns per-form field lists into per-page field lists. Each field is passed through
             /// Clone, and the rename is made on the result. Any name containing "#" gets the slot
             /// number appended; for example, "Amount#" in slot 2 becomes "Amount#2". If data is
             /// empty, the result is an empty list in both modes.
             /// </summary>
             private List<List<FieldData>> FillFormsData(
                 List<List<FieldData>> data,
                 int numberOfFormsPerPage, 
                 bool sameRecipientPerPage,
                 List<FieldData> defaultData)
             {
                 List<List<FieldData>> output = new List<List<FieldData>>();

                 // Handles the same recipient case.
                 if (sameRecipientPerPage)
                 {
                     // Each input form becomes exactly one page holding numberOfFormsPerPage
                     // copies of that form. With 2 slots and fields "Payer" and "Winnings#", the
                     // page holds Payer, Winnings#1, Payer and Winnings#2, plus the defaults.
                     foreach (List<FieldData> formData in data)
                     {
                         List<FieldData> formFields = new List<FieldData>();

                         for (int formNo = 1; formNo <= numberOfFormsPerPage; formNo++)
                         {
                             foreach (FieldData field in formData)
                             {
                                 FieldData formItem = field.Clone();
                                 if (formItem.Name.Contains("#")) formItem.Name += formNo;
                                 formFields.Add(formItem);
                             }

                             // The complete defaultData list is appended once per slot, unfiltered
                             // and not cloned, so the same entries appear numberOfFormsPerPage
                             // times on one page.
                             if (defaultData.Count > 0)
                             {
                                 formFields.AddRange(defaultData);
                             }
                         }

                         output.Add(formFields);
                     }
                 }
                 else
                 {
                     // Packing mode. formNo is the slot the next form goes into, running from 1 to
                     // numberOfFormsPerPage, and formFields collects the page currently being
                     // filled.
                     int formNo = 1;
                     List<FieldData> formFields = new List<FieldData>();

                     foreach (List<FieldData> formData in data)
                     {
                         foreach (FieldData field in formData)
                         {
                             FieldData formItem = field.Clone();                            
                             if (formItem.Name.Contains("#")) formItem.Name += formNo;
                             formFields.Add(formItem);
                         }

                         if (defaultData.Count > 0)
                         {
                             // Only default fields whose name ends with the current slot number's
                             // digits are added. With two slots, a default whose name ends in "1"
                             // goes with the first form on a page and one ending in "2" with the
                             // second. The test is a plain text suffix match.
                             var defaultDataFiltered = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                             formFields.AddRange(defaultDataFiltered);
                         }

                         // A page is flushed once the slot reaches the limit. formNo is set to 0
                         // so the increment below restarts it at 1. With 2 slots and 3 forms,
                         // forms 1 and 2 fill slots 1 and 2 and become page one, and form 3 takes
                         // slot 1 again.
                         if (formNo >= numberOfFormsPerPage)
                         {
                             output.Add(formFields);
                             formNo = 0;
                             formFields = new List<FieldData>();
                         }
                         formNo++;
                     }

                     // Flushes the last, partly filled page, such as the third form in the example
                     // above, so an odd count still prints. A trailing page with no fields at all
                     // is dropped.
                     if (formFields.Count > 0)
                     {
                         output.Add(formFields);
                     }
                 }

                 return output;
             }
    }

    /// <summary>
    /// Backer template with FORMS_PER_PAGE set to 0. With zero slots, the shared FillFormsData
    /// logic behaves differently in both modes, as traced below.
    /// </summary>
    [FormType("W-2G")]
    [FireFormInterfaces.PrintAttribute("5232_LW2GC-W2G-2023-Backer.pdf")]
    [FormYear(2023)]
    public class Print_5232_LW2GC_W2G_2023_Backer : IPrint
    {
             /// <summary>
             /// Embedded resource name for the backer template, resolved from the executing
             /// assembly the same way as in the other classes.
             /// </summary>
             public const string RESOURCE_NAME = "99bc607d-f435-46cc-b4a6-7d615dc3bc52";
             /// <summary>
             /// Zero slots. In packing mode each form ends up alone on its page and every "#" field
             /// gets the suffix 1. In same-recipient mode each form yields an empty page list.
             /// </summary>
             public const int FORMS_PER_PAGE = 0;
             /// <summary>
             /// Same filter as the other classes: IW_2G implementers are kept in input order and
             /// everything else is dropped.
             /// </summary>
             public List<FireFormInterfaces.Forms2023.IW_2G> ExtractOperableItems(List<object> objects)
             {
                 var form2023Class = typeof(FireFormInterfaces.Forms2023.IW_2G);
                 List<FireFormInterfaces.Forms2023.IW_2G> forms = objects
                     .Where(q => form2023Class.IsAssignableFrom(q.GetType()))
                     .Select(q => (FireFormInterfaces.Forms2023.IW_2G)q)
                     .ToList();

                 return forms;
             }

             /// <summary>
             /// Produces the backer as a MemoryStream. The no-W-2G exception is thrown before any
             /// resource is opened or any temporary file is created.
             /// </summary>
             public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
             {
                 List<FireFormInterfaces.Forms2023.IW_2G> operableForms = ExtractOperableItems(forms);
                 if (operableForms.Count == 0)
                 {
                     throw new Exception("No printable forms found");
                 }

                 List<List<FieldData>> data = new List<List<FieldData>>();
                 foreach (FireFormInterfaces.Forms2023.IW_2G form in operableForms)
                 {
                     FireFormData.Forms2023.W_2G internalForm = form as FireFormData.Forms2023.W_2G;
                     List <FieldData>formData = internalForm.ToFieldData();
                     data.Add(formData);
                 }

                 // With FORMS_PER_PAGE at 0, three input forms give three page lists in packing
                 // mode. Each holds one form's fields with slot number 1, plus the defaults whose
                 // names end in "1".
                 List<List<FieldData>> fieldsList = FillFormsData(
                     data, 
                     FORMS_PER_PAGE, 
                     parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage, 
                     parameters.DefaultData);
                 
                 Assembly assembly = Assembly.GetExecutingAssembly();
                 // The resource stream is handed to Generate and is not disposed in this method.
                 Stream resource = assembly.GetManifestResourceStream(RESOURCE_NAME);

                 Generate pdf = new Generate(
                     resource, 
                     parameters.IsDraft, 
                     parameters.PrintType == PrintParameters.PrintTypeEnum.Normal);

                 foreach (List<FieldData> pageData in fieldsList)
                 {
                     pdf.ApplyDataToPage(pageData);
                 }

                 // The temporary path is unique for each call, so concurrent calls do not write to
                 // the same file.
                 var tempFilePath = System.IO.Path.GetTempFileName();

                 pdf.Save(tempFilePath);

                 MemoryStream ms = new MemoryStream(File.ReadAllBytes(tempFilePath));
                 ms.Position = 0;
                 File.Delete(tempFilePath);
                 return ms;
             }              

             /// <summary>
             /// Prints the backer. It runs the same steps as PrintToPDF up to ApplyDataToPage, then
             /// calls SaveToFiles and Render with the offsets from the parameters.
             /// </summary>
             public void Print(List<object> forms, PrintParameters parameters)
             {
                 List<FireFormInterfaces.Forms2023.IW_2G> operableForms = ExtractOperableItems(forms);
                 if (operableForms.Count == 0)
                 {
                     throw new Exception("No printable forms found");
                 }

                 List<List<FieldData>> data = new List<List<FieldData>>();
                 foreach (FireFormInterfaces.Forms2023.IW_2G form in operableForms)
                 {
                     FireFormData.Forms2023.W_2G internalForm = form as FireFormData.Forms2023.W_2G;
                     List <FieldData>formData = internalForm.ToFieldData();
                     data.Add(formData);
                 }

                 List<List<FieldData>> fieldsList = FillFormsData(
                     data, 
                     FORMS_PER_PAGE, 
                     parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage, 
                     parameters.DefaultData);
                 
                 Assembly assembly = Assembly.GetExecutingAssembly();
                 Stream resource = assembly.GetManifestResourceStream(RESOURCE_NAME);

                 Generate pdf = new Generate(
                     resource, 
                     parameters.IsDraft, 
                     parameters.PrintType == PrintParameters.PrintTypeEnum.Normal);

                 foreach (List<FieldData> pageData in fieldsList)
                 {
                     pdf.ApplyDataToPage(pageData);
                 }

                 var files = pdf.SaveToFiles();               
                 Render print = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
                 print.PrintPdf();
             }


             /// <summary>
             /// Same grouping routine as in the other classes, but here numberOfFormsPerPage is
             /// always 0.
             /// </summary>
             private List<List<FieldData>> FillFormsData(
                 List<List<FieldData>> data,
                 int numberOfFormsPerPage, 
                 bool sameRecipientPerPage,
                 List<FieldData> defaultData)
             {
                 List<List<FieldData>> output = new List<List<FieldData>>();

                 // Handles the same recipient case.
                 if (sameRecipientPerPage)
                 {
                     foreach (List<FieldData> formData in data)
                     {
                         List<FieldData> formFields = new List<FieldData>();

                         // When numberOfFormsPerPage is 0, the condition 1 <= 0 fails at once. No
                         // fields or defaults are added, yet one empty list is still added for
                         // each form.
                         for (int formNo = 1; formNo <= numberOfFormsPerPage; formNo++)
                         {
                             foreach (FieldData field in formData)
                             {
                                 FieldData formItem = field.Clone();
                                 if (formItem.Name.Contains("#")) formItem.Name += formNo;
                                 formFields.Add(formItem);
                             }

                             if (defaultData.Count > 0)
                             {
                                 formFields.AddRange(defaultData);
                             }
                         }

                         output.Add(formFields);
                     }
                 }
                 else
                 {
                     int formNo = 1;
                     List<FieldData> formFields = new List<FieldData>();

                     foreach (List<FieldData> formData in data)
                     {
                         foreach (FieldData field in formData)
                         {
                             FieldData formItem = field.Clone();                            
                             if (formItem.Name.Contains("#")) formItem.Name += formNo;
                             formFields.Add(formItem);
                         }

                         if (defaultData.Count > 0)
                         {
                             var defaultDataFiltered = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                             formFields.AddRange(defaultDataFiltered);
                         }

                         // formNo starts at 1, and 1 >= 0 holds, so this branch runs for every
                         // form. The page is flushed, formNo drops to 0 and goes back to 1, and
                         // the next form starts a fresh page in slot 1.
                         if (formNo >= numberOfFormsPerPage)
                         {
                             output.Add(formFields);
                             formNo = 0;
                             formFields = new List<FieldData>();
                         }
                         formNo++;
                     }

                     // Never true when numberOfFormsPerPage is 0, because every form's page has
                     // already been flushed above.
                     if (formFields.Count > 0)
                     {
                         output.Add(formFields);
                     }
                 }

                 return output;
             }
    }

    /// <summary>
    /// Two-slot template whose code matches the first class apart from RESOURCE_NAME. Its
    /// attributes are listed in a different order, which does not change their meaning.
    /// </summary>
    [FormType("W-2G")]
    [FormYear(2023)]
    [FireFormInterfaces.PrintAttribute("5231_LW2GB-W2G-2023-OUTPUT.pdf")]
    public class Print_5231_LW2GB_W2G_2023_OUTPUT : IPrint
    {
             /// <summary>
             /// Manifest resource name for this template; it must match the embedded resource
             /// exactly, including case.
             /// </summary>
             public const string RESOURCE_NAME = "831ada13-c523-4ed3-9ce6-55bdef04dc92";
             /// <summary>
             /// Two slots, so each packed page takes up to two different forms and each
             /// same-recipient page holds two copies of one form.
             /// </summary>
             public const int FORMS_PER_PAGE = 2;
             /// <summary>
             /// Returns a new list on each call and leaves the input list unchanged.
             /// </summary>
             public List<FireFormInterfaces.Forms2023.IW_2G> ExtractOperableItems(List<object> objects)
             {
                 var form2023Class = typeof(FireFormInterfaces.Forms2023.IW_2G);
                 List<FireFormInterfaces.Forms2023.IW_2G> forms = objects
                     .Where(q => form2023Class.IsAssignableFrom(q.GetType()))
                     .Select(q => (FireFormInterfaces.Forms2023.IW_2G)q)
                     .ToList();

                 return forms;
             }

             /// <summary>
             /// The caller receives a stream positioned at 0, and the temporary file used to build
             /// it is deleted before the method returns.
             /// </summary>
             public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
             {
                 List<FireFormInterfaces.Forms2023.IW_2G> operableForms = ExtractOperableItems(forms);
                 if (operableForms.Count == 0)
                 {
                     throw new Exception("No printable forms found");
                 }

                 List<List<FieldData>> data = new List<List<FieldData>>();
                 foreach (FireFormInterfaces.Forms2023.IW_2G form in operableForms)
                 {
                     FireFormData.Forms2023.W_2G internalForm = form as FireFormData.Forms2023.W_2G;
                     List <FieldData>formData = internalForm.ToFieldData();
                     data.Add(formData);
                 }

                 List<List<FieldData>> fieldsList = FillFormsData(
                     data, 
                     FORMS_PER_PAGE, 
                     parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage, 
                     parameters.DefaultData);
                 
                 // GetExecutingAssembly is the assembly that holds this class, so the template
                 // resource has to live in the same assembly as the class.
                 Assembly assembly = Assembly.GetExecutingAssembly();
                 Stream resource = assembly.GetManifestResourceStream(RESOURCE_NAME);

                 Generate pdf = new Generate(
                     resource, 
                     parameters.IsDraft, 
                     parameters.PrintType == PrintParameters.PrintTypeEnum.Normal);

                 foreach (List<FieldData> pageData in fieldsList)
                 {
                     pdf.ApplyDataToPage(pageData);
                 }

                 var tempFilePath = System.IO.Path.GetTempFileName();

                 pdf.Save(tempFilePath);

                 MemoryStream ms = new MemoryStream(File.ReadAllBytes(tempFilePath));
                 ms.Position = 0;
                 File.Delete(tempFilePath);
                 return ms;
             }              

             public void Print(List<object> forms, PrintParameters parameters)
             {
                 List<FireFormInterfaces.Forms2023.IW_2G> operableForms = ExtractOperableItems(forms);
                 if (operableForms.Count == 0)
                 {
                     throw new Exception("No printable forms found");
                 }

                 List<List<FieldData>> data = new List<List<FieldData>>();
                 foreach (FireFormInterfaces.Forms2023.IW_2G form in operableForms)
                 {
                     FireFormData.Forms2023.W_2G internalForm = form as FireFormData.Forms2023.W_2G;
                     List <FieldData>formData = internalForm.ToFieldData();
                     data.Add(formData);
                 }

                 // Only SameRecipientPerPage selects the copy mode; every other FormKind value
                 // falls through to packing.
                 List<List<FieldData>> fieldsList = FillFormsData(
                     data, 
                     FORMS_PER_PAGE, 
                     parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage, 
                     parameters.DefaultData);
                 
                 Assembly assembly = Assembly.GetExecutingAssembly();
                 Stream resource = assembly.GetManifestResourceStream(RESOURCE_NAME);

                 Generate pdf = new Generate(
                     resource, 
                     parameters.IsDraft, 
                     parameters.PrintType == PrintParameters.PrintTypeEnum.Normal);

                 foreach (List<FieldData> pageData in fieldsList)
                 {
                     pdf.ApplyDataToPage(pageData);
                 }

                 var files = pdf.SaveToFiles();               
                 Render print = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
                 print.PrintPdf();
             }


             /// <summary>
             /// Pages come out in the same order as data. With 2 slots and forms that each have
             /// fields, n forms give n pages in same-recipient mode and (n + 1) / 2 pages in
             /// packing mode; for example, 5 forms give 3 pages.
             /// </summary>
             private List<List<FieldData>> FillFormsData(
                 List<List<FieldData>> data,
                 int numberOfFormsPerPage, 
                 bool sameRecipientPerPage,
                 List<FieldData> defaultData)
             {
                 List<List<FieldData>> output = new List<List<FieldData>>();

                 // Handles the same recipient case.
                 if (sameRecipientPerPage)
                 {
                     foreach (List<FieldData> formData in data)
                     {
                         List<FieldData> formFields = new List<FieldData>();

                         // This formNo is local to the copy loop but follows the same numbering as
                         // the packing branch, so "#" fields get identical suffixes in both modes.
                         for (int formNo = 1; formNo <= numberOfFormsPerPage; formNo++)
                         {
                             foreach (FieldData field in formData)
                             {
                                 FieldData formItem = field.Clone();
                                 if (formItem.Name.Contains("#")) formItem.Name += formNo;
                                 formFields.Add(formItem);
                             }

                             if (defaultData.Count > 0)
                             {
                                 formFields.AddRange(defaultData);
                             }
                         }

                         output.Add(formFields);
                     }
                 }
                 else
                 {
                     int formNo = 1;
                     List<FieldData> formFields = new List<FieldData>();

                     foreach (List<FieldData> formData in data)
                     {
                         foreach (FieldData field in formData)
                         {
                             FieldData formItem = field.Clone();                            
                             if (formItem.Name.Contains("#")) formItem.Name += formNo;
                             formFields.Add(formItem);
                         }

                         if (defaultData.Count > 0)
                         {
                             // The filter is rebuilt for every form because the suffix it matches
                             // changes with the slot.
                             var defaultDataFiltered = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                             formFields.AddRange(defaultDataFiltered);
                         }

                         if (formNo >= numberOfFormsPerPage)
                         {
                             output.Add(formFields);
                             formNo = 0;
                             formFields = new List<FieldData>();
                         }
                         // After a flush this brings formNo from 0 to 1. Otherwise it moves the
                         // next form into the following slot on the same page.
                         formNo++;
                     }

                     if (formFields.Count > 0)
                     {
                         output.Add(formFields);
                     }
                 }

                 return output;
             }
    }

    /// <summary>
    /// Another two-slot template. Only RESOURCE_NAME and the file named in PrintAttribute set it
    /// apart from the other two-slot classes.
    /// </summary>
    [FormType("W-2G")]
    [FormYear(2023)]
    [FireFormInterfaces.PrintAttribute("5232_LW2GC-W2G-2023-OUTPUT.pdf")]
    public class Print_5232_LW2GC_W2G_2023_OUTPUT : IPrint
    {
             /// <summary>
             /// Manifest resource name of this template, looked up with GetManifestResourceStream
             /// in both print methods.
             /// </summary>
             public const string RESOURCE_NAME = "d7ed376b-e8e0-4a36-8595-a3d3fe5c6173";
             /// <summary>
             /// Two forms per page; the page-break check below compares the slot number against
             /// this value.
             /// </summary>
             public const int FORMS_PER_PAGE = 2;
             /// <summary>
             /// Matches by runtime type, so any object implementing IW_2G passes here. The later
             /// cast to W_2G narrows this further.
             /// </summary>
             public List<FireFormInterfaces.Forms2023.IW_2G> ExtractOperableItems(List<object> objects)
             {
                 var form2023Class = typeof(FireFormInterfaces.Forms2023.IW_2G);
                 List<FireFormInterfaces.Forms2023.IW_2G> forms = objects
                     .Where(q => form2023Class.IsAssignableFrom(q.GetType()))
                     .Select(q => (FireFormInterfaces.Forms2023.IW_2G)q)
                     .ToList();

                 return forms;
             }

             /// <summary>
             /// Nothing is written to disk except the temporary file, which is removed once its
             /// bytes are in memory.
             /// </summary>
             public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
             {
                 List<FireFormInterfaces.Forms2023.IW_2G> operableForms = ExtractOperableItems(forms);
                 if (operableForms.Count == 0)
                 {
                     throw new Exception("No printable forms found");
                 }

                 List<List<FieldData>> data = new List<List<FieldData>>();
                 foreach (FireFormInterfaces.Forms2023.IW_2G form in operableForms)
                 {
                     // ToFieldData is called once per form, and FillFormsData later renames the
                     // clones of its fields.
                     FireFormData.Forms2023.W_2G internalForm = form as FireFormData.Forms2023.W_2G;
                     List <FieldData>formData = internalForm.ToFieldData();
                     data.Add(formData);
                 }

                 List<List<FieldData>> fieldsList = FillFormsData(
                     data, 
                     FORMS_PER_PAGE, 
                     parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage, 
                     parameters.DefaultData);
                 
                 // The assembly is looked up again on each call; nothing is cached between calls.
                 Assembly assembly = Assembly.GetExecutingAssembly();
                 Stream resource = assembly.GetManifestResourceStream(RESOURCE_NAME);

                 Generate pdf = new Generate(
                     resource, 
                     parameters.IsDraft, 
                     parameters.PrintType == PrintParameters.PrintTypeEnum.Normal);

                 foreach (List<FieldData> pageData in fieldsList)
                 {
                     pdf.ApplyDataToPage(pageData);
                 }

                 // Save receives the temporary path, and the file is read back in full right
                 // after.
                 var tempFilePath = System.IO.Path.GetTempFileName();

                 pdf.Save(tempFilePath);

                 MemoryStream ms = new MemoryStream(File.ReadAllBytes(tempFilePath));
                 ms.Position = 0;
                 File.Delete(tempFilePath);
                 return ms;
             }              

             /// <summary>
             /// Returns nothing: the outcome is the PrintPdf call on Render, which uses the
             /// pre-printed offsets.
             /// </summary>
             public void Print(List<object> forms, PrintParameters parameters)
             {
                 List<FireFormInterfaces.Forms2023.IW_2G> operableForms = ExtractOperableItems(forms);
                 if (operableForms.Count == 0)
                 {
                     throw new Exception("No printable forms found");
                 }

                 List<List<FieldData>> data = new List<List<FieldData>>();
                 foreach (FireFormInterfaces.Forms2023.IW_2G form in operableForms)
                 {
                     FireFormData.Forms2023.W_2G internalForm = form as FireFormData.Forms2023.W_2G;
                     List <FieldData>formData = internalForm.ToFieldData();
                     data.Add(formData);
                 }

                 List<List<FieldData>> fieldsList = FillFormsData(
                     data, 
                     FORMS_PER_PAGE, 
                     parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage, 
                     parameters.DefaultData);
                 
                 Assembly assembly = Assembly.GetExecutingAssembly();
                 Stream resource = assembly.GetManifestResourceStream(RESOURCE_NAME);

                 Generate pdf = new Generate(
                     resource, 
                     parameters.IsDraft, 
                     parameters.PrintType == PrintParameters.PrintTypeEnum.Normal);

                 foreach (List<FieldData> pageData in fieldsList)
                 {
                     pdf.ApplyDataToPage(pageData);
                 }

                 // SaveToFiles is used here instead of Save, so no temporary file is handled in
                 // this method.
                 var files = pdf.SaveToFiles();               
                 Render print = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
                 print.PrintPdf();
             }


             /// <summary>
             /// The grouping routine shared by both print methods of this class; its output is the
             /// list of pages given to ApplyDataToPage.
             /// </summary>
             private List<List<FieldData>> FillFormsData(
                 List<List<FieldData>> data,
                 int numberOfFormsPerPage, 
                 bool sameRecipientPerPage,
                 List<FieldData> defaultData)
             {
                 List<List<FieldData>> output = new List<List<FieldData>>();

                 // Handles the same recipient case.
                 if (sameRecipientPerPage)
                 {
                     // Each input form is handled on its own and never shares a page with another
                     // form in this mode.
                     foreach (List<FieldData> formData in data)
                     {
                         List<FieldData> formFields = new List<FieldData>();

                         for (int formNo = 1; formNo <= numberOfFormsPerPage; formNo++)
                         {
                             foreach (FieldData field in formData)
                             {
                                 FieldData formItem = field.Clone();
                                 if (formItem.Name.Contains("#")) formItem.Name += formNo;
                                 formFields.Add(formItem);
                             }

                             // The defaults are added without the slot filter used in packing
                             // mode, so every default entry lands on every copy.
                             if (defaultData.Count > 0)
                             {
                                 formFields.AddRange(defaultData);
                             }
                         }

                         output.Add(formFields);
                     }
                 }
                 else
                 {
                     // Slot numbering starts at 1, matching the suffixes used in same-recipient
                     // mode.
                     int formNo = 1;
                     List<FieldData> formFields = new List<FieldData>();

                     foreach (List<FieldData> formData in data)
                     {
                         foreach (FieldData field in formData)
                         {
                             FieldData formItem = field.Clone();                            
                             if (formItem.Name.Contains("#")) formItem.Name += formNo;
                             formFields.Add(formItem);
                         }

                         if (defaultData.Count > 0)
                         {
                             // Defaults are matched against the slot the current form occupies,
                             // not against the form's position in data.
                             var defaultDataFiltered = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                             formFields.AddRange(defaultDataFiltered);
                         }

                         // Reached on every second form when there are 2 slots. The page list is
                         // replaced rather than cleared, so the list already added to output keeps
                         // its fields.
                         if (formNo >= numberOfFormsPerPage)
                         {
                             output.Add(formFields);
                             formNo = 0;
                             formFields = new List<FieldData>();
                         }
                         formNo++;
                     }

                     // Adds the leftover form when the form count is odd. For an even count,
                     // formFields is empty here and no extra page is made.
                     if (formFields.Count > 0)
                     {
                         output.Add(formFields);
                     }
                 }

                 return output;
             }
    }
}
