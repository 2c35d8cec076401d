/*
 * Checks pdfcmd end to end: each test writes input PDFs with MakePdf, calls Run with key=value
 * arguments, then asserts on the exit code, the captured console text and the page widths that
 * Widths reads back. A list of widths shows which source pages landed in an output and in what
 * order. xunit builds a new instance for each test, so every test gets its own temp folder from
 * the field initializer, and Dispose removes it.
 */
using System;
using System.IO;
using System.Reflection;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace PdfCmd.Tests
{
    /// <summary>
    /// Runs pdfcmd through its own entry point on PDFs made in a temp folder. The console is
    /// process-wide, so all tests stay in this one class, whose tests xunit runs one at a time.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        private readonly Assembly program = typeof(PdfCmd.CommandLine.Parser).Assembly;
        private readonly string folder = Directory.CreateTempSubdirectory("pdfcmd-").FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // Pages are told apart by their widths in points
        private string MakePdf(string name, params int[] widths)
        {
            PdfDocument document = new PdfDocument();
            foreach (int width in widths)
                document.AddPage().Width = XUnit.FromPoint(width);
            string path = Path.Combine(folder, name);
            document.Save(path);
            return path;
        }

        private static int[] Widths(string path)
        {
            PdfDocument document = PdfReader.Open(path, PdfDocumentOpenMode.Import);
            int[] widths = new int[document.PageCount];
            for (int i = 0; i < widths.Length; i++)
                widths[i] = (int)document.Pages[i].Width.Point;
            return widths;
        }

        // Returns the exit code and the console output of the program's entry point
        private (int Code, string Output) Run(params string[] args)
        {
            // The real writer is kept, and the finally block puts it back even when Invoke throws,
            // so a failing test leaves no later test writing into this StringWriter.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Tuple parts are evaluated left to right, so the output is read only after Main
                // returns; args sits inside an object array so that it arrives as Main's single
                // parameter.
                return ((int)program.EntryPoint.Invoke(null, new object[] { args }), output.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void NoArgumentsShowsHeaderAndUsage()
        {
            var result = Run();
            Assert.Equal(0, result.Code);
            string product = program.GetCustomAttribute<AssemblyProductAttribute>().Product;
            Assert.StartsWith(String.Format("{0} {1} - ", product, program.GetName().Version), result.Output);
            Assert.Contains("Experimental edition", result.Output);
            Assert.Contains("USAGE:", result.Output);
        }

        [Fact]
        public void MergeJoinsThePagesInTheOrderGiven()
        {
            string a = MakePdf("A.pdf", 100);
            string b = MakePdf("B.pdf", 200, 300);
            string merged = Path.Combine(folder, "merged.pdf");
            // Input files are separated by '|'; B before A means the expected widths are 200, 300
            // and then 100.
            var result = Run("command=merge", "output=" + merged, "input=" + b + "|" + a);
            Assert.Equal(0, result.Code);
            Assert.Contains("Success!", result.Output);
            Assert.Equal(new[] { 200, 300, 100 }, Widths(merged));
        }

        [Fact]
        public void SplitWritesAFileForEachPageOfTheRange()
        {
            string input = MakePdf("in.pdf", 100, 200, 300);
            // Each page's number replaces <pageno>; with no firstpage the range begins at page 1,
            // so lastpage=2 gives two files and no page-3.pdf.
            var result = Run("command=split", "input=" + input, "output=" + Path.Combine(folder, "page-<pageno>.pdf"), "lastpage=2");
            Assert.Equal(0, result.Code);
            Assert.Contains("Pages saved: 2", result.Output);
            Assert.Equal(new[] { 100 }, Widths(Path.Combine(folder, "page-1.pdf")));
            Assert.Equal(new[] { 200 }, Widths(Path.Combine(folder, "page-2.pdf")));
            Assert.False(File.Exists(Path.Combine(folder, "page-3.pdf")));
        }

        [Fact]
        public void PrintPdfQueuesThePagesOfTheRange()
        {
            string input = MakePdf("in.pdf", 100, 200, 300);
            // The temp folder's unique name serves as the printer name, so its queue folder under
            // temp/printers can't collide with other runs; the finally block deletes that folder
            // even if an assertion fails.
            string printer = Path.GetFileName(folder);
            string queue = Path.Combine(Path.GetTempPath(), "printers", printer);
            try
            {
                // firstpage=2 without lastpage should queue pages 2 through 3, widths 200 and 300.
                var result = Run("command=printpdf", "input=" + input, "printer=" + printer, "docname=job", "firstpage=2");
                Assert.Equal(0, result.Code);
                Assert.Equal(new[] { 200, 300 }, Widths(Path.Combine(queue, "job.pdf")));
            }
            finally
            {
                if (Directory.Exists(queue))
                    Directory.Delete(queue, true);
            }
        }

        /// <summary>
        /// Each row gives an expected message fragment, then the arguments; a.pdf never exists, so
        /// those rows expect argument checks to fail before any file is read.
        /// </summary>
        [Theory]
        [InlineData("Unknown action: ", "input=a.pdf")]
        [InlineData("Unknown action: copy", "command=copy")]
        [InlineData("Key: command", "command=merge", "Command=split")]
        [InlineData("specify the output parameter for the PDF merge", "command=merge", "input=a.pdf")]
        [InlineData("specify the output parameter for the PDF split", "command=split", "input=a.pdf")]
        [InlineData("'missing.pdf' does not exist", "command=merge", "output=m.pdf", "input=missing.pdf")]
        [InlineData("Invalid Timeout parameter was specified 'soon'", "command=split", "input=a.pdf", "timeout=soon")]
        [InlineData("The bpp value is invalid '08'", "command=printpdf", "input=a.pdf", "bpp=08")]
        public void MistakesEndInAnError(string message, params string[] args)
        {
            var result = Run(args);
            Assert.Equal(1, result.Code);
            Assert.Contains("ERROR: ", result.Output);
            Assert.Contains(message, result.Output);
        }
    }
}
