using System;

namespace lanrilin.Controls
{
    public class ScanerHook
    {
        public ScanerHook(Action<ScanerCodes> action)
        {
            throw new NotImplementedException("Scanner: scanerHookStart/Stop hand scanned barcodes to the page");
        }

        public void Start() { }
        public void Stop() { }

        public class ScanerCodes
        {
            public string Result { get; set; }
        }
    }
}
