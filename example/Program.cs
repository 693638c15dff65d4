/*
 * Runs a layout from the command line. It parses the arguments into positional files and
 * PrintParameters, then finds the layout whose PrintAttribute names the first file. It builds one
 * form object per CSV row and either prints the forms or writes the PDF to the third file. The
 * exit code is 2 for too few arguments, 1 for any exception (its message goes to stderr) and 0 for
 * success.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using FireFormInterfaces;

// Does the host's part: finds the layout by its attributes, builds the host's form objects from a
// CSV file, fills PrintParameters and calls PrintToPDF (writing the PDF) or Print.
if (args.Length < 2)
{
    Console.Error.WriteLine("usage: example <template file name> <forms.csv> [<out.pdf>] [--kind FORMKIND] [--type PRINTTYPE] [--draft] [--default NAME=VALUE]... [--print [--offset X,Y] [--size-offset W,H]]");
    return 2;
}
try
{
    var files = new List<string>();
    var parameters = new PrintParameters();
    var print = false;
    // Options that take a value read it with ++i, so the value is never taken as a file. A missing
    // value throws and exits with 1. Any other argument, including an unknown option, becomes the
    // next positional file.
    for (int i = 0; i < args.Length; i++)
    {
        switch (args[i])
        {
            case "--kind": parameters.FormKind = Enum.Parse<PrintParameters.FormKindEnum>(args[++i]); break;
            case "--type": parameters.PrintType = Enum.Parse<PrintParameters.PrintTypeEnum>(args[++i]); break;
            case "--draft": parameters.IsDraft = true; break;
            case "--default":
                // Only the first '=' splits, so "A=B=C" gives the name A and the value "B=C". Text
                // without '=' throws on pair[1].
                var pair = args[++i].Split('=', 2);
                parameters.DefaultData.Add(new FieldData { Name = pair[0], Value = pair[1] });
                break;
            case "--print": print = true; break;
            case "--offset":
                // Numbers reads "18,-9" with invariant culture, giving the point (18, -9).
                var offset = Numbers(args[++i]);
                parameters.PrePrintedOffset = new PointF(offset[0], offset[1]);
                break;
            case "--size-offset":
                var size = Numbers(args[++i]);
                parameters.PrePrintedSizeOffset = new SizeF(size[0], size[1]);
                break;
            default: files.Add(args[i]); break;
        }
    }

    var layout = typeof(LanviLor.Generate).Assembly.GetTypes()
        .FirstOrDefault(t => t.GetCustomAttribute<PrintAttribute>()?.FileName == files[0])
        ?? throw new Exception("No layout prints " + files[0]);
    // The form class name comes from the form type: "1099-G" becomes "_1099_G", with the
    // underscore added because it starts with a digit, and "W-2G" becomes "W_2G".
    var formType = layout.GetCustomAttribute<FormTypeAttribute>().FormType.Replace('-', '_');
    var formClass = typeof(FireFormData.Forms2023.Form2023).Assembly
        .GetType("FireFormData.Forms2023." + (char.IsDigit(formType[0]) ? "_" : "") + formType);

    // Blank lines are dropped and the first remaining line is the header. Fields are split on
    // every comma with no quoting.
    var lines = File.ReadAllLines(files[1]).Where(l => l.Trim().Length > 0).ToList();
    var header = lines[0].Split(',');
    var forms = new List<object>();
    foreach (var line in lines.Skip(1))
    {
        var form = Activator.CreateInstance(formClass);
        var values = line.Split(',');
        // Columns past the shorter of the header and the row are ignored. A header that names no
        // property makes GetProperty return null, and the call throws.
        for (int c = 0; c < header.Length && c < values.Length; c++)
        {
            formClass.GetProperty(header[c].Trim()).SetValue(form, values[c].Trim());
        }
        forms.Add(form);
    }

    var printer = (IPrint)Activator.CreateInstance(layout);
    if (print)
    {
        printer.Print(forms, parameters);
        Console.WriteLine("Sent " + layout.Name + " to the printer");
    }
    else
    {
        // The PDF branch needs a third file argument. Without it, files[2] throws and the program
        // exits with 1.
        using (var pdf = printer.PrintToPDF(forms, parameters))
        using (var output = File.Create(files[2]))
        {
            pdf.CopyTo(output);
        }
        Console.WriteLine("Wrote " + files[2] + " with " + layout.Name);
    }
    return 0;
}
catch (Exception e)
{
    Console.Error.WriteLine(e.Message);
    return 1;
}

static float[] Numbers(string text)
{
    return text.Split(',').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
}
