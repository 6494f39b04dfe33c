/*
 * Prints labels through System.Drawing printing. A PrintLabelModel carries the target printer, the
 * label size in millimetres and one JSON object per label. PrintLabel sizes the paper to one row
 * of labels and draws each object's values as lines of text, with several labels side by side per
 * page; PrintLabel_new only checks the input first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using lanrilin.Controls;
using Newtonsoft.Json.Linq;

namespace PrintCore
{
    /// <summary>
    /// 标签打印数据：打印机、标签尺寸（毫米）和标签一览（每项一个标签）
    /// </summary>
    public class PrintLabelModel
    {
        public List<object> items { get; set; }
        public string printname { get; set; }
        public int width { get; set; } = 60;
        public int height { get; set; } = 40;

        /// <summary>
        /// 40mm 标签（40×30）
        /// </summary>
        public void setModel_40()
        {
            width = 40;
            height = 30;
        }
    }

    public class PrintHelper
    {
        /// <summary>
        /// 用 PrintDocument 在指定打印机上打印标签：每行 print_cols_label 个标签（默认 1），
        /// 每个标签逐行写出各字段的值，字号取 font_value（默认 9），份数取 labelPrinterCopies
        /// </summary>
        public static void PrintLabel(PrintLabelModel data)
        {
            var setting = UserHelper.settings?.setting;
            int cols = int.TryParse(setting?.print_cols_label, out int n) && n > 0 ? n : 1;
            float size = float.TryParse(setting?.font_value, out float f) && f > 0 ? f : 9;
            // Millimetres to hundredths of an inch (1/100 in = 0.254 mm): 60×40 becomes 236×157.
            int w = (int)(data.width / 0.254), h = (int)(data.height / 0.254), next = 0;
            var doc = new PrintDocument();
            doc.PrinterSettings.PrinterName = data.printname;
            doc.PrinterSettings.Copies = (short)ESCPOS.Printer.POSPrinter.Copies(setting?.labelPrinterCopies);
            // One page is one row of cols labels placed side by side.
            doc.DefaultPageSettings.PaperSize = new PaperSize("label", w * cols, h);
            doc.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
            using (var font = new Font("SimSun", size))
            {
                doc.PrintPage += (s, e) =>
                {
                    // next lives outside the handler, so each page continues where the last one
                    // stopped: 5 items at 2 per row print on pages of 2, 2 and 1.
                    for (int c = 0; c < cols && next < data.items.Count; c++, next++)
                    {
                        float y = 4;
                        // Each item must be a JSON object; its property values are drawn in order,
                        // one line each, 4 units in from the label's top-left corner.
                        foreach (var p in ((JObject)data.items[next]).Properties())
                        {
                            e.Graphics.DrawString(p.Value.ToString(), font, Brushes.Black, c * w + 4, y);
                            y += font.GetHeight(e.Graphics);
                        }
                    }
                    // Another page is requested while items remain.
                    e.HasMorePages = next < data.items.Count;
                };
                // The font is disposed only after Print returns, when the last page has been
                // drawn.
                doc.Print();
            }
        }

        /// <summary>
        /// 打印页面传来的标签数据（打印机、尺寸都在数据里）
        /// </summary>
        public static void PrintLabel_new(PrintLabelModel data)
        {
            // Empty input throws before any print job is created.
            if (data == null || data.items == null || data.items.Count == 0)
            {
                throw new Exception("data is null");
            }
            PrintLabel(data);
        }
    }
}
