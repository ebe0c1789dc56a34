/*
 * Turns app data into files that can be shared: a backup of the inventory database, and .xlsx
 * workbooks built with NPOI for products, real-time stock, the inventory book, daily stock by
 * month, partners and the lines of one order. Every ToExcel overload takes the same path. It asks
 * for storage permission, skips all work when the list is empty, builds one sheet with a styled
 * header row and one row per item, writes the file into the app cache folder and returns that path
 * for the caller to share. A failure inside the build is shown in an alert and makes the result an
 * empty string. The class keeps no state beyond its one shared instance, so the methods can be
 * called in any order.
 */
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using VisionInventory.Data;
using VisionInventory.Interfaces;
using VisionInventory.Models;
using VisionInventory.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace VisionInventory.Helpers
{
    public class ExportToShare
    {
        /// <summary>
        /// Created once, by the static initializer, the first time the class is used. Each export
        /// goes through this one object, and since no method reads or writes a field, calls do not
        /// affect each other.
        /// </summary>
        private static readonly ExportToShare instance = new ExportToShare();
        /// <summary>
        /// The private constructor stops any other code from making a second instance, so the
        /// Instance property is the only way in.
        /// </summary>
        private ExportToShare() { }
        /// <summary>
        /// Returns the same readonly field on each call and does no other work.
        /// </summary>
        public static ExportToShare Instance { get { return instance; } }

        /// <summary>
        /// DB파일 공유
        /// </summary>
        public async Task DBToExport()
        {
            // Reads the current storage-read status first and asks the user only when it is not
            // already granted, so a user who allowed it earlier sees no prompt.
            var status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
            if (status != PermissionStatus.Granted)
                status = await Permissions.RequestAsync<Permissions.StorageRead>();
            // If the user refuses, the method returns with nothing backed up or shared and shows
            // no message, unlike the ToExcel overloads, which open the app settings page.
            if (status == PermissionStatus.Granted)
            {
                // The backup goes to the cache folder under one fixed name, so each export targets
                // the same file rather than leaving a growing set of copies.
                string backupPath = Path.Combine(FileSystem.CacheDirectory, "visioninventory.db3.bak");
                // The database handle is awaited here, so it must be ready before the backup call
                // below can run.
                var db = await InventoryDB.Instance;
                // The backup has to finish before the share request is made, because the share
                // sheet is handed the file at backupPath.
                await db.BackupAsync(backupPath);

                // Opens the platform share sheet with the backup file. Nothing in this method
                // catches exceptions, so a failure in the backup or the share reaches the caller.
                await Share.RequestAsync(new ShareFileRequest
                {
                    Title = "DB File",
                    File = new ShareFile(backupPath)
                });
            }
        }

        /// <summary>
        /// 제품리스트 엑셀저장 → 공유
        /// </summary>
        public async Task<string> ToExcel(IList<ProductDto> listExcel)
        {
            // When permission is refused, the app settings page is opened. The code below runs
            // whether or not permission was granted, and every ToExcel overload follows this same
            // step.
            if (!await PermissionMethods.AskForRequiredStoragePermission())
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
            }
            // Stays empty unless the list has items and the write succeeds. Callers receive an
            // empty string when there is nothing to share.
            string path = string.Empty;
            // The permission step above has already run, so an empty list still prompts the user
            // but then returns the empty path without building a workbook. A null list throws
            // here, outside the try, so that exception reaches the caller.
            if (listExcel.Count > 0)
            {
                // The workbook exists only in memory until Write below, and the finally block
                // closes it on success and on failure alike.
                IWorkbook workbook = new XSSFWorkbook();
                try
                {
                    // The short date follows the device culture. Replacing '/' with '_' stops a
                    // slash-style date from being read as folder separators in the path, while a
                    // culture that uses '.' or '-' passes through unchanged.
                    string date = DateTime.Now.ToShortDateString();
                    date = date.Replace("/", "_");
                    // The path is assigned before the sheet is built and written. If a later step
                    // throws, the catch empties it again, so callers share no missing or partial
                    // file. Exporting twice on the same day reuses the same name.
                    path = Path.Combine(FileSystem.CacheDirectory, "Product List" + "_" + date + ".xlsx");

                    ISheet excelSheet = workbook.CreateSheet("Product List");
                    // NPOI widths are in units of 1/256 of a character, so 5000 is about 19
                    // characters, 7000 about 27 and 3000 about 11. These column indexes must line
                    // up with the header and data cells below.
                    excelSheet.SetColumnWidth(0, 5000);
                    excelSheet.SetColumnWidth(1, 7000);
                    excelSheet.SetColumnWidth(2, 5000);
                    excelSheet.SetColumnWidth(3, 5000);
                    excelSheet.SetColumnWidth(4, 3000);
                    excelSheet.SetColumnWidth(5, 3000);
                    excelSheet.SetColumnWidth(6, 3000);
                    excelSheet.SetColumnWidth(7, 7000);

                    // Each style is created once per workbook and shared by several header cells,
                    // so no style is made per cell. center only aligns the text; yellow also adds
                    // a fill.
                    ICellStyle center = workbook.CreateCellStyle();
                    center.Alignment = HorizontalAlignment.Center;
                    center.VerticalAlignment = VerticalAlignment.Center;

                    ICellStyle yellow = workbook.CreateCellStyle();
                    yellow.Alignment = HorizontalAlignment.Center;
                    yellow.VerticalAlignment = VerticalAlignment.Center;
                    // A fill colour only shows once a fill pattern is set, which is why
                    // SolidForeground follows the colour.
                    yellow.FillForegroundColor = IndexedColors.LightYellow.Index;
                    yellow.FillPattern = FillPattern.SolidForeground;

                    // Row 0 holds captions from AppResources, so the header text follows the app
                    // language. Barcode, product name and the used flag get the yellow fill, while
                    // location, category, cost, price and comment are only centered.
                    IRow header = excelSheet.CreateRow(0);
                    header.CreateCell(0, CellType.String).SetCellValue(AppResources.Barcode);
                    header.GetCell(0).CellStyle = yellow;
                    header.CreateCell(1, CellType.String).SetCellValue(AppResources.ProductName);
                    header.GetCell(1).CellStyle = yellow;
                    header.CreateCell(2, CellType.String).SetCellValue(AppResources.Location);
                    header.GetCell(2).CellStyle = center;
                    header.CreateCell(3, CellType.String).SetCellValue(AppResources.Category);
                    header.GetCell(3).CellStyle = center;
                    header.CreateCell(4, CellType.String).SetCellValue(AppResources.Cost);
                    header.GetCell(4).CellStyle = center;
                    header.CreateCell(5, CellType.String).SetCellValue(AppResources.Price);
                    header.GetCell(5).CellStyle = center;
                    header.CreateCell(6, CellType.String).SetCellValue(AppResources.IsUsed);
                    header.GetCell(6).CellStyle = yellow;
                    header.CreateCell(7, CellType.String).SetCellValue(AppResources.Comment);
                    header.GetCell(7).CellStyle = center;

                    int rowindex = 1; // 첫줄 헤더, 2줄 째 부터
                    // Items are written in list order, one sheet row each, so sheet row n + 1
                    // holds listExcel[n]. Data cells get no style; only the header is styled.
                    foreach (var row in listExcel)
                    {
                        IRow rows = excelSheet.CreateRow(rowindex);
                        rows.CreateCell(0, CellType.String).SetCellValue(row.Barcode);
                        rows.CreateCell(1, CellType.String).SetCellValue(row.ProductName);
                        rows.CreateCell(2, CellType.String).SetCellValue(row.Location);
                        rows.CreateCell(3, CellType.String).SetCellValue(row.Category);
                        // Cost and Price are the only numeric cells in this sheet. The other six
                        // columns, the used flag included, are text cells.
                        rows.CreateCell(4, CellType.Numeric).SetCellValue(row.Cost);
                        rows.CreateCell(5, CellType.Numeric).SetCellValue(row.Price);
                        rows.CreateCell(6, CellType.String).SetCellValue(row.IsUsed);
                        rows.CreateCell(7, CellType.String).SetCellValue(row.Comment);
                        rowindex++;
                    }

                    // File.Create replaces the contents of any file already at the path. The using
                    // block flushes and closes the stream before the finally block closes the
                    // workbook.
                    using (FileStream fileStream = File.Create(path))
                    {
                        workbook.Write(fileStream);
                    };
                }
                catch (Exception error)
                {
                    // Any failure while building or writing is logged and shown to the user, not
                    // rethrown, so callers never see an exception from here, only an empty path.
                    path = string.Empty;
                    Console.WriteLine("ERROR: " + error.Message);
                    // The alert is awaited, so the returned task completes only after the user
                    // dismisses it.
                    await Application.Current.MainPage.DisplayAlert("Err", error.Message, "OK");
                }
                finally
                {
                    // Runs after a successful write or after the alert. It is never reached for an
                    // empty list, because no workbook was created in that case.
                    workbook.Close();
                }
            }
            // Non-empty only when the list had items and the build and write finished without an
            // exception.
            return path;
        }

        /// <summary>
        /// RealTimeInventory 엑셀저장 → 공유
        /// </summary>
        public async Task<string> ToExcel(IList<InventoryDto> listExcel)
        {
            // This is the same permission step as the product export: refused permission opens the
            // settings page and the export still goes on.
            if (!await PermissionMethods.AskForRequiredStoragePermission())
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
            }
            string path = string.Empty;
            if (listExcel.Count > 0)
            {
                // Builds a five-column sheet: four text columns that describe the item and one
                // numeric quantity column.
                IWorkbook workbook = new XSSFWorkbook();
                try
                {
                    string date = DateTime.Now.ToShortDateString();
                    date = date.Replace("/", "_");
                    // Unlike the product export, this line carries no comment of its own, but the
                    // rule is the same: the catch below clears the path if any later step throws.
                    path = Path.Combine(FileSystem.CacheDirectory, "RealTimeInventory" + "_" + date + ".xlsx");

                    ISheet excelSheet = workbook.CreateSheet("RealTimeInventory");
                    // Barcode and product name get the widest columns, 5000 and 7000 units.
                    // Location and category get 4000 and the quantity 3000.
                    excelSheet.SetColumnWidth(0, 5000);
                    excelSheet.SetColumnWidth(1, 7000);
                    excelSheet.SetColumnWidth(2, 4000);
                    excelSheet.SetColumnWidth(3, 4000);
                    excelSheet.SetColumnWidth(4, 3000);

                    // This sheet uses only the centered style. No header cell gets the yellow fill
                    // used in the product, partner and order sheets.
                    ICellStyle center = workbook.CreateCellStyle();
                    center.Alignment = HorizontalAlignment.Center;
                    center.VerticalAlignment = VerticalAlignment.Center;

                    IRow header = excelSheet.CreateRow(0);
                    header.CreateCell(0, CellType.String).SetCellValue(AppResources.Barcode);
                    header.GetCell(0).CellStyle = center;
                    header.CreateCell(1, CellType.String).SetCellValue(AppResources.ProductName);
                    header.GetCell(1).CellStyle = center;
                    header.CreateCell(2, CellType.String).SetCellValue(AppResources.Location);
                    header.GetCell(2).CellStyle = center;
                    header.CreateCell(3, CellType.String).SetCellValue(AppResources.Category);
                    header.GetCell(3).CellStyle = center;
                    header.CreateCell(4, CellType.String).SetCellValue(AppResources.Quantity);
                    header.GetCell(4).CellStyle = center;

                    int rowindex = 1; // 첫줄 헤더, 2줄 째 부터
                    foreach (var row in listExcel)
                    {
                        IRow rows = excelSheet.CreateRow(rowindex);
                        rows.CreateCell(0, CellType.String).SetCellValue(row.Barcode);
                        rows.CreateCell(1, CellType.String).SetCellValue(row.ProductName);
                        rows.CreateCell(2, CellType.String).SetCellValue(row.Location);
                        rows.CreateCell(3, CellType.String).SetCellValue(row.Category);
                        // InventoryQty is the only numeric cell and lands under the Quantity
                        // caption in column 4.
                        rows.CreateCell(4, CellType.Numeric).SetCellValue(row.InventoryQty);
                        rowindex++;
                    }

                    // The file is written only after every row is in place, so the file is created
                    // only when building the sheet succeeded.
                    using (FileStream fileStream = File.Create(path))
                    {
                        workbook.Write(fileStream);
                    };
                }
                catch (Exception error)
                {
                    // As in every overload, a failure clears the path, writes the message to the
                    // console and awaits an alert on the main page before the method returns.
                    path = string.Empty;
                    Console.WriteLine("ERROR: " + error.Message);
                    await Application.Current.MainPage.DisplayAlert("Err", error.Message, "OK");
                }
                finally
                {
                    workbook.Close();
                }
            }
            // The caller gets either the full path of the written file or an empty string, never a
            // path to a file that failed.
            return path;
        }

        /// <summary>
        /// InventoryBook Excel로 저장 → 공유
        /// </summary>
        public async Task<string> ToExcel(IList<InventoryBookDto> listExcel, string dateFrom, string dateTo)
        {
            if (!await PermissionMethods.AskForRequiredStoragePermission())
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
            }
            string path = string.Empty;
            // dateFrom and dateTo are used only in the sheet name below. They do not filter
            // anything, so every item in listExcel is written.
            if (listExcel.Count > 0)
            {
                IWorkbook workbook = new XSSFWorkbook();
                try
                {
                    string date = DateTime.Now.ToShortDateString();
                    date = date.Replace("/", "_");
                    // The file name carries only today's date and not the requested period, so
                    // exports of different ranges on the same day get the same name.
                    path = Path.Combine(FileSystem.CacheDirectory, "InventoryBook" + "_" + date + ".xlsx");

                    // Excel sheet names are limited to 31 characters and may not contain
                    // characters such as '/' or ':'. NPOI checks this when the sheet is created,
                    // so dates with slashes or very long values make this line throw and the
                    // export ends in the catch with an empty path.
                    ISheet excelSheet = workbook.CreateSheet($"{dateFrom}~{dateTo}");
                    // Twelve columns: date, barcode, name, location and category, then seven
                    // numeric columns of 3000 units each.
                    excelSheet.SetColumnWidth(0, 4000);
                    excelSheet.SetColumnWidth(1, 5000);
                    excelSheet.SetColumnWidth(2, 7000);
                    excelSheet.SetColumnWidth(3, 4000);
                    excelSheet.SetColumnWidth(4, 4000);
                    excelSheet.SetColumnWidth(5, 3000);
                    excelSheet.SetColumnWidth(6, 3000);
                    excelSheet.SetColumnWidth(7, 3000);
                    excelSheet.SetColumnWidth(8, 3000);
                    excelSheet.SetColumnWidth(9, 3000);
                    excelSheet.SetColumnWidth(10, 3000);
                    excelSheet.SetColumnWidth(11, 3000);

                    ICellStyle center = workbook.CreateCellStyle();
                    center.Alignment = HorizontalAlignment.Center;
                    center.VerticalAlignment = VerticalAlignment.Center;

                    IRow header = excelSheet.CreateRow(0);
                    // Column 0 is the inventory date, while the other sheets start with the
                    // barcode. Columns 5 to 11 take their captions from AppResources entries named
                    // like the DTO fields written beneath them.
                    header.CreateCell(0, CellType.String).SetCellValue(AppResources.InventoryDate);
                    header.GetCell(0).CellStyle = center;
                    header.CreateCell(1, CellType.String).SetCellValue(AppResources.Barcode);
                    header.GetCell(1).CellStyle = center;
                    header.CreateCell(2, CellType.String).SetCellValue(AppResources.ProductName);
                    header.GetCell(2).CellStyle = center;
                    header.CreateCell(3, CellType.String).SetCellValue(AppResources.Location);
                    header.GetCell(3).CellStyle = center;
                    header.CreateCell(4, CellType.String).SetCellValue(AppResources.Category);
                    header.GetCell(4).CellStyle = center;
                    header.CreateCell(5, CellType.String).SetCellValue(AppResources.AA);
                    header.GetCell(5).CellStyle = center;
                    header.CreateCell(6, CellType.String).SetCellValue(AppResources.IB);
                    header.GetCell(6).CellStyle = center;
                    header.CreateCell(7, CellType.String).SetCellValue(AppResources.IR);
                    header.GetCell(7).CellStyle = center;
                    header.CreateCell(8, CellType.String).SetCellValue(AppResources.OB);
                    header.GetCell(8).CellStyle = center;
                    header.CreateCell(9, CellType.String).SetCellValue(AppResources.OR);
                    header.GetCell(9).CellStyle = center;
                    header.CreateCell(10, CellType.String).SetCellValue(AppResources.SA);
                    header.GetCell(10).CellStyle = center;
                    header.CreateCell(11, CellType.String).SetCellValue(AppResources.ZZ);
                    header.GetCell(11).CellStyle = center;

                    int rowindex = 1; // 첫줄 헤더, 2줄 째 부터
                    foreach (var row in listExcel)
                    {
                        IRow rows = excelSheet.CreateRow(rowindex);
                        rows.CreateCell(0, CellType.String).SetCellValue(row.InventoryDate);
                        rows.CreateCell(1, CellType.String).SetCellValue(row.Barcode);
                        rows.CreateCell(2, CellType.String).SetCellValue(row.ProductName);
                        rows.CreateCell(3, CellType.String).SetCellValue(row.Location);
                        rows.CreateCell(4, CellType.String).SetCellValue(row.Category);
                        // The seven numeric cells in columns 5 to 11 follow the header order AA,
                        // IB, IR, OB, OR, SA, ZZ. Reordering only one of the two lists would put
                        // values under the wrong caption.
                        rows.CreateCell(5, CellType.Numeric).SetCellValue(row.AA);
                        rows.CreateCell(6, CellType.Numeric).SetCellValue(row.IB);
                        rows.CreateCell(7, CellType.Numeric).SetCellValue(row.IR);
                        rows.CreateCell(8, CellType.Numeric).SetCellValue(row.OB);
                        rows.CreateCell(9, CellType.Numeric).SetCellValue(row.OR);
                        rows.CreateCell(10, CellType.Numeric).SetCellValue(row.SA);
                        rows.CreateCell(11, CellType.Numeric).SetCellValue(row.ZZ);
                        rowindex++;
                    }

                    using (FileStream fileStream = File.Create(path))
                    {
                        // Writes the whole twelve-column sheet in one pass; any exception here
                        // falls into the catch like the earlier steps.
                        workbook.Write(fileStream);
                    };
                }
                catch (Exception error)
                {
                    path = string.Empty;
                    Console.WriteLine("ERROR: " + error.Message);
                    await Application.Current.MainPage.DisplayAlert("Err", error.Message, "OK");
                }
                finally
                {
                    // Closing happens whatever the outcome, so the in-memory workbook is released
                    // even when the alert path was taken.
                    workbook.Close();
                }
            }
            return path;
        }

        /// <summary>
        /// DailyInventory Excel로 저장 → 공유
        /// </summary>
        public async Task<string> ToExcel(IList<InventoryDailyDto> listExcel, string yyyyMM)
        {
            if (!await PermissionMethods.AskForRequiredStoragePermission())
            {
                // The permission handling matches the other overloads, so a refused permission
                // does not stop the daily export.
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
            }
            string path = string.Empty;
            if (listExcel.Count > 0)
            {
                IWorkbook workbook = new XSSFWorkbook();
                try
                {
                    string date = DateTime.Now.ToShortDateString();
                    date = date.Replace("/", "_");
                    // yyyyMM is placed at the front of the file name as given, and today's date
                    // follows it. Two months exported on the same day therefore still get
                    // different names.
                    path = Path.Combine(FileSystem.CacheDirectory, yyyyMM + "_DailyInventory" + "_" + date + ".xlsx");

                    // The fixed prefix "DailyInventory " is 15 characters, so a six-character
                    // month value gives a 21-character sheet name, inside Excel's 31-character
                    // limit.
                    ISheet excelSheet = workbook.CreateSheet("DailyInventory " + yyyyMM);
                    // The layout is 35 columns: four text columns at 0 to 3, then one column per
                    // day of the month at 4 to 34.
                    excelSheet.SetColumnWidth(0, 5000);
                    excelSheet.SetColumnWidth(1, 7000);
                    excelSheet.SetColumnWidth(2, 4000);
                    excelSheet.SetColumnWidth(3, 4000);
                    excelSheet.SetColumnWidth(4, 3000); // 1일 재고
                    excelSheet.SetColumnWidth(5, 3000);
                    excelSheet.SetColumnWidth(6, 3000);
                    excelSheet.SetColumnWidth(7, 3000);
                    excelSheet.SetColumnWidth(8, 3000);
                    excelSheet.SetColumnWidth(9, 3000);
                    excelSheet.SetColumnWidth(10, 3000);
                    excelSheet.SetColumnWidth(11, 3000);
                    excelSheet.SetColumnWidth(12, 3000);
                    excelSheet.SetColumnWidth(13, 3000);
                    excelSheet.SetColumnWidth(14, 3000);
                    excelSheet.SetColumnWidth(15, 3000);
                    excelSheet.SetColumnWidth(16, 3000);
                    excelSheet.SetColumnWidth(17, 3000);
                    excelSheet.SetColumnWidth(18, 3000);
                    excelSheet.SetColumnWidth(19, 3000);
                    excelSheet.SetColumnWidth(20, 3000);
                    excelSheet.SetColumnWidth(21, 3000);
                    excelSheet.SetColumnWidth(22, 3000);
                    excelSheet.SetColumnWidth(23, 3000);
                    excelSheet.SetColumnWidth(24, 3000);
                    excelSheet.SetColumnWidth(25, 3000);
                    excelSheet.SetColumnWidth(26, 3000);
                    excelSheet.SetColumnWidth(27, 3000);
                    excelSheet.SetColumnWidth(28, 3000);
                    excelSheet.SetColumnWidth(29, 3000);
                    excelSheet.SetColumnWidth(30, 3000);
                    excelSheet.SetColumnWidth(31, 3000);
                    excelSheet.SetColumnWidth(32, 3000);
                    excelSheet.SetColumnWidth(33, 3000);
                    excelSheet.SetColumnWidth(34, 3000); // 31일 재고

                    ICellStyle center = workbook.CreateCellStyle();
                    center.Alignment = HorizontalAlignment.Center;
                    center.VerticalAlignment = VerticalAlignment.Center;

                    IRow header = excelSheet.CreateRow(0);
                    header.CreateCell(0, CellType.String).SetCellValue(AppResources.Barcode);
                    header.GetCell(0).CellStyle = center;
                    header.CreateCell(1, CellType.String).SetCellValue(AppResources.ProductName);
                    header.GetCell(1).CellStyle = center;
                    header.CreateCell(2, CellType.String).SetCellValue(AppResources.Location);
                    header.GetCell(2).CellStyle = center;
                    header.CreateCell(3, CellType.String).SetCellValue(AppResources.Category);
                    header.GetCell(3).CellStyle = center;
                    // The day captions are literal English text, not AppResources entries, so they
                    // do not follow the app language. Day N sits in column N + 3: day 1 in column
                    // 4 and day 31 in column 34.
                    header.CreateCell(4, CellType.String).SetCellValue("1day");
                    header.GetCell(4).CellStyle = center;
                    header.CreateCell(5, CellType.String).SetCellValue("2day");
                    header.GetCell(5).CellStyle = center;
                    header.CreateCell(6, CellType.String).SetCellValue("3day");
                    header.GetCell(6).CellStyle = center;
                    header.CreateCell(7, CellType.String).SetCellValue("4day");
                    header.GetCell(7).CellStyle = center;
                    header.CreateCell(8, CellType.String).SetCellValue("5day");
                    header.GetCell(8).CellStyle = center;
                    header.CreateCell(9, CellType.String).SetCellValue("6day");
                    header.GetCell(9).CellStyle = center;
                    header.CreateCell(10, CellType.String).SetCellValue("7day");
                    header.GetCell(10).CellStyle = center;
                    header.CreateCell(11, CellType.String).SetCellValue("8day");
                    header.GetCell(11).CellStyle = center;
                    header.CreateCell(12, CellType.String).SetCellValue("9day");
                    header.GetCell(12).CellStyle = center;
                    header.CreateCell(13, CellType.String).SetCellValue("10day");
                    header.GetCell(13).CellStyle = center;
                    header.CreateCell(14, CellType.String).SetCellValue("11day");
                    header.GetCell(14).CellStyle = center;
                    header.CreateCell(15, CellType.String).SetCellValue("12day");
                    header.GetCell(15).CellStyle = center;
                    header.CreateCell(16, CellType.String).SetCellValue("13day");
                    header.GetCell(16).CellStyle = center;
                    header.CreateCell(17, CellType.String).SetCellValue("14day");
                    header.GetCell(17).CellStyle = center;
                    header.CreateCell(18, CellType.String).SetCellValue("15day");
                    header.GetCell(18).CellStyle = center;
                    header.CreateCell(19, CellType.String).SetCellValue("16day");
                    header.GetCell(19).CellStyle = center;
                    header.CreateCell(20, CellType.String).SetCellValue("17day");
                    header.GetCell(20).CellStyle = center;
                    header.CreateCell(21, CellType.String).SetCellValue("18day");
                    header.GetCell(21).CellStyle = center;
                    header.CreateCell(22, CellType.String).SetCellValue("19day");
                    header.GetCell(22).CellStyle = center;
                    header.CreateCell(23, CellType.String).SetCellValue("20day");
                    header.GetCell(23).CellStyle = center;
                    header.CreateCell(24, CellType.String).SetCellValue("21day");
                    header.GetCell(24).CellStyle = center;
                    header.CreateCell(25, CellType.String).SetCellValue("22day");
                    header.GetCell(25).CellStyle = center;
                    header.CreateCell(26, CellType.String).SetCellValue("23day");
                    header.GetCell(26).CellStyle = center;
                    header.CreateCell(27, CellType.String).SetCellValue("24day");
                    header.GetCell(27).CellStyle = center;
                    header.CreateCell(28, CellType.String).SetCellValue("25day");
                    header.GetCell(28).CellStyle = center;
                    header.CreateCell(29, CellType.String).SetCellValue("26day");
                    header.GetCell(29).CellStyle = center;
                    header.CreateCell(30, CellType.String).SetCellValue("27day");
                    header.GetCell(30).CellStyle = center;
                    header.CreateCell(31, CellType.String).SetCellValue("28day");
                    header.GetCell(31).CellStyle = center;
                    header.CreateCell(32, CellType.String).SetCellValue("29day");
                    header.GetCell(32).CellStyle = center;
                    header.CreateCell(33, CellType.String).SetCellValue("30day");
                    header.GetCell(33).CellStyle = center;
                    // All 31 day columns are written for every month. The code does not shorten
                    // the header for months with fewer days.
                    header.CreateCell(34, CellType.String).SetCellValue("31day");
                    header.GetCell(34).CellStyle = center;

                    int rowindex = 1; // 첫줄 헤더, 2줄 째 부터
                    foreach (var row in listExcel)
                    {
                        IRow rows = excelSheet.CreateRow(rowindex);
                        rows.CreateCell(0, CellType.String).SetCellValue(row.Barcode);
                        rows.CreateCell(1, CellType.String).SetCellValue(row.ProductName);
                        rows.CreateCell(2, CellType.String).SetCellValue(row.Location);
                        rows.CreateCell(3, CellType.String).SetCellValue(row.Category);
                        // Each DayN value goes into column N + 3 as a numeric cell, matching the
                        // header. For example, Day15 lands in column 18 under "15day".
                        rows.CreateCell(4, CellType.Numeric).SetCellValue(row.Day1);
                        rows.CreateCell(5, CellType.Numeric).SetCellValue(row.Day2);
                        rows.CreateCell(6, CellType.Numeric).SetCellValue(row.Day3);
                        rows.CreateCell(7, CellType.Numeric).SetCellValue(row.Day4);
                        rows.CreateCell(8, CellType.Numeric).SetCellValue(row.Day5);
                        rows.CreateCell(9, CellType.Numeric).SetCellValue(row.Day6);
                        rows.CreateCell(10, CellType.Numeric).SetCellValue(row.Day7);
                        rows.CreateCell(11, CellType.Numeric).SetCellValue(row.Day8);
                        rows.CreateCell(12, CellType.Numeric).SetCellValue(row.Day9);
                        rows.CreateCell(13, CellType.Numeric).SetCellValue(row.Day10);
                        rows.CreateCell(14, CellType.Numeric).SetCellValue(row.Day11);
                        rows.CreateCell(15, CellType.Numeric).SetCellValue(row.Day12);
                        rows.CreateCell(16, CellType.Numeric).SetCellValue(row.Day13);
                        rows.CreateCell(17, CellType.Numeric).SetCellValue(row.Day14);
                        rows.CreateCell(18, CellType.Numeric).SetCellValue(row.Day15);
                        rows.CreateCell(19, CellType.Numeric).SetCellValue(row.Day16);
                        rows.CreateCell(20, CellType.Numeric).SetCellValue(row.Day17);
                        rows.CreateCell(21, CellType.Numeric).SetCellValue(row.Day18);
                        rows.CreateCell(22, CellType.Numeric).SetCellValue(row.Day19);
                        rows.CreateCell(23, CellType.Numeric).SetCellValue(row.Day20);
                        rows.CreateCell(24, CellType.Numeric).SetCellValue(row.Day21);
                        rows.CreateCell(25, CellType.Numeric).SetCellValue(row.Day22);
                        rows.CreateCell(26, CellType.Numeric).SetCellValue(row.Day23);
                        rows.CreateCell(27, CellType.Numeric).SetCellValue(row.Day24);
                        rows.CreateCell(28, CellType.Numeric).SetCellValue(row.Day25);
                        rows.CreateCell(29, CellType.Numeric).SetCellValue(row.Day26);
                        rows.CreateCell(30, CellType.Numeric).SetCellValue(row.Day27);
                        rows.CreateCell(31, CellType.Numeric).SetCellValue(row.Day28);
                        rows.CreateCell(32, CellType.Numeric).SetCellValue(row.Day29);
                        rows.CreateCell(33, CellType.Numeric).SetCellValue(row.Day30);
                        rows.CreateCell(34, CellType.Numeric).SetCellValue(row.Day31);
                        rowindex++;
                    }

                    // The write comes last, after all 35 columns of every row are set, so a
                    // partial sheet is never saved by a successful call.
                    using (FileStream fileStream = File.Create(path))
                    {
                        workbook.Write(fileStream);
                    };
                }
                catch (Exception error)
                {
                    path = string.Empty;
                    Console.WriteLine("ERROR: " + error.Message);
                    // The raw exception message is shown to the user in the alert, and the empty
                    // path is what the caller receives.
                    await Application.Current.MainPage.DisplayAlert("Err", error.Message, "OK");
                }
                finally
                {
                    workbook.Close();
                }
            }
            return path;
        }

        /// <summary>
        /// SupplierList Excel로 저장 → 공유
        /// </summary>
        public async Task<string> ToExcel(IList<PartnerDto> listExcel, string partnerType)
        {
            // "S" picks the first label; any other value, null included, picks "Customer". The
            // chosen label names both the file and the sheet.
            string partnerTypeName = partnerType == "S" ? "Suppiler" : "Customer";

            // The label is computed before the permission step, so it is ready even though the
            // export goes on whatever the permission result.
            if (!await PermissionMethods.AskForRequiredStoragePermission())
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
            }
            string path = string.Empty;
            if (listExcel.Count > 0)
            {
                IWorkbook workbook = new XSSFWorkbook();
                try
                {
                    string date = DateTime.Now.ToShortDateString();
                    date = date.Replace("/", "_");
                    // A customer export and a supplier export get different names, but two exports
                    // of the same kind on one day share a name.
                    path = Path.Combine(FileSystem.CacheDirectory, $"{partnerTypeName} List" + "_" + date + ".xlsx");

                    ISheet excelSheet = workbook.CreateSheet($"{partnerTypeName} List");
                    // Partner type and the used flag get narrow columns of 3000 units; the name
                    // and comment get the widest, at 7000.
                    excelSheet.SetColumnWidth(0, 3000);
                    excelSheet.SetColumnWidth(1, 7000);
                    excelSheet.SetColumnWidth(2, 5000);
                    excelSheet.SetColumnWidth(3, 5000);
                    excelSheet.SetColumnWidth(4, 3000);
                    excelSheet.SetColumnWidth(5, 7000);

                    ICellStyle center = workbook.CreateCellStyle();
                    center.Alignment = HorizontalAlignment.Center;
                    center.VerticalAlignment = VerticalAlignment.Center;

                    ICellStyle yellow = workbook.CreateCellStyle();
                    yellow.Alignment = HorizontalAlignment.Center;
                    yellow.VerticalAlignment = VerticalAlignment.Center;
                    yellow.FillForegroundColor = IndexedColors.LightYellow.Index;
                    yellow.FillPattern = FillPattern.SolidForeground;

                    IRow header = excelSheet.CreateRow(0);
                    // The Phone and Email captions are fixed English strings, and the other four
                    // come from AppResources. Partner type, partner name and the used flag get the
                    // yellow fill.
                    header.CreateCell(0, CellType.String).SetCellValue(AppResources.PartnerType);
                    header.GetCell(0).CellStyle = yellow;
                    header.CreateCell(1, CellType.String).SetCellValue(AppResources.PartnerName2);
                    header.GetCell(1).CellStyle = yellow;
                    header.CreateCell(2, CellType.String).SetCellValue("Phone");
                    header.GetCell(2).CellStyle = center;
                    header.CreateCell(3, CellType.String).SetCellValue("Email");
                    header.GetCell(3).CellStyle = center;
                    header.CreateCell(4, CellType.String).SetCellValue(AppResources.IsUsed);
                    header.GetCell(4).CellStyle = yellow;
                    header.CreateCell(5, CellType.String).SetCellValue(AppResources.Comment);
                    header.GetCell(5).CellStyle = center;

                    int rowindex = 1; // 첫줄 헤더, 2줄 째 부터
                    foreach (var row in listExcel)
                    {
                        IRow rows = excelSheet.CreateRow(rowindex);
                        // All six data cells are text cells, so this is the one sheet with no
                        // numeric column.
                        rows.CreateCell(0, CellType.String).SetCellValue(row.PartnerType);
                        rows.CreateCell(1, CellType.String).SetCellValue(row.PartnerName);
                        rows.CreateCell(2, CellType.String).SetCellValue(row.Phone);
                        rows.CreateCell(3, CellType.String).SetCellValue(row.Email);
                        rows.CreateCell(4, CellType.String).SetCellValue(row.IsUsed);
                        rows.CreateCell(5, CellType.String).SetCellValue(row.Comment);
                        rowindex++;
                    }

                    using (FileStream fileStream = File.Create(path))
                    {
                        // As in the other overloads, the stream is closed by the using block
                        // before the workbook is closed.
                        workbook.Write(fileStream);
                    };
                }
                catch (Exception error)
                {
                    path = string.Empty;
                    Console.WriteLine("ERROR: " + error.Message);
                    await Application.Current.MainPage.DisplayAlert("Err", error.Message, "OK");
                }
                finally
                {
                    // The workbook is closed here on both outcomes, after the alert when something
                    // failed.
                    workbook.Close();
                }
            }
            return path;
        }

        /// <summary>
        /// OrderList Excel로 저장 → 공유
        /// </summary>
        public async Task<string> ToExcel(IList<OrderLineDto> listExcel, OrderDto order)
        {
            if (!await PermissionMethods.AskForRequiredStoragePermission())
            {
                // The same permission step as in the other exports; the order export runs even
                // when storage permission is refused.
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
            }
            string path = string.Empty;
            if (listExcel.Count > 0)
            {
                IWorkbook workbook = new XSSFWorkbook();
                // order is first read inside this try, so a null order ends in the catch with an
                // alert and an empty path rather than a thrown exception.
                try
                {
                    string date = DateTime.Now.ToShortDateString();
                    // The path below joins the order type, order date, partner name and this date
                    // with underscores. A null PartnerName becomes an empty slot, which leaves two
                    // underscores in a row.
                    date = date.Replace("/", "_");
                    // The file name is built from order fields. A '/' in the partner name is
                    // swapped for '_' like the date's, so it cannot act as a folder separator.
                    path = Path.Combine(FileSystem.CacheDirectory, $"{order.OrderTypeName}_{order.OrderDate}_{order.PartnerName?.Replace("/", "_")}" + "_" + date + ".xlsx");

                    // The sheet name includes the order ID, so it differs between orders even when
                    // type and date match. Excel's 31-character limit and forbidden characters
                    // apply here too, and breaking them sends the export to the catch.
                    ISheet excelSheet = workbook.CreateSheet($"{order.ID}_{order.OrderTypeName}_{order.OrderDate}");
                    // Barcode gets 5000 units, product name 7000, quantity 3000 and location 4000,
                    // matching columns 0 to 3 of the header below.
                    excelSheet.SetColumnWidth(0, 5000);
                    excelSheet.SetColumnWidth(1, 7000);
                    excelSheet.SetColumnWidth(2, 3000);
                    excelSheet.SetColumnWidth(3, 4000);
                    excelSheet.SetColumnWidth(4, 3000);
                    excelSheet.SetColumnWidth(5, 3000);

                    ICellStyle center = workbook.CreateCellStyle();
                    center.Alignment = HorizontalAlignment.Center;
                    center.VerticalAlignment = VerticalAlignment.Center;

                    ICellStyle yellow = workbook.CreateCellStyle();
                    yellow.Alignment = HorizontalAlignment.Center;
                    yellow.VerticalAlignment = VerticalAlignment.Center;
                    yellow.FillForegroundColor = IndexedColors.LightYellow.Index;
                    yellow.FillPattern = FillPattern.SolidForeground;

                    // The Barcode and Quantity captions get the yellow fill, while product name
                    // and location are only centered.
                    IRow header = excelSheet.CreateRow(0);
                    header.CreateCell(0, CellType.String).SetCellValue(AppResources.Barcode);
                    header.GetCell(0).CellStyle = yellow;
                    header.CreateCell(1, CellType.String).SetCellValue(AppResources.ProductName);
                    header.GetCell(1).CellStyle = center;
                    header.CreateCell(2, CellType.String).SetCellValue(AppResources.Quantity);
                    header.GetCell(2).CellStyle = yellow;
                    header.CreateCell(3, CellType.String).SetCellValue(AppResources.Location);
                    header.GetCell(3).CellStyle = center;

                    // styleR sets only horizontal centering, with no vertical alignment. It is
                    // applied to the Location cell of each data row and is the one data-cell style
                    // in the file.
                    ICellStyle styleR = workbook.CreateCellStyle();
                    styleR.Alignment = HorizontalAlignment.Center;

                    int rowindex = 1; // 첫줄 헤더, 2줄 째 부터
                    foreach (var row in listExcel)
                    {
                        IRow rows = excelSheet.CreateRow(rowindex);
                        rows.CreateCell(0, CellType.String).SetCellValue(row.Barcode);
                        rows.CreateCell(1, CellType.String).SetCellValue(row.ProductName);
                        // The quantity written is ConfirmQty, as a numeric cell under the Quantity
                        // caption in column 2.
                        rows.CreateCell(2, CellType.Numeric).SetCellValue(row.ConfirmQty);
                        // The Location cell is kept in a variable so its style can be set after
                        // the value, unlike the other cells, which are written in a single chained
                        // call.
                        ICell cell = rows.CreateCell(3, CellType.String);
                        cell.SetCellValue(row.Location);
                        cell.CellStyle = styleR;
                        rowindex++;
                    }

                    // Saves the order sheet to the cache path built above, replacing any file of
                    // the same name.
                    using (FileStream fileStream = File.Create(path))
                    {
                        workbook.Write(fileStream);
                    };
                }
                catch (Exception error)
                {
                    path = string.Empty;
                    Console.WriteLine("ERROR: " + error.Message);
                    await Application.Current.MainPage.DisplayAlert("Err", error.Message, "OK");
                }
                finally
                {
                    workbook.Close();
                }
            }
            // Returns the written file's path for sharing, or an empty string when the list was
            // empty or any step failed.
            return path;
        }
    }
}
