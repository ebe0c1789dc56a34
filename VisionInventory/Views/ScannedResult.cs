namespace VisionInventory.Views
{
    /// <summary>
    /// One barcode read by the scanner: its value and its format's name, e.g. "Ean13".
    /// </summary>
    public class ScannedResult
    {
        public ScannedResult()
        {
        }

        public ScannedResult(string code, string type)
        {
            ResultCode = code;
            ResultType = type;
        }

        public string ResultCode { get; set; }

        public string ResultType { get; set; }
    }
}
