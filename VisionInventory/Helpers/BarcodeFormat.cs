namespace VisionInventory.Helpers
{
    /// <summary>
    /// The barcode formats the scanner can be told to read. AllFormats reads every format.
    /// </summary>
    public enum BarcodeFormat
    {
        AllFormats,
        Code128,
        Code39,
        Code93,
        Codabar,
        DataMatrix,
        Ean13,
        Ean8,
        Itf,
        QrCode,
        UpcA,
        UpcE,
        Pdf417,
        AztecCode,
        Itf14,
        EveryOneD
    }
}
