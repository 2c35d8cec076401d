/*
 * Runs as a console tool that reads key=value arguments, picks a PDF operation from the command
 * option and hands checked settings to PdfUtil. Run prints a header, parses the arguments
 * case-insensitively through Parser, and sends control to Merge, PrintPdf or Split. Each of those
 * reads its options, falls back to defaults for missing ones, and throws on values it cannot use.
 * Run catches every exception from parsing, checking or PdfUtil, prints it in red and returns exit
 * code 1. On success it prints in green and returns 0. Timeouts are given in seconds on the
 * command line and passed on in milliseconds.
 */
using System;
using System.Text;
using bioPDF.PdfWriter;
using PdfCmd.CommandLine;
using Helpers;
using System.IO;

namespace PdfCmd
{
    class Program
    {
        //Command line option values
        private const int DEFAULT_TIMEOUT  = 60;  //seconds
        /// <summary>
        /// PrintPdf uses this value when maxdpi is absent. The usage text prints DEFAULT_TIMEOUT,
        /// so changing that constant also changes the documented default.
        /// </summary>
        private const int DEFAULT_MAXDPI   = 300;

        /// <summary>
        /// Run's result becomes the process exit code: 0 for success or for the usage screen, and 1
        /// for any error.
        /// </summary>
        static int Main(string[] args)
        {
            return Run(args);
        }

        static int Run(string[] args)
        {
            try
            {
                // The header is written in white and the colour is reset to gray, so later output
                // keeps the normal colour.
                Console.ForegroundColor = ConsoleColor.White;
                Console.WriteLine(Header());
                Console.ForegroundColor = ConsoleColor.Gray;

                // With no arguments only the usage text is shown, and this still counts as success
                // with exit code 0.
                if (args.Length == 0)
                {
                    Usage();
                    return 0;
                }

                // Parsing case-insensitively lower-cases every option name, which is why all
                // lookups below use lowercase keys such as "command" and "input". Values keep
                // their case.
                CommandLineDictionary cmd = Parser.Parse(args, false);

                string action = null;
                // The command value is lower-cased as well, so command=Merge and command=merge
                // both select the merge branch.
                if (cmd.ContainsKey("command"))
                    action = cmd["command"].ToLowerInvariant();

                // A missing command leaves action null, which falls to the default branch.
                // String.Format renders null as empty text, so the message reads "Unknown action:
                // ".
                switch (action)
                {
                    case "printpdf":
                        PrintPdf(cmd);
                        break;
                    case "merge":
                        Merge(cmd);
                        break;
                    case "split":
                        Split(cmd);
                        break;
                    default:
                        throw new Exception(String.Format("Unknown action: {0}", action));
                }

                //Show success
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("Success!");
                Console.ForegroundColor = ConsoleColor.Gray;

                return 0; //Success
            }
            catch (Exception ex)
            {
                // Errors from all branches end here, including a duplicate option from Parse and
                // failures inside PdfUtil. Only the exception message is shown.
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(String.Format("ERROR: {0}", ex.Message));
                Console.ForegroundColor = ConsoleColor.Gray;

                return 1; //Failure
            }
        }

        /// <summary>
        /// Checks the output name and the pipe-separated input list, turns each input into a full
        /// path, and calls PdfUtil.Merge with the chosen PDF printer and timeout.
        /// </summary>
        static void Merge(CommandLineDictionary cmd)
        {
            string output = null;
            if (cmd.ContainsKey("output"))
                output = cmd["output"];

            //Validate
            if (String.IsNullOrEmpty(output))
                throw new Exception("You must specify the output parameter for the PDF merge operation.");

            // Output is checked before input, so a command that lacks both reports the missing
            // output first.
            if (!cmd.ContainsKey("input"))
                throw new Exception("No input parameters were specified in merge operation. What do you want to merge?");

            // Inputs are split on '|', so "A.pdf|B.pdf" gives two entries. An empty input= value
            // gives a single empty name, which fails the existence check below.
            string[] inputs = cmd["input"].Split('|');

            //Validate and get full file names
            for (int i=0; i<inputs.Length; i++)
            {
                string filename = inputs[i];
                // Files are checked in order, and the first missing one stops the merge before
                // PdfUtil is called.
                if (!File.Exists(filename))
                    throw new Exception(String.Format("The input file '{0}' does not exist. Unable to perform merge operation.", filename));

                //Use full names
                inputs[i] = Path.GetFullPath(filename);
            }
            
            //Load printer
            string printerName = PdfUtil.DefaultPrinterName;
            // pdfprinter replaces PdfUtil.DefaultPrinterName. An empty pdfprinter= value is passed
            // on as an empty string.
            if (cmd.ContainsKey("pdfprinter"))
                printerName = cmd["pdfprinter"];

            //Timeout
            int timeout = DEFAULT_TIMEOUT;
            // The timeout is read in seconds and multiplied by 1000 at the call, so timeout=90
            // reaches PdfUtil.Merge as 90000.
            if (cmd.ContainsKey("timeout"))
            {
                string s_timeout = cmd["timeout"];
                // TryParse accepts signed integers, so a value such as "-5" passes this check
                // unchanged.
                if (!int.TryParse(s_timeout, out timeout))
                    throw new Exception(String.Format("Invalid Timeout parameter was specified '{0}'. The value must be a valid integer.", s_timeout));
            }

            //Merge
            PdfUtil.Merge(inputs, output, printerName, timeout * 1000);
        }

