using System;

namespace ESCPOS.Printer
{
    public class PrinterFactory
    {
        public static POSPrinter GetPrinter_70(string printname)
        {
            throw new NotImplementedException("Printing: tickets, labels and the cash drawer print to the named printer");
        }
    }

    public class PrinterNomalFactory
    {
        public static void PrintCommon(object jsonText, string logoDir)
        {
            throw new NotImplementedException("Printing: tickets, labels and the cash drawer print to the named printer");
        }
    }

    public class POSPrinter
    {
        public POSPrinter(string printname)
        {
            throw new NotImplementedException("Printing: tickets, labels and the cash drawer print to the named printer");
        }

        public void Print(object item) { }
        public void OpenDrawer() { }
        public void PrintDocument() { }
    }
}
