/*
 * Checks the three stock reports (real-time, daily by month, and the dated book) by recording
 * stock movements straight into the database and reading the numbers each report's view model
 * shows. MoveAsync records one movement as an order of a given type and date with a single line
 * whose ordered and confirmed quantities are equal. Open starts the app and pushes a report page
 * from a main-page command. In the expected totals, IB orders raise stock, OB orders lower it, and
 * an SA line with a negative quantity lowers it too. Each test uses its own products, so reports
 * filtered by barcode or category see only those.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Gms.Vision;
using VisionInventory.Controls;
using VisionInventory.Data;
using VisionInventory.Models;
using VisionInventory.ViewModels;
using VisionInventory.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace VisionInventory.Tests
{
    public class ReportTests
    {
        static async Task MoveAsync(ProductModel product, string orderType, string date, int qty)
        {
            // The date is passed as a year-month-day string; the reports later match rows by the
            // same format.
            var order = await AppHost.NewOrderAsync(orderType, 0, date);
            await (await InventoryDB.Instance).InsertAsync(new OrderLineModel { OrderID = order.ID, ProductID = product.ID, OrderQty = qty, ConfirmQty = qty });
        }

        static Page Open(Func<MainAppViewModel, System.Windows.Input.ICommand> button)
        {
            AppHost.Start();
            button((MainAppViewModel)AppHost.TopPage.BindingContext).Run();
            // A count of two means the main page with the report page pushed over it; this waits
            // for the push, not for any data.
            AppHost.Until(() => AppHost.Navigation.NavigationStack.Count == 2, "the report page");
            return AppHost.TopPage;
        }

        [Fact]
        public async Task RealTimeListsStockFiltersSortsAndTakesAScannedBarcode()
        {
            var category = "Cat" + AppHost.NewBarcode();
            var small = await AppHost.NewProductAsync("Bolt");
            var large = await AppHost.NewProductAsync("Nut");
            // UpdateAsync writes a new model with only these fields, giving both products location
            // A1 and a category unique to this run, so the search returns exactly these two.
            await (await InventoryDB.Instance).UpdateAsync(new ProductModel { ID = small.ID, ProductName = "Bolt", Barcode = small.Barcode, Location = "A1", Category = category });
            await (await InventoryDB.Instance).UpdateAsync(new ProductModel { ID = large.ID, ProductName = "Nut", Barcode = large.Barcode, Location = "A1", Category = category });
            await MoveAsync(small, "IB", "2026-01-05", 3);
            await MoveAsync(large, "IB", "2026-01-05", 9);
            var page = Open(m => m.InventoryRealTimeCommand);
            var vm = (InventoryRealTimeViewModel)page.BindingContext;

            vm.Category = category;
            vm.SearchCommand.Run();
            AppHost.Until(() => vm.Inventorys.Count == 2 && vm.IsControlEnable, "the stock");
            // Tapping the InventoryQty header sorts by quantity, here largest first: 9 before 3.
            page.Find<DataGridHeader>(h => h.FieldName == "InventoryQty").Tap();
            Assert.Equal(new[] { 9.0, 3.0 }, vm.Inventorys.Select(i => i.InventoryQty));

            // Typing "Bo" filters the listed rows by name at once, with no new search run, leaving
            // only Bolt.
            page.Find<ExtendedEntry>(e => e.Placeholder == "Product Name").Text = "Bo";
            Assert.Equal(small.Barcode, vm.Inventorys.Single().Barcode);

            CameraSource.Running.Capture(new Android.Gms.Vision.Barcodes.Barcode { RawValue = large.Barcode, Format = Android.Gms.Vision.Barcodes.BarcodeFormat.Code128, BoundingBox = new Android.Graphics.Rect(10, 10, 50, 50) });
            AppHost.Until(() => vm.Barcode == large.Barcode, "the scanned barcode");
            // The scan sets Barcode to Nut's while "Bo" is still in the name box, and no row
            // matches both.
            Assert.Empty(vm.Inventorys);
            // Clearing the name box leaves the scanned barcode filtering.
            page.Find<ExtendedEntry>(e => e.Placeholder == "Product Name").Text = "";
            Assert.Equal(large.Barcode, vm.Inventorys.Single().Barcode);
        }

        [Fact]
        public async Task DailyWorksEachDaysClosingStockBackFromTheLiveStock()
        {
            var product = await AppHost.NewProductAsync();
            // Worked through: 48 in the earlier month gives 48 up to day 9, the +5 on day 10 gives
            // 53 through day 15, and the −3 on day 20 gives 50, held to day 31.
            await MoveAsync(product, "IB", "2026-02-01", 48);
            await MoveAsync(product, "IB", "2026-03-10", 5);
            await MoveAsync(product, "OB", "2026-03-20", 3);
            var page = Open(m => m.InventoryDailyCommand);
            var vm = (InventoryDailyViewModel)page.BindingContext;

            // One day of the month is enough to pick the whole month; every day column from Day1
            // to Day31 is filled.
            vm.InventoryDate = new DateTime(2026, 3, 15);
            vm.Barcode = product.Barcode;
            vm.SearchCommand.Run();

            AppHost.Until(() => vm.Inventorys.Count == 1 && vm.IsControlEnable, "the month");
            var row = vm.Inventorys[0];
            Assert.Equal((48.0, 53.0, 53.0, 50.0, 50.0), (row.Day9, row.Day10, row.Day15, row.Day20, row.Day31));

            // A name that matches nothing still filters after the location box is cleared.
            var boxes = page.Descendants().OfType<ExtendedEntry>().ToList();
            // boxes[0] is taken as the name box and boxes[1] as the location box, so this relies
            // on the order of the ExtendedEntry controls in the page.
            boxes[0].Text = "zz";
            boxes[1].Text = "A1";
            boxes[1].Text = "";
            Assert.Empty(vm.Inventorys);
        }

        [Fact]
        public async Task BookShowsOpeningMovementsAndClosingForTheBarcodeSearched()
        {
            var product = await AppHost.NewProductAsync();
            await MoveAsync(product, "IB", "2026-04-01", 20);
            await MoveAsync(product, "IB", "2026-04-02", 10);
            await MoveAsync(product, "OB", "2026-04-02", 4);
            var page = Open(m => m.InventoryBookCommand);
            var vm = (InventoryBookViewModel)page.BindingContext;

            page.Find<SearchBar>().Text = product.Barcode;
            // From the 2nd to the 4th inclusive gives three rows. On the 2nd the opening AA is 20
            // from the 1st, IB adds 10 and OB takes 4, so the closing ZZ is 20 + 10 − 4 = 26.
            vm.DateFrom = new DateTime(2026, 4, 2);
            vm.DateTo = new DateTime(2026, 4, 4);
            vm.SearchCommand.Run();

            AppHost.Until(() => vm.Inventorys.Count == 3 && vm.IsControlEnable, "the ledger");
            var row = vm.Inventorys.Single(r => r.InventoryDate == "2026-04-02");
            Assert.Equal(("04-02", 20.0, 10.0, 4.0, 26.0), (row.InventoryDateShort, row.AA, row.IB, row.OB, row.ZZ));
            row = vm.Inventorys.Single(r => r.InventoryDate == "2026-04-04");
            // A day with no movements carries the previous closing forward: opening and closing
            // are both 26, with IB 0.
            Assert.Equal((26.0, 0.0, 26.0), (row.AA, row.IB, row.ZZ));
        }

        [Fact]
        public async Task AnEarlierMonthAndPeriodLeaveOutTheMovementsAfterThem()
        {
            var apple = await AppHost.NewProductAsync("Apple");
            var carrot = await AppHost.NewProductAsync("Carrot");
            // The last two apple moves and the carrot move fall in the following month, after both
            // the month and the period checked below.
            await MoveAsync(apple, "IB", "2026-10-05", 10);
            await MoveAsync(apple, "OB", "2026-10-12", 3);
            await MoveAsync(apple, "SA", "2026-10-20", -2);
            await MoveAsync(apple, "IB", "2026-11-03", 4);
            await MoveAsync(carrot, "IB", "2026-11-03", 7);
            await MoveAsync(apple, "OR", "2026-11-20", 1);
            var daily = (InventoryDailyViewModel)Open(m => m.InventoryDailyCommand).BindingContext;

            daily.InventoryDate = new DateTime(2026, 10, 15);
            daily.Barcode = apple.Barcode;
            daily.SearchCommand.Run();
            AppHost.Until(() => daily.Inventorys.Count == 1 && daily.IsControlEnable, "the month");
            var row = daily.Inventorys[0];
            // In the month checked: 0 before day 5, 10 after the inbound, 10 − 3 = 7 after day 12,
            // and 7 − 2 = 5 after the adjustment on day 20. It stays 5 at month end because the
            // next month's inbound 4 and line of 1 are left out.
            Assert.Equal((0.0, 10.0, 7.0, 5.0, 5.0), (row.Day4, row.Day5, row.Day12, row.Day20, row.Day31));
            daily.Barcode = carrot.Barcode;
            daily.SearchCommand.Run();
            AppHost.Until(() => daily.Inventorys.Count == 1 && daily.Inventorys[0].Barcode == carrot.Barcode && daily.IsControlEnable, "the month");
            // Carrot only moves in the next month, so every day of this month stays 0.
            Assert.Equal((0.0, 0.0), (daily.Inventorys[0].Day1, daily.Inventorys[0].Day31));

            var book = (InventoryBookViewModel)Open(m => m.InventoryBookCommand).BindingContext;
            book.Barcode = apple.Barcode;
            book.DateFrom = new DateTime(2026, 10, 4);
            book.DateTo = new DateTime(2026, 10, 13);
            book.SearchCommand.Run();
            // Days 4 to 13 inclusive give ten rows. Day 5 opens at 0 and closes at 10, and day 13
            // closes at 7 because the adjustment on day 20 falls outside.
            AppHost.Until(() => book.Inventorys.Count == 10 && book.IsControlEnable, "the ledger");
            var day = book.Inventorys.Single(r => r.InventoryDate == "2026-10-05");
            Assert.Equal((0.0, 10.0), (day.AA, day.ZZ));
            Assert.Equal(7.0, book.Inventorys.Single(r => r.InventoryDate == "2026-10-13").ZZ);
        }

        [Fact]
        public async Task ExportSharesTheListedStockAndNothingWhenEmpty()
        {
            var product = await AppHost.NewProductAsync();
            await MoveAsync(product, "IB", "2026-01-05", 2);
            var vm = (InventoryRealTimeViewModel)Open(m => m.InventoryRealTimeCommand).BindingContext;
            // Before any search the list is empty, so export must share no file.
            AppHost.Export(vm.ExportToExcelCommand, () => vm.IsControlEnable, expectFile: false);

            vm.Barcode = product.Barcode;
            vm.SearchCommand.Run();
            AppHost.Until(() => vm.Inventorys.Count == 1 && vm.IsControlEnable, "the stock");
            using var workbook = AppHost.Export(vm.ExportToExcelCommand, () => vm.IsControlEnable);

            var row = workbook.GetSheetAt(0).GetRow(1);
            // The barcode is taken as the first text cell of the first data row, so numeric cells
            // before it in the row don't matter.
            Assert.Equal(product.Barcode, row.Cells.First(c => c.CellType == NPOI.SS.UserModel.CellType.String).StringCellValue);
        }
    }
}
