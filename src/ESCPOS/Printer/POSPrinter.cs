/*
 * Builds an ESC/POS byte stream for a receipt printer in memory and sends it to a Windows printer
 * queue as one raw job. Callers set cols and copies. They can queue a centred logo with Image or a
 * drawer pulse with OpenDrawer, then call Print. Print appends the title, header fields, goods
 * lines, totals and remark, adds feed and cut, and passes the buffer to PrintDocument. Nothing
 * reaches the printer before PrintDocument, which sends whatever the buffer holds at that moment.
 * Text is encoded as GB18030, and its byte count serves as the column width.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using lanrilin.Controls;
using Newtonsoft.Json.Linq;

namespace ESCPOS.Printer
{
    /// <summary>
    /// ESC/POS 小票打印机：命令写入缓冲，PrintDocument() 把缓冲作为一个原始（RAW）作业经 Windows 打印池送到打印机
    /// </summary>
    public class POSPrinter
    {
        /// <summary>
        /// GB18030 uses one byte per ASCII character and two per common Chinese character, so Row
        /// treats a string's byte count as the number of half-width columns it fills.
        /// </summary>
        private static readonly Encoding encoding = Encoding.GetEncoding("GB18030");
        /// <summary>单据表头、合计的字段和名称</summary>
        private static readonly string[] heads = { "code", "单号", "createtime", "时间", "vipname", "会员" };
        /// <summary>
        /// Both arrays are flat pairs: an even index is the JSON field to read and the odd index
        /// after it is the label printed before the value, so Fields relies on an even length.
        /// </summary>
        private static readonly string[] sums = { "bill_amt", "合计", "disc_amt", "优惠", "pay_amt", "实收", "change_amt", "找零" };

        private readonly string printname;
        /// <summary>
        /// Every job starts with ESC @, which resets the printer to its defaults before any
        /// settings or text.
        /// </summary>
        private readonly List<byte> buffer = new List<byte> { 0x1B, 0x40 };
        /// <summary>每行字数（半角）</summary>
        internal int cols;
        /// <summary>份数</summary>
        internal int copies = 1;

        /// <summary>
        /// 每行字数取设置 print_cols（默认 32，58mm 纸），行高取 line_height（点）
        /// </summary>
        public POSPrinter(string printname)
        {
            this.printname = printname;
            var setting = UserHelper.settings?.setting;
            // A missing, non-numeric or non-positive print_cols falls back to 32 columns.
            cols = int.TryParse(setting?.print_cols, out int n) && n > 0 ? n : 32;
            // ESC 3 n sets line spacing to n dots; it is written only when line_height parses into
            // 0–255, otherwise the printer keeps its default spacing.
            if (byte.TryParse(setting?.line_height, out byte height))
            {
                Write(0x1B, 0x33, height);
            }
        }

        internal static int Copies(string value)
        {
            // Shared parser for copy counts: "3" gives 3, while null, "0", "-2" or "abc" all give
            // 1.
            return int.TryParse(value, out int n) && n > 0 ? n : 1;
        }

        private void Write(params byte[] bytes)
        {
            buffer.AddRange(bytes);
        }

        private void WriteLine(string text)
        {
            buffer.AddRange(encoding.GetBytes(text + "\n"));
        }

        /// <summary>左右两端对齐的一行（汉字占两格）</summary>
        private void Row(string left, string right)
        {
            // Pads with spaces so the line fills cols: with cols 32, "合计:" (5 bytes) and "12.50"
            // (5 bytes) get 22 spaces between them; when the two sides already exceed the width, a
            // single space is kept and the line runs past cols.
            WriteLine(left + new string(' ', Math.Max(1, cols - encoding.GetByteCount(left) - encoding.GetByteCount(right))) + right);
        }

        private void Fields(JToken item, string[] names)
        {
            for (int i = 0; i < names.Length; i += 2)
            {
                // A field absent from the JSON object is skipped, and so is its label.
                if (item[names[i]] != null)
                {
                    Row(names[i + 1] + ":", item[names[i]].ToString());
                }
            }
        }

        /// <summary>
        /// 居中打印图片（GS v 0 光栅位图，宽不超过纸宽）
        /// </summary>
        internal void Image(string file)
        {
            using (var source = new Bitmap(file))
            {
                // Width is capped at cols*12 dots (32 columns give 384, 48 give 576) and height is
                // scaled to keep the aspect ratio; bytes is the row length rounded up to whole
                // bytes, so a 600×300 logo at 32 columns becomes 384×192 with 48 bytes per row.
                int w = Math.Min(source.Width, cols * 12), h = source.Height * w / source.Width, bytes = (w + 7) / 8;
                using (var bitmap = new Bitmap(source, w, h))
                {
                    // ESC a 1 centres the image; GS v 0 in mode 0 then takes the row byte count
                    // and the height as little-endian 16-bit pairs, followed by exactly bytes*h
                    // data bytes.
                    Write(0x1B, 0x61, 1, 0x1D, 0x76, 0x30, 0, (byte)bytes, (byte)(bytes >> 8), (byte)h, (byte)(h >> 8));
                    for (int y = 0; y < h; y++)
                    {
                        for (int x = 0; x < w; x += 8)
                        {
                            byte b = 0;
                            // Each byte packs eight pixels with the leftmost in the high bit; in a
                            // row's last byte, bits past the width stay 0 and print white.
                            for (int k = 0; k < 8 && x + k < w; k++)
                            {
                                var c = bitmap.GetPixel(x + k, y);
                                // A pixel prints black when it is mostly opaque and its average
                                // channel is below 128, so transparent areas stay white whatever
                                // their colour.
                                if (c.A > 127 && c.R + c.G + c.B < 384)
                                {
                                    b |= (byte)(0x80 >> k);
                                }
                            }
                            buffer.Add(b);
                        }
                    }
                    // Back to left alignment so the text that follows is not centred.
                    Write(0x1B, 0x61, 0);
                }
            }
        }

        /// <summary>
        /// 打印一张单据并切纸：标题（title，默认店名）、表头（单号、时间、会员）、商品（items: name, qty, price, amt）、合计、备注
        /// </summary>
        public void Print(JToken item)
        {
            // An explicit title in the data wins over the store name; with neither, no title line
            // is printed.
            var title = (string)item["title"] ?? UserHelper.storeinfo?.name;
            if (title != null)
            {
                // Centre plus GS ! 0x11 (double width and height), so each title character takes
                // twice its normal width.
                Write(0x1B, 0x61, 1, 0x1D, 0x21, 0x11);
                WriteLine(title);
                // Resets character size and alignment before the header fields.
                Write(0x1D, 0x21, 0, 0x1B, 0x61, 0);
            }
            Fields(item, heads);
            WriteLine(new string('-', cols));
            // A missing items array counts as empty; each item prints its name on one line, then
            // "qty x price" against the line amount on the next.
            foreach (var goods in item["items"] ?? new JArray())
            {
                WriteLine((string)goods["name"]);
                Row("  " + goods["qty"] + " x " + goods["price"], (string)goods["amt"]);
            }
            WriteLine(new string('-', cols));
            Fields(item, sums);
            if (item["remark"] != null)
            {
                WriteLine((string)item["remark"]);
            }
            // ESC d 3 feeds three lines and GS V 1 cuts; the whole buffer, including any logo or
            // drawer pulse queued earlier, is then sent.
            Write(0x1B, 0x64, 3, 0x1D, 0x56, 1);
            PrintDocument();
        }

        /// <summary>
        /// 弹钱箱（ESC p 0）
        /// </summary>
        public void OpenDrawer()
        {
            // ESC p with pin 0 (connector pin 2), on for 25×2 ms and off for 250×2 ms; this is
            // only buffered, so the drawer opens when the buffer next goes out through
            // PrintDocument.
            Write(0x1B, 0x70, 0, 25, 250);
        }

        /// <summary>
        /// 把缓冲（copies 份）作为一个原始作业送到打印机
        /// </summary>
        public void PrintDocument()
        {
            // A failed open throws before any memory is allocated, so the finally block does not
            // run for it.
            if (!OpenPrinter(printname, out IntPtr printer, IntPtr.Zero))
            {
                throw new Exception("OpenPrinter failed: " + printname);
            }
            var data = buffer.ToArray();
            // The buffer is copied once to unmanaged memory, and that same block is written copies
            // times.
            var bytes = Marshal.AllocCoTaskMem(data.Length);
            try
            {
                Marshal.Copy(data, 0, bytes, data.Length);
                // Level 1 with datatype RAW makes the spooler pass the bytes through unchanged
                // instead of rendering them.
                if (StartDocPrinter(printer, 1, new DOCINFOA { pDocName = "POS", pDataType = "RAW" }) == 0)
                {
                    throw new Exception("StartDocPrinter failed: " + printname);
                }
                StartPagePrinter(printer);
                // All copies go into one document and one page, so they print back to back as a
                // single job.
                for (int i = 0; i < copies; i++)
                {
                    // A short write counts as a failure, just like a false return.
                    if (!WritePrinter(printer, bytes, data.Length, out int written) || written != data.Length)
                    {
                        throw new Exception("WritePrinter failed: " + printname);
                    }
                }
                EndPagePrinter(printer);
                EndDocPrinter(printer);
            }
            finally
            {
                // Runs on success and on every exception after the handle is open: it frees the
                // unmanaged copy and closes the printer handle.
                Marshal.FreeCoTaskMem(bytes);
                ClosePrinter(printer);
            }
        }

        /// <summary>
        /// Sequential ANSI layout matching the level-1 document info structure; pOutputFile stays
        /// null, so output goes to the printer, not a file.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class DOCINFOA
        {
            public string pDocName;
            public string pOutputFile;
            public string pDataType;
        }

        /// <summary>
        /// ExactSpelling disables A/W suffix lookup, so the ANSI entry point is named explicitly.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "OpenPrinterA", CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterA", CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern int StartDocPrinter(IntPtr hPrinter, int level, [In] DOCINFOA di);

        [DllImport("winspool.drv", ExactSpelling = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", ExactSpelling = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, int dwCount, out int dwWritten);

        [DllImport("winspool.drv", ExactSpelling = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", ExactSpelling = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", ExactSpelling = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);
    }
}
