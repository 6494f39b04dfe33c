using System;
using System.Collections.Generic;

namespace PrintCore
{
    public class PrintLabelModel
    {
        public List<object> items { get; set; }
        public string printname { get; set; }

        public void setModel_40()
        {
            throw new NotImplementedException("Printing: tickets, labels and the cash drawer print to the named printer");
        }
    }

    public class PrintHelper
    {
        public static void PrintLabel(PrintLabelModel data)
        {
            throw new NotImplementedException("Printing: tickets, labels and the cash drawer print to the named printer");
        }

        public static void PrintLabel_new(PrintLabelModel data)
        {
            throw new NotImplementedException("Printing: tickets, labels and the cash drawer print to the named printer");
        }
    }
}
