// Stand-in for the host program's FireFormInterfaces assembly: the host is not available on
// these machines, so this holds only the members that the layouts and the example host call.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace FireFormInterfaces
{
    public interface IPrint
    {
        Stream PrintToPDF(List<object> forms, PrintParameters parameters);
        void Print(List<object> forms, PrintParameters parameters);
    }

    // FormKind is 0, no kind, until the host sets it.
    public class PrintParameters
    {
        public enum FormKindEnum { Copy = 1, FederalReturn, Original, Recipient, SameRecipient, SameRecipientPerPage, SeperateForAddress, Single, SingleRecipientMultiplePages }

        public enum PrintTypeEnum { AO_PDF, Browser, DrawText, Electronic, Fill, FillOnly, HighDPI, Interactive, Normal, Repeat8AndCutHalf, Scan, WithText }

        public FormKindEnum FormKind { get; set; }
        public PrintTypeEnum PrintType { get; set; }
        public bool IsDraft { get; set; }
        public List<FieldData> DefaultData { get; set; } = new List<FieldData>();
        public PointF PrePrintedOffset { get; set; }
        public SizeF PrePrintedSizeOffset { get; set; }
    }

    public class FieldData
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public FieldData Clone()
        {
            return new FieldData { Name = Name, Value = Value };
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class FormTypeAttribute : Attribute
    {
        public FormTypeAttribute(string formType) { FormType = formType; }
        public string FormType { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class FormYearAttribute : Attribute
    {
        public FormYearAttribute(int year) { Year = year; }
        public int Year { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PrintAttribute : Attribute
    {
        public PrintAttribute(string fileName) { FileName = fileName; }
        public string FileName { get; }
    }

    public static class FormYear
    {
        public const int Year_2023 = 2023;
    }
}