        /// <summary>
        /// Collects the print settings, using a default for each option that is absent. It rejects
        /// malformed numbers and choices, then makes a single PdfUtil.PrintPdf call.
        /// </summary>
        static void PrintPdf(CommandLineDictionary cmd)
        {
            //
            //Retrieve command line parameters
            //
            string input = null;
            // input is the only required option here. Unlike in Merge, the file's existence is not
            // checked before the call.
            if (cmd.ContainsKey("input"))
                input = cmd["input"];
            else
                throw new Exception("You must specify the PDF document to print using the input parameter.");

            string printerName = null;
            // printer names the device that receives the job and is separate from pdfprinter. If
            // it is absent or empty (printer=), UseDefault is selected and printerName is passed
            // on as null or empty.
            if (cmd.ContainsKey("printer"))
                printerName = cmd["printer"];

            PdfUtil.PrinterSelection selectedPrinter;
            if (String.IsNullOrEmpty(printerName))
                selectedPrinter = PdfUtil.PrinterSelection.UseDefault;
            else
                selectedPrinter = PdfUtil.PrinterSelection.Specific;

            string pdfPrinterName = PdfUtil.DefaultPrinterName;
            if (cmd.ContainsKey("pdfprinter"))
                pdfPrinterName = cmd["pdfprinter"];
            
            bool monochrome = false;

            // bpp defaults to 24 when the option is absent.
            int bpp = 24;
            if (cmd.ContainsKey("bpp"))
            {
                string s_bpp = cmd["bpp"];
                // Only the exact strings 1, 4, 8 and 24 match. Values such as " 24" or "024" fall
                // through to the error.
                switch (s_bpp)
                {
                    case "1":
                        bpp = 1;
                        break;
                    case "4":
                        bpp = 4;
                        break;
                    case "8":
                        bpp = 8;
                        break;
                    case "24":
                        bpp = 24;
                        break;
                    default:
                        throw new Exception(String.Format("The bpp value is invalid '{0}'. Valid values are 1, 4, 8, and 24.", s_bpp));
                }
            }

            // The queue document name defaults to the product name read from the assembly
            // attributes.
            string docName = GetDefaultDocumentName();
            if (cmd.ContainsKey("docname"))
                docName = cmd["docname"];

            int maxDpi = DEFAULT_MAXDPI;
            if (cmd.ContainsKey("maxdpi"))
            {
                string s_maxDpi = cmd["maxdpi"];
                // maxdpi is parsed as an integer with no range check here, so 0 or a negative
                // value reaches PdfUtil as given.
                if (!int.TryParse(s_maxDpi, out maxDpi))
                    throw new Exception(String.Format("Invalid resolution was specified in maxdpi parameter '{0}'. The value must be a valid integer.", s_maxDpi));
            }

            bool scaleToFit = true;
            if (cmd.ContainsKey("scaletofit"))
            {
                string s_scaleToFit = cmd["scaletofit"];
                // The comparison ignores letter case, so "YES" and "No" are accepted. Any other
                // text throws.
                switch (s_scaleToFit.ToLower())
                {
                    case "yes":
                        scaleToFit = true;
                        break;
                    case "no":
                        scaleToFit = false;
                        break;
                    default:
                        throw new Exception(String.Format("ScaleToFit value is invalid '{0}'. Valid values are yes, no.", s_scaleToFit));
                }
            }

            // When firstpage or lastpage is absent, 0 is passed on. The usage text describes that
            // case as the first or last page of the document.
            int firstPage = 0;
            if (cmd.ContainsKey("firstpage"))
            {
                string s_firstPage = cmd["firstpage"];
                if (!int.TryParse(s_firstPage, out firstPage))
                    throw new Exception(String.Format("Invalid FirstPage parameter was specified '{0}'. The value must be a valid integer.", s_firstPage));
            }

            int lastPage = 0;
            if (cmd.ContainsKey("lastpage"))
            {
                string s_lastPage = cmd["lastpage"];
                if (!int.TryParse(s_lastPage, out lastPage))
                    throw new Exception(String.Format("Invalid LastPage parameter was specified '{0}'. The value must be a valid integer.", s_lastPage));
            }

            int timeout = DEFAULT_TIMEOUT;
            if (cmd.ContainsKey("timeout"))
            {
                string s_timeout = cmd["timeout"];
                if (!int.TryParse(s_timeout, out timeout))
                    throw new Exception(String.Format("Invalid Timeout parameter was specified '{0}'. The value must be a valid integer.", s_timeout));
            }

            // The message names the PDF printer that does the conversion, not the printer that
            // receives the job.
            Console.WriteLine(String.Format("Printing PDF to {0}...", pdfPrinterName));
            
            //
            //Print PDF file
            //
            PdfUtil.PrintPdf(input, selectedPrinter, printerName, pdfPrinterName, monochrome, bpp, 
                docName, maxDpi, scaleToFit, firstPage, lastPage, timeout * 1000);
        }

