/*
 * Tests of PrintToPDF across every registered layout, followed by single-layout cases. The first
 * checks cover the layout count and year. Then, for each layout, five forms must give the expected
 * page count, with the template name first on every page and each first name appearing once on its
 * page, below the form before it. The remaining tests cover repeated slots, backers, slot-numbered
 * defaults, mixed input lists, the no-forms error, the draft stamp, and in-memory against
 * file-backed pages.
 */
using System.Reflection;
using FireFormData.Forms2023;
using FireFormInterfaces;
using Xunit;

namespace LanviLorForms2023.Tests
{
    public class PrintToPdfTests
    {
        /// <summary>
        /// One theory case per layout, keyed by the template file name.
        /// </summary>
        public static IEnumerable<object[]> AllLayouts()
        {
            return Host.Layouts().Select(t => new object[] { t.GetCustomAttribute<PrintAttribute>().FileName });
        }

        [Fact]
        public void EveryLayoutIsRegisteredFor2023()
        {
            var layouts = Host.Layouts().ToList();
            Assert.Equal(49, layouts.Count);
            Assert.All(layouts, t => Assert.Equal(2023, t.GetCustomAttribute<FormYearAttribute>().Year));
        }

        [Theory]
        [MemberData(nameof(AllLayouts))]
        public void PrintToPdfPacksTheFormsIntoItsOwnTemplate(string template)
        {
            var layout = Host.Layout(template);
            var perPage = Host.FormsPerPage(layout.GetType());

            var pages = Host.Pages(layout.PrintToPDF(Host.Forms(layout.GetType()), new PrintParameters()));

            // This is the ceiling of 5 / perPage. For example, perPage 3 gives (5 + 2) / 3 = 2
            // pages and perPage 2 gives 3. A perPage of 0 means five pages with no names printed
            // on them.
            Assert.Equal(perPage == 0 ? 5 : (5 + perPage - 1) / perPage, pages.Count);
            Assert.All(pages, p => Assert.StartsWith(template, Host.Text(p)));
            for (int i = 0; i < 5; i++)
            {
                var first = Host.Names[i].Split(' ')[0];
                var onPage = pages.Select(p => p.Where(w => w.Text == first).ToList()).ToList();
                if (perPage == 0)
                {
                    Assert.All(onPage, Assert.Empty);
                    continue;
                }
                // Form i belongs on page i / perPage, so with perPage 3 the form at i = 4 is on
                // page 1. The sum check rules out the name appearing on any other page as well.
                Assert.Single(onPage[i / perPage]);
                Assert.Equal(1, onPage.Sum(p => p.Count));
                if (i % perPage > 0)
                {
                    // Slots are stacked top to bottom, so each form sits below the one before it.
                    var before = pages[i / perPage].Single(w => w.Text == Host.Names[i - 1].Split(' ')[0]);
                    Assert.True(onPage[i / perPage][0].Y < before.Y);
                }
            }
        }

        [Fact]
        public void TheLayoutsSameRecipientKindRepeatsEachFormInEverySlot()
        {
            // With Copy, this layout gives each form its own page. Three distinct heights for the
            // form's first name show that it fills three slots.
            var layout = Host.Layout("5166_LPA-1099PATR-2023-OUTPUT.pdf");

            var pages = Host.Pages(layout.PrintToPDF(Host.Forms(layout.GetType()),
                new PrintParameters { FormKind = PrintParameters.FormKindEnum.Copy }));

            Assert.Equal(5, pages.Count);
            for (int i = 0; i < 5; i++)
            {
                var copies = pages[i].Where(w => w.Text == Host.Names[i].Split(' ')[0]).ToList();
                Assert.Equal(3, copies.Select(w => w.Y).Distinct().Count());
            }
        }

        [Theory]
        [InlineData("5148_LAC-1099A-2023-Backer.pdf", PrintParameters.FormKindEnum.FederalReturn)]
        [InlineData("5147_LAB-1099A-2023-Backer.pdf", PrintParameters.FormKindEnum.SameRecipientPerPage)]
        public void ABackerInItsSameRecipientKindFillsEachFormsPage(string template, PrintParameters.FormKindEnum kind)
        {
            var layout = Host.Layout(template);

            // Each backer is run in its own kind, and every form must land on its own page exactly
            // once.
            var pages = Host.Pages(layout.PrintToPDF(Host.Forms(layout.GetType()), new PrintParameters { FormKind = kind }));

            Assert.Equal(5, pages.Count);
            for (int i = 0; i < 5; i++)
                Assert.Single(pages[i], w => w.Text == Host.Names[i].Split(' ')[0]);
        }

