/*
 * Configure a POSPrinter from user settings: one method returns a 48-column printer for the caller
 * to fill, and the other parses a sale and prints it at once, with an optional logo ahead of the
 * receipt.
 */
using System;
using System.IO;
using lanrilin.Controls;
using Newtonsoft.Json.Linq;

namespace ESCPOS.Printer
{
    public class PrinterFactory
    {
        /// <summary>
        /// 80mm 纸（打印宽度约 70mm，每行 48 字）的小计单打印机，份数取设置 tipPrinterCopies
        /// </summary>
        public static POSPrinter GetPrinter_70(string printname)
        {
            // cols is assigned after the constructor, so it overrides print_cols; any line height
            // from the settings is already in the buffer.
            return new POSPrinter(printname) { cols = 48, copies = POSPrinter.Copies(UserHelper.settings?.setting?.tipPrinterCopies) };
        }
    }

    public class PrinterNomalFactory
    {
        /// <summary>
        /// 打印销货单：打印机取设置 posprint，份数取 smallPrinterCopies，店铺 logo（logoDir\logo.png）打印在最前
        /// </summary>
        public static void PrintCommon(object jsonText, string logoDir)
        {
            var setting = UserHelper.settings?.setting;
            // Accepts either JSON text or any object Json.NET can serialize.
            var sale = jsonText is string text ? JObject.Parse(text) : JObject.FromObject(jsonText);
            var printer = new POSPrinter(setting?.posprint) { copies = POSPrinter.Copies(setting?.smallPrinterCopies) };
            var logo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, logoDir, "logo.png");
            // The logo is queued before Print, so it leads the same raw job; without the file, the
            // receipt prints alone.
            if (File.Exists(logo))
            {
                printer.Image(logo);
            }
            printer.Print(sale);
        }
    }
}
