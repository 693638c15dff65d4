/*
 * End-to-end tests of Print that read back what the printer wrote. PrintedJob records the files
 * already in the output folder, runs the print action, then polls for a file that was not there
 * before and parses it. One test checks that five forms split into pages of three and two. The
 * other prints one form plain and then with offsets, and compares where words land.
 */
using System.Drawing;
using FireFormInterfaces;
using Xunit;

namespace LanviLorForms2023.Tests
{
    /// <summary>
    /// Print goes to the default printer, the cups-pdf printer that scripts/setup-printer.sh makes,
    /// which writes each job as a PDF in $HOME/PDF. The tests run one after the other.
    /// </summary>
    public class PrintJobTests
    {
        private static readonly string Printed = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");

        private static List<List<(string Text, double X, double Y)>> PrintedJob(Action print)
        {
            var before = Directory.Exists(Printed) ? Directory.GetFiles(Printed).ToHashSet() : new HashSet<string>();
            print();
            // Polls every 500 ms for up to 90 seconds. A file that fails to parse is retried on
            // the next pass.
            var deadline = DateTime.Now.AddSeconds(90);
            while (DateTime.Now < deadline)
            {
                Thread.Sleep(500);
                // Any new file counts as the job. This is why these tests must not overlap with
                // other printing.
                var job = Directory.Exists(Printed) ? Directory.GetFiles(Printed).FirstOrDefault(f => !before.Contains(f)) : null;
                if (job == null)
                {
                    continue;
                }
                try
                {
                    return Host.Pages(File.ReadAllBytes(job));
                }
                catch (Exception)
                {
                    // The printer is still writing the file.
                }
            }
            throw new TimeoutException("The printer wrote no job to " + Printed);
        }

        [Fact]
        public void PrintSendsTheLayoutsPagesToThePrinter()
        {
            var layout = Host.Layout("5157_LGB-1099G-2023-OUTPUT.pdf");

            var pages = PrintedJob(() => layout.Print(Host.Forms(layout.GetType()), new PrintParameters()));

            Assert.Equal(2, pages.Count);
            // A word counts as a first name only when some full name starts with that word plus a
            // space, which excludes surnames.
            Assert.Equal(new[] { "Ada", "Alan", "Grace" }, pages[0].Where(w => Host.Names.Any(n => n.StartsWith(w.Text + " "))).Select(w => w.Text));
            Assert.Equal(new[] { "Edsger", "Barbara" }, pages[1].Where(w => Host.Names.Any(n => n.StartsWith(w.Text + " "))).Select(w => w.Text));
        }

        [Fact]
        public void TheOffsetsMoveAndStretchThePrintedContent()
        {
            var layout = Host.Layout("5158_LGC-1099G-2023-FrVwng.pdf");
            var forms = Host.Forms(layout.GetType(), 1);

            var plain = PrintedJob(() => layout.Print(forms, new PrintParameters()))[0];
            var moved = PrintedJob(() => layout.Print(forms, new PrintParameters
            {
                PrePrintedOffset = new PointF(18, -9),
                PrePrintedSizeOffset = new SizeF(61.2f, -79.2f),
            }))[0];

            // Letter is 612 x 792 points, so the size offset stretches by 1.1 across and 0.9 down.
            foreach (var text in new[] { "5158_LGC-1099G-2023-FrVwng.pdf", "Ada" })
            {
                var before = plain.Single(w => w.Text == text);
                var after = moved.Single(w => w.Text == text);
                // A word at (100, 700) in the plain print is expected near (128, 621), within 1.5
                // points on each axis.
                Assert.InRange(after.X, before.X * 1.1 + 18 - 1.5, before.X * 1.1 + 18 + 1.5);
                Assert.InRange(after.Y, before.Y * 0.9 - 9 - 1.5, before.Y * 0.9 - 9 + 1.5);
            }
        }
    }
}