        [Fact]
        public void DefaultsGoOnlyToTheSlotTheyNameWhenPacking()
        {
            var layout = Host.Layout("5157_LGB-1099G-2023-OUTPUT.pdf");
            var parameters = new PrintParameters();
            // Defaults are named with a slot number. Slot 1 is filled on both pages, while slot 3
            // is filled only on the first page, which holds three forms.
            parameters.DefaultData.Add(new FieldData { Name = "PayerName#1", Value = "Zeta" });
            parameters.DefaultData.Add(new FieldData { Name = "PayerName#3", Value = "Omega" });

            var pages = Host.Pages(layout.PrintToPDF(Host.Forms(layout.GetType()), parameters));

            Assert.Equal(2, pages.Count);
            Assert.Equal(2, pages[0].Count(w => w.Text == "Zeta" || w.Text == "Omega"));
            // The larger Y means Zeta sits higher, in slot 1 above slot 3.
            Assert.True(pages[0].Single(w => w.Text == "Zeta").Y > pages[0].Single(w => w.Text == "Omega").Y);
            // The last page holds two forms, so slot 3 and its default stay empty.
            Assert.Single(pages[1], w => w.Text == "Zeta");
            Assert.DoesNotContain(pages[1], w => w.Text == "Omega");
        }

        [Fact]
        public void AMixedListKeepsOnlyTheLayoutsFormType()
        {
            var layout = Host.Layout("5157_LGB-1099G-2023-OUTPUT.pdf");
            // Only the two _1099_G forms are kept, so they fit on one page. The string and the
            // other form types are dropped.
            var forms = new List<object>
            {
                new W_2G { RecipientName = "Wrong" },
                new _1099_G { RecipientName = "Ada" },
                "not a form",
                new _1099_A { RecipientName = "Wrong" },
                new _1099_G { RecipientName = "Alan" },
            };

            var pages = Host.Pages(layout.PrintToPDF(forms, new PrintParameters()));

            Assert.Single(pages);
            Assert.True(pages[0].Single(w => w.Text == "Ada").Y > pages[0].Single(w => w.Text == "Alan").Y);
            Assert.DoesNotContain(pages[0], w => w.Text == "Wrong");
        }

        [Fact]
        public void NoPrintableFormsIsAnError()
        {
            var layout = Host.Layout("5146_LAA-1099A-2023-OUTPUT.pdf");

            // Assert.Throws needs exactly Exception, not a subclass. An empty list, a form of
            // another type, and Print must all fail with this message.
            Assert.Equal("No printable forms found",
                Assert.Throws<Exception>(() => layout.PrintToPDF(new List<object>(), new PrintParameters())).Message);
            Assert.Equal("No printable forms found",
                Assert.Throws<Exception>(() => layout.PrintToPDF(new List<object> { new _1099_G() }, new PrintParameters())).Message);
            Assert.Equal("No printable forms found",
                Assert.Throws<Exception>(() => layout.Print(new List<object> { new W_2C() }, new PrintParameters())).Message);
        }

        [Fact]
        public void DraftStampsEveryPage()
        {
            var layout = Host.Layout("5233_LW2GD-W2G-2023-OUTPUT.pdf");
            var forms = Host.Forms(layout.GetType(), 3);

            // Three forms make two pages on this layout, and every page must contain the stamp.
            var draft = Letters(layout.PrintToPDF(forms, new PrintParameters { IsDraft = true }));
            var final = Letters(layout.PrintToPDF(forms, new PrintParameters()));

            Assert.Equal(2, draft.Count);
            Assert.All(draft, p => Assert.Contains("DRAFT", p));
            Assert.All(final, p => Assert.DoesNotContain("DRAFT", p));
        }

        // The stamp is set at an angle, which word extraction splits into single letters.
        private static List<string> Letters(Stream pdf)
        {
            // The cast requires PrintToPDF to return a MemoryStream. Any other stream type throws.
            using (var document = UglyToad.PdfPig.PdfDocument.Open(((MemoryStream)pdf).ToArray()))
            {
                return document.GetPages().Select(p => string.Concat(p.Letters.Select(l => l.Value))).ToList();
            }
        }

        [Fact]
        public void PagesKeptInMemoryOrInFilesGiveTheSameDocument()
        {
            // This layout keeps its pages in memory only for the DrawText print type.
            var layout = Host.Layout("5158_LGC-1099G-2023-OUTPUT.pdf");
            var forms = Host.Forms(layout.GetType());

            // DrawText keeps pages in memory and Normal keeps them in files, yet both runs must
            // give the same text on every page. Liskov, the fifth form, falls on page two.
            var inMemory = Host.Pages(layout.PrintToPDF(forms, new PrintParameters { PrintType = PrintParameters.PrintTypeEnum.DrawText }));
            var inFiles = Host.Pages(layout.PrintToPDF(forms, new PrintParameters { PrintType = PrintParameters.PrintTypeEnum.Normal }));

            Assert.Equal(inFiles.Select(Host.Text), inMemory.Select(Host.Text));
            Assert.Contains("Liskov", Host.Text(inMemory[1]));
        }
    }
}