        /// <summary>
        /// Reads the input, the optional output name pattern, the page range and the timeout. It
        /// then calls PdfUtil.Split and prints the page count it returns.
        /// </summary>
        static void Split(CommandLineDictionary cmd)
        {
            string input = null;
            if (cmd.ContainsKey("input"))
                input = cmd["input"];
            else
                throw new Exception("You must specify the PDF document to split using the input parameter.");

            string output = null;
            // Output is optional here, and null is passed to PdfUtil.Split when it is absent. The
            // usage text expects the pattern to contain <pageno>.
            if (cmd.ContainsKey("output"))
                output = cmd["output"];

            string printerName = PdfUtil.DefaultPrinterName;
            if (cmd.ContainsKey("pdfprinter"))
                printerName = cmd["pdfprinter"];

            // Page-range and timeout parsing repeats PrintPdf's rules, with 0 for a missing bound
            // and the timeout converted from seconds to milliseconds.
            int firstPage = 0;
            if (cmd.ContainsKey("firstpage"))
            {
                string s_firstPage = cmd["firstpage"];
                if (!int.TryParse(s_firstPage, out firstPage))
                    throw new Exception(String.Format("Invalid FirstPage parameter was specified '{0}'. The value must be a valid integer.", s_firstPage));
            }

            int lastPage = 0;
            if (cmd.ContainsKey("lastpage"))
            {
                string s_lastPage = cmd["lastpage"];
                if (!int.TryParse(s_lastPage, out lastPage))
                    throw new Exception(String.Format("Invalid LastPage parameter was specified '{0}'. The value must be a valid integer.", s_lastPage));
            }

            int timeout = DEFAULT_TIMEOUT;
            if (cmd.ContainsKey("timeout"))
            {
                string s_timeout = cmd["timeout"];
                if (!int.TryParse(s_timeout, out timeout))
                    throw new Exception(String.Format("Invalid Timeout parameter was specified '{0}'. The value must be a valid integer.", s_timeout));
            }

            Console.WriteLine("Splitting PDF...");
            
            //Perform split, retrieve page count
            int pageCount = PdfUtil.Split(input, output, firstPage, lastPage, printerName, timeout * 1000);

            // The number shown is the value returned by PdfUtil.Split.
            Console.WriteLine(String.Format("Pages saved: {0}", pageCount));
        }

        /// <summary>
        /// Supplies PrintPdf's docname default from the same product attribute that Header shows.
        /// </summary>
        static string GetDefaultDocumentName()
        {
            return AssemblyInformation.Attributes.GetProduct();
        }

