// Stand-in for the PDF printer's own API, which ships with a Windows printer driver and can't be had
// here. Merge and Split do the real work with PDFsharp. PrintPdf stands for a printer, which is a
// device: it writes the job as a PDF into a queue folder, printers/<printer name> under the system
// temp folder.
using System;
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace bioPDF.PdfWriter
{
    public static class PdfUtil
    {
        public const string DefaultPrinterName = "PDF Printer";

        // The stand-in printer that receives jobs for PrinterSelection.UseDefault
        private const string DEFAULT_QUEUE_PRINTER = "Default Printer";

        public enum PrinterSelection
        {
            UseDefault,
            Specific
        }

        public static void Merge(string[] inputs, string output, string printerName, int timeout)
        {
            PdfDocument merged = new PdfDocument();
            foreach (string input in inputs)
            {
                PdfDocument document = PdfReader.Open(input, PdfDocumentOpenMode.Import);
                AddPages(merged, document, 1, document.PageCount);
            }
            merged.Save(output);
        }

        public static int Split(string input, string output, int firstPage, int lastPage, string printerName, int timeout)
        {
            if (String.IsNullOrEmpty(output))
                throw new Exception("You must specify the output parameter for the PDF split operation.");

            PdfDocument document = Open(input, ref firstPage, ref lastPage);
            int count = 0;
            for (int page = firstPage; page <= lastPage; page++)
            {
                PdfDocument single = new PdfDocument();
                AddPages(single, document, page, page);
                single.Save(output.Replace("<pageno>", page.ToString()));
                count++;
            }
            return count;
        }

        public static void PrintPdf(string input, PrinterSelection selectedPrinter, string printerName, string pdfPrinterName,
            bool monochrome, int bpp, string docName, int maxDpi, bool scaleToFit, int firstPage, int lastPage, int timeout)
        {
            PdfDocument document = Open(input, ref firstPage, ref lastPage);
            PdfDocument job = new PdfDocument();
            AddPages(job, document, firstPage, lastPage);

            if (selectedPrinter == PrinterSelection.UseDefault)
                printerName = DEFAULT_QUEUE_PRINTER;
            string queue = Path.Combine(Path.GetTempPath(), "printers", printerName);
            Directory.CreateDirectory(queue);
            job.Save(Path.Combine(queue, docName + ".pdf"));

            Console.WriteLine(String.Format("Printer '{0}' received '{1}' (bpp {2}, maxdpi {3}, scaletofit {4}, monochrome {5})",
                printerName, docName, bpp, maxDpi, scaleToFit, monochrome));
        }

        // Opens input for import; a page number of 0 stands for the first resp. the last page
        private static PdfDocument Open(string input, ref int firstPage, ref int lastPage)
        {
            PdfDocument document = PdfReader.Open(input, PdfDocumentOpenMode.Import);
            if (firstPage == 0)
                firstPage = 1;
            if (lastPage == 0)
                lastPage = document.PageCount;
            return document;
        }

        // Adds pages firstPage..lastPage (1-based) of source to target
        private static void AddPages(PdfDocument target, PdfDocument source, int firstPage, int lastPage)
        {
            for (int page = firstPage; page <= lastPage; page++)
                target.AddPage(source.Pages[page - 1]);
        }
    }
}
