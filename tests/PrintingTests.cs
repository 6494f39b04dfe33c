/*
 * Drives the program's print calls through PageConsole scripts and checks what reaches the print
 * queue named PDF. Raw jobs show up as new files in the spool folder, and label jobs show up as
 * new PDFs in the folder named by PRINT_PDF_DIR. Each test lists the folder first and diffs
 * afterwards, so files left by earlier runs are ignored. Raw jobs are decoded as GB18030 so their
 * Chinese text can be matched, while PDFs are read back through pdftotext and pdfinfo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace lanrilin.Tests
{
    public class PrintingTests
    {
        static readonly Encoding Gbk = Encoding.GetEncoding("GB18030");
        /// <summary>
        /// Falls back to a fixed temp folder when PRINT_SPOOL_DIR is unset; jobs for the PDF queue
        /// land in its PDF subfolder.
        /// </summary>
        static readonly string Spool = Path.Combine(Environment.GetEnvironmentVariable("PRINT_SPOOL_DIR") ?? "/tmp/lanrilin-spool", "PDF");
        /// <summary>
        /// Can be null; Files then returns an empty list, because Directory.Exists is false for
        /// null.
        /// </summary>
        static readonly string Pdfs = Environment.GetEnvironmentVariable("PRINT_PDF_DIR");

        /// <summary>
        /// A missing folder counts as empty, so the before/after diff still works before the first
        /// job is written.
        /// </summary>
        static string[] Files(string dir) => Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0];

        /// <summary>
        /// Reads standard output to the end before WaitForExit, so a child that fills the pipe
        /// cannot block.
        /// </summary>
        static string Run(string file, string args)
        {
            var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
            var text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return text;
        }

        [Fact]
        public void ListPrintersListsTheCupsQueue()
        {
            var output = new PageConsole().Run("external.ListPrinters()");
            Assert.Contains("PDF", PageConsole.Json(output, "= ").ToString());
        }

        [Fact]
        public void TipsSaleTicketAndDrawerKickAreRawEscPosJobsInGb18030()
        {
            var before = Files(Spool);
            var output = new PageConsole().Run(
                "external.PrintPOS({\"code\":\"S001\"})",
                "wait 500",
                "external.printtip(\"PDF\", \"[{\\\"title\\\":\\\"小计单\\\",\\\"items\\\":[{\\\"name\\\":\\\"可乐\\\",\\\"qty\\\":2,\\\"price\\\":3.5,\\\"amt\\\":7}]},{\\\"title\\\":\\\"Tip 2\\\",\\\"bill_amt\\\":4}]\")",
                "external.updateSetting(\"insert or replace into settings(key,value) values ('posprint','PDF'),('smallPrinterCopies','2')\")",
                "wait 1000",
                "external.PrintPOS({\"code\":\"S001\",\"items\":[{\"name\":\"面包\",\"qty\":1,\"price\":5,\"amt\":5},{\"name\":\"Tea\",\"qty\":1,\"price\":4,\"amt\":4}],\"bill_amt\":9})",
                "external.OpenCashBox(\"PDF\")");
            // The first PrintPOS comes before updateSetting names PDF as the POS printer, and it
            // is expected to fail with nothing after the colon.
            Assert.Equal("OpenPrinter failed: ", PageConsole.Json(output, "onfail: ")[0]);
            var jobs = Files(Spool).Except(before).Select(File.ReadAllBytes).ToList();
            var texts = jobs.Select(Gbk.GetString).ToList();
            // Four jobs: the two tips, one sale job holding both copies, and the drawer kick.
            Assert.Equal(4, jobs.Count);
            // An item prints its name on one line, then quantity x price on the next, indented two
            // spaces.
            Assert.Contains(texts, t => t.StartsWith("\x1b@") && t.Contains("小计单\n") && t.Contains("可乐\n  2 x 3.5") && t.EndsWith("\u001bd\u0003\u001dV\u0001"));
            Assert.Contains(texts, t => t.Contains("Tip 2\n") && t.Contains("合计:"));
            var sale = texts.Single(t => t.Contains("S001"));
            // Rules of dashes frame the items, and amounts are padded with spaces, so the pattern
            // allows runs of either.
            Assert.Matches(@"单号: +S001\n-+\n面包\n  1 x 5 +5\nTea\n  1 x 4 +4\n-+\n合计: +9\n", sale);
            // With smallPrinterCopies 2, both copies share one job; splitting on the trailing
            // sequence that closes each ticket gives three pieces, so it occurs twice.
            Assert.Equal(2, sale.Split(new[] { "\x1dV\x01" }, StringSplitOptions.None).Length - 1);
            // The drawer kick is a job of exactly these seven bytes, with nothing around them.
            Assert.Contains(jobs, j => j.SequenceEqual(new byte[] { 0x1B, 0x40, 0x1B, 0x70, 0, 25, 250 }));
        }

        [Fact]
        public void LabelsArePdfPagesWithEachLabelsTextAndEmptyListsFail()
        {
            var before = Files(Pdfs);
            var output = new PageConsole().Run(
                "external.PrintLabel(\"PDF\", \"[{\\\"name\\\":\\\"可乐 Cola\\\",\\\"price\\\":\\\"3.50\\\"},{\\\"name\\\":\\\"Bread\\\"}]\")",
                "external.PrintLabel40(\"PDF\", \"[{\\\"name\\\":\\\"Forty\\\"},{\\\"name\\\":\\\"Two\\\"}]\")",
                "external.printLabel_new({\"printname\":\"PDF\",\"width\":50,\"height\":30,\"items\":[{\"name\":\"Milk\"},{\"name\":\"Egg\"}]})",
                "external.PrintLabel40(\"PDF\", \"[]\")",
                "external.printLabel_new({\"printname\":\"PDF\",\"items\":[]})");
            // Three calls carry items and succeed; the two calls with empty lists fail with 'data
            // is null'.
            Assert.Equal(3, output.Split('\n').Count(l => l == "onsuccess: [\"PrintLabel success\"]"));
            Assert.Equal(2, output.Split('\n').Count(l => l == "onfail: [\"data is null\"]"));
            string[] pdfs = null;
            // PDFs appear after the calls return, so this polls every 500 ms, for up to 30 s,
            // until three new files exist.
            for (int i = 0; i < 60 && (pdfs = Files(Pdfs).Except(before).ToArray()).Length < 3; i++)
                Thread.Sleep(500);
            Thread.Sleep(500);
            // Paths are single-quoted so that a space in them does not split the argument.
            var texts = pdfs.Select(f => Run("pdftotext", "'" + f + "' -") + Run("pdfinfo", "'" + f + "'")).ToList();
            Assert.Equal(3, texts.Count);
            // pdftotext marks each page break with a form feed, so the first label's lines, then a
            // form feed, then Bread, show one label per page.
            Assert.Contains(texts, t => t.Contains("可乐 Cola\n3.50\n\n\fBread") && t.Contains("Pages:           2"));
            Assert.Contains(texts, t => t.Contains("Forty") && t.Contains("Two") && t.Contains("Page size:       113 x"));
            // Page width in points tells the sizes apart: 50 mm × 72 / 25.4 ≈ 141.7 for width 50,
            // and 40 mm gives ≈ 113.4 for PrintLabel40.
            Assert.Contains(texts, t => t.Contains("Milk") && t.Contains("Egg") && t.Contains("Page size:       141 x"));
        }
    }
}