        static string Header()
        {
            //
            //Get strings from assembly
            //
            string product = AssemblyInformation.Attributes.GetProduct();
            string version = AssemblyInformation.Attributes.GetVersion();
            string copyright = AssemblyInformation.Attributes.GetCopyright();
            string company = AssemblyInformation.Attributes.GetCompany();

            //
            //Create header
            //
            StringBuilder header = new StringBuilder();
            // The header takes its version text from the assembly version attribute.
            header.AppendFormat("{0} {1} - {2} {3}", product, version, copyright, company);
            header.AppendLine();
            header.AppendLine("Experimental edition");

            return header.ToString();
        }

        /// <summary>
        /// Prints the help for all three commands. The timeout lines embed DEFAULT_TIMEOUT so the
        /// stated default follows the constant. The "\n" inside those strings breaks the line
        /// before AppendLine adds its own newline.
        /// </summary>
        static void Usage()
        {
            StringBuilder use = new StringBuilder();

            use.AppendLine("USAGE:");
            use.AppendLine("");
            // Here '|' lists the alternatives, and command takes exactly one of them.
            use.AppendLine("PDFCMD command=\"merge|split|printpdf\"");
            use.AppendLine("");
            use.AppendLine("Additional parameters for merge operation");
            use.AppendLine("-----------------------------------------");
            use.AppendLine("output                  File name of output PDF.");
            use.AppendLine("input                   Input files to merge. Multiple input files must be");
            use.AppendLine("                        separated by a |.");
            use.AppendLine(String.Format("timeout (optional)      Maximum timeout in seconds for the merge\n                        to finish. The default is {0} seconds.", DEFAULT_TIMEOUT));
            use.AppendLine("pdfprinter (optional)   Name of PDF printer used for the operation.");
            use.AppendLine("");
            use.AppendLine("Example:");
            // Several files travel in one quoted input argument separated by '|', which Merge
            // splits apart.
            use.AppendLine("PDFCMD command=merge output=\"C:\\temp\\merged.pdf\" input=\"C:\\Temp\\A.pdf|C:\\Temp\\B.pdf|C:\\Temp\\C.pdf\"");
            use.AppendLine("");
            use.AppendLine("Additional parameters for split operation");
            use.AppendLine("-----------------------------------------");
            use.AppendLine("input                   Input file to split.");
            use.AppendLine("output                  File name of output PDF files.");
            use.AppendLine("                        Output file should contain <pageno> for the page number.");
            use.AppendLine(String.Format("timeout (optional)      Maximum timeout in seconds for the split\n                        to finish. The default is {0} seconds.", DEFAULT_TIMEOUT));
            use.AppendLine("pdfprinter (optional)   Name of PDF printer used for the operation.");
            use.AppendLine("firstpage (optional)    First page to split. Default is the first page.");
            use.AppendLine("lastpage (optional)     Last page to split. Default is the last page.");
            use.AppendLine("");
            use.AppendLine("Example:");
            // The <pageno> in the output pattern stands for each page's number in the split file
            // names.
            use.AppendLine("PDFCMD command=split input=\"C:\\Temp\\A.pdf\" output=\"C:\\temp\\split-<pageno>.pdf\"");
            use.AppendLine("");
            use.AppendLine("Additional parameters for printing PDF documents");
            use.AppendLine("------------------------------------------------");
            use.AppendLine("input                   File name of PDF document to print.");
            use.AppendLine("pdfprinter (optional)   Name of PDF printer used for the operation.");
            use.AppendLine("printer (optional)      Name of the printer that should receive the print job.");
            use.AppendLine("firstpage (optional)    First page to print. Default is the first page.");
            use.AppendLine("lastpage (optional)     Last page to print. Default is the last page.");
            use.AppendLine("scaletofit (optional)   Scale output to fit (yes|no). Default is yes.");
            use.AppendLine("bpp (optional)          Bits per pixel. Valid values are 1, 4, 8, 24 (default).");
            use.AppendLine("docname (optional)      Document name in printer queue.");
            use.AppendLine("maxdpi (optional)       Maximum DPI resolution to print.");
            use.AppendLine(String.Format("timeout (optional)      Maximum timeout in seconds for the print\n                        to finish. The default is {0} seconds.", DEFAULT_TIMEOUT));
            use.AppendLine("");
            use.AppendLine("Example:");
            use.AppendLine("PDFCMD command=printpdf input=\"C:\\Temp\\A.pdf\"");

            // The whole text is written in a single call, after the header printed by Run.
            Console.WriteLine(use.ToString());
        }
    }
}
