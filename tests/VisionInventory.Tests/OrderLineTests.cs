/*
 * Drives the order-lines screen end to end. Each test makes its own products and orders through
 * AppHost and opens the lines page the way a user would, from the main screen through the order
 * list. It then types barcodes into the page's entry and checks both the view model's lines and
 * the stock read back from InventoryDB. The page does its loading and saving in the background, so
 * results are polled with AppHost.Until rather than read at once. WriteSheet here also builds the
 * import file for the partner tests, and the test that turns IsScanDuplicate on sets it back to
 * false when it ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NPOI.XSSF.UserModel;
using VisionInventory.Controls;
using VisionInventory.Data;
using VisionInventory.Helpers;
using VisionInventory.Models;
using VisionInventory.ViewModels;
using VisionInventory.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace VisionInventory.Tests
{
    public class OrderLineTests
    {
        /// <summary>
        /// Opens the order's lines page from the main screen, as a tap on the order does.
        /// </summary>
        internal static async Task<(OrderLinePage Page, OrderLineViewModel Vm, OrderModel Order)> OpenAsync(string orderType, int partnerID = 0)
        {
            // The order is stored before the app starts, and the wait for it below still allows
            // for the list loading it later.
            var order = await AppHost.NewOrderAsync(orderType, partnerID);
            AppHost.Start();
            var main = (MainAppViewModel)AppHost.TopPage.BindingContext;
            (orderType == "SA" ? main.StockAdjustCommand : orderType.StartsWith("I") ? main.InboundCommand : main.OutboundCommand).Run();
            // Each navigation completes asynchronously, so the test waits for the expected page to
            // reach the top before reading its binding context.
            AppHost.Until(() => AppHost.TopPage is OrderPage, "the order page");
            var orders = (OrderViewModel)AppHost.TopPage.BindingContext;
            // The order list fills after the page opens, and tapping before this order appears
            // would find no row to pass.
            AppHost.Until(() => orders.Orders.Any(o => o.ID == order.ID), "the order");
            // Runs the command that a tap on the row would, passing the order item taken from the
            // list.
            orders.LineItemTappedCommand.Run(orders.Orders.Single(o => o.ID == order.ID));
            AppHost.Until(() => AppHost.TopPage is OrderLinePage, "the lines page");
            var page = (OrderLinePage)AppHost.TopPage;
            // The lines load as the page opens; a person looks at them before scanning.
            await Task.Delay(300);
            return (page, (OrderLineViewModel)page.BindingContext, order);
        }

        /// <summary>
        /// Sets the new-product entry's text and raises its completed event, as finishing input on
        /// the entry would, so the page goes through its normal barcode handling.
        /// </summary>
        internal static void Type(OrderLinePage page, string barcode)
        {
            var entry = page.FindByName<ExtendedEntry>("txtNewProduct");
            entry.Text = barcode;
            entry.SendCompleted();
        }

        /// <summary>
        /// Reads the product's current stock straight from the database, not from the view model.
        /// </summary>
        static async Task<int> StockAsync(ProductModel product) => await (await InventoryDB.Instance).GetInventoryAsync(product.ID);

        // Read off the main thread, so that a wait on the main thread may block on it.
        static Task<int> SavedQtyAsync(OrderModel order, ProductModel product) => Task.Run(async () =>
            (await (await InventoryDB.Instance).GetOrderLineAsync(order.ID)).Where(l => l.ProductID == product.ID).Sum(l => l.ConfirmQty));

        [Fact]
        public async Task TypedBarcodeAddsItsLineAndMovesStock()
        {
            var product = await AppHost.NewProductAsync();
            var (page, vm, order) = await OpenAsync("OB");

            Type(page, product.Barcode);

            // The line appears only after the barcode lookup and save finish, so the count is
            // polled.
            AppHost.Until(() => vm.OrderLines.Count == 1, "the line");
            Assert.Equal(product.Barcode, vm.OrderLines[0].Barcode);
            Assert.Equal(1, vm.SelectedOrder.ItemCount);
            Assert.StartsWith("(1)", vm.Title);
            // One unit on an outbound order takes a fresh product from 0 to -1, so stock is
            // allowed to go below zero here.
            Assert.Equal(-1, await StockAsync(product));
            // A successful scan clears the entry, ready for the next barcode.
            Assert.Equal(string.Empty, vm.NewProduct);
        }

        [Fact]
        public async Task UnknownOrEmptyBarcodeAddsNothing()
        {
            var (page, vm, _) = await OpenAsync("IB");
            // Taken before typing, so that the message awaited below can come only from these two
            // entries.
            AppHost.TakeOutput();

            Type(page, "unknown-" + AppHost.NewBarcode());
            // A blank entry is typed as well; only the unknown barcode's message is awaited, and
            // neither entry adds a line.
            Type(page, "   ");

            AppHost.WaitForOutput("[snackbar] This is an unregistered barcode");
            Assert.Empty(vm.OrderLines);
        }

        [Fact]
        public async Task StockAdjustLineStartsAtStockOnHand()
        {
            // Four units come in on an inbound order first, so the product has stock 4 before the
            // stock-adjust order is opened.
            var product = await AppHost.NewProductAsync();
            var inbound = await AppHost.NewOrderAsync("IB");
            await (await InventoryDB.Instance).InsertAsync(new OrderLineModel { OrderID = inbound.ID, ProductID = product.ID, OrderQty = 4, ConfirmQty = 4 });
            var (page, vm, _) = await OpenAsync("SA");

            Type(page, product.Barcode);

            AppHost.Until(() => vm.OrderLines.Count == 1, "the line");
            // A stock-adjust line starts with order and inventory quantities both at stock on hand
            // (4) and a confirmed count of 0, so adding it leaves stock unchanged at 4.
            Assert.Equal((4, 4, 0), (vm.OrderLines[0].OrderQty, vm.OrderLines[0].InventoryQty, vm.OrderLines[0].ConfirmQty));
            Assert.Equal(4, await StockAsync(product));
        }

        [Fact]
        public async Task SameBarcodeCountsUpOrAddsALineAsTheSettingsSay()
        {
            var product = await AppHost.NewProductAsync();
            // With duplicates off and duplicate counting on, a second scan of the same barcode
            // raises the existing line's confirmed quantity instead of adding a line.
            Settings.Instance.IsScanDuplicate = false;
            Settings.Instance.IsScanDuplicateCount = true;
            var (page, vm, order) = await OpenAsync("IB");
            Type(page, product.Barcode);
            // Waiting for IsControlEnable as well keeps the second scan from being typed while the
            // first is still being saved.
            AppHost.Until(() => vm.OrderLines.Count == 1 && vm.IsControlEnable, "the line");

            Type(page, product.Barcode);

            AppHost.Until(() => vm.OrderLines[0].ConfirmQty == 2, "the count");
            // The view model's count can change before the database write does, so the stored sum
            // is polled separately.
            AppHost.Until(() => SavedQtyAsync(order, product).Result == 2, "the saved count");
            Assert.Single(vm.OrderLines);
            // Two confirmed units on the inbound line give stock 2.
            Assert.Equal(2, await StockAsync(product));

            // With duplicates on, the third scan becomes a separate line of one unit, bringing
            // stock to 3; the finally block turns the flag off again for later tests.
            Settings.Instance.IsScanDuplicate = true;
            try
            {
                Type(page, product.Barcode);
                AppHost.Until(() => vm.OrderLines.Count == 2, "the second line");
                Assert.Equal(3, await StockAsync(product));
            }
            finally
            {
                Settings.Instance.IsScanDuplicate = false;
            }
        }

        [Fact]
        public async Task RowButtonsAndTypedQuantityAreSaved()
        {
            var product = await AppHost.NewProductAsync();
            var (page, vm, order) = await OpenAsync("IB");
            Type(page, product.Barcode);
            AppHost.Until(() => vm.OrderLines.Count == 1 && vm.IsControlEnable, "the line");
            // The row's images are in minus-then-plus order: tapping images[1] takes the quantity
            // from 1 to 2, and images[0] takes it back to 1.
            var row = page.Find<CollectionView>().Row(vm.OrderLines[0]);
            var images = row.Descendants().OfType<Image>().ToList();

            images[1].Tap();
            // Each tap waits for the save and for the controls to be enabled again, so the next
            // tap starts from the saved value.
            AppHost.Until(() => SavedQtyAsync(order, product).Result == 2 && vm.IsControlEnable, "plus");
            images[0].Tap();
            AppHost.Until(() => SavedQtyAsync(order, product).Result == 1 && vm.IsControlEnable, "minus");
            // Changing the row entry's text is enough for the quantity to be saved; no completed
            // event is raised here.
            row.Find<ExtendedEntry>().Text = "12";
            AppHost.Until(() => SavedQtyAsync(order, product).Result == 12, "the typed quantity");

            Assert.Equal(12, vm.OrderLines[0].ConfirmQty);
            // Stock follows the last saved confirmed quantity, 12, not the sum of the steps.
            Assert.Equal(12, await StockAsync(product));
        }

        [Fact]
        public async Task DeletingCheckedLinesMovesStockBack()
        {
            var kept = await AppHost.NewProductAsync();
            var removed = await AppHost.NewProductAsync();
            var (page, vm, order) = await OpenAsync("IB");
            Type(page, kept.Barcode);
            AppHost.Until(() => vm.OrderLines.Count == 1, "the first line");
            Type(page, removed.Barcode);
            AppHost.Until(() => vm.OrderLines.Count == 2 && vm.IsControlEnable, "the second line");

            // Row 0 is the removed product's line, since only the kept line is left after the
            // delete, so lines are listed newest first; its checkbox marks it for the delete
            // command.
            page.Find<CollectionView>().Row(vm.OrderLines[0]).Find<CheckBox>().IsChecked = true;
            vm.LineItemDeleteCommand.Run();

            AppHost.Until(() => vm.OrderLines.Count == 1 && vm.IsControlEnable, "the delete");
            Assert.Equal(kept.Barcode, vm.OrderLines[0].Barcode);
            Assert.Equal(1, vm.SelectedOrder.ItemCount);
            // Stock 1 for the kept product and 0 for the removed one shows the delete reversed
            // only the removed line's movement.
            Assert.Equal((1, 0), (await StockAsync(kept), await StockAsync(removed)));
        }

        [Fact]
        public async Task HeaderTapSortsDescendingThenAscending()
        {
            var (page, vm, _) = await OpenAsync("IB");
            // The products are named B, C and A and scanned in that order, so neither the scan
            // order nor its reverse (A, C, B) matches either sorted order.
            foreach (var product in new[] { await AppHost.NewProductAsync("B"), await AppHost.NewProductAsync("C"), await AppHost.NewProductAsync("A") })
            {
                // Each scan waits for the count to grow by one, so the lines are added one at a
                // time.
                var count = vm.OrderLines.Count;
                Type(page, product.Barcode);
                AppHost.Until(() => vm.OrderLines.Count == count + 1, "the line");
            }
            var header = page.Find<DataGridHeader>(h => h.FieldName == "ProductName");

            // The first tap on the ProductName header sorts descending and the second ascending;
            // the asserts follow each tap with no wait, so the sort is applied at once.
            header.Tap();
            Assert.Equal(new[] { "C", "B", "A" }, vm.OrderLines.Select(l => l.ProductName));
            header.Tap();
            Assert.Equal(new[] { "A", "B", "C" }, vm.OrderLines.Select(l => l.ProductName));
        }

        [Fact]
        public async Task ImportAddsALinePerKnownBarcode()
        {
            var first = await AppHost.NewProductAsync();
            var second = await AppHost.NewProductAsync();
            var file = Path.Combine(FileSystem.CacheDirectory, "lines.xlsx");
            // A header row, two known barcodes with quantities 3 and 2, and one barcode that no
            // product has, which is expected to count as rejected.
            WriteSheet(file, new[] { "Barcode", "Name", "Qty" }, new object[] { first.Barcode, "x", 3 }, new object[] { second.Barcode, "y", 2 }, new object[] { "nope-" + AppHost.NewBarcode(), "z", 1 });
            var (page, vm, order) = await OpenAsync("IB");
            AppHost.TakeOutput();

            // The expected alert counts two inserts and one reject for the three data rows.
            AppHost.Import(vm.ImportToExcelCommand, file, "[alert] Import Product: Insert Count : 2\nReject Count : 1");

            AppHost.Until(() => vm.OrderLines.Count == 2, "the imported lines");
            // Each imported quantity moves its product's stock on the inbound order: 3 and 2.
            Assert.Equal((3, 2), (await StockAsync(first), await StockAsync(second)));

            // A sheet of barcode and name alone imports its lines with no quantity.
            var third = await AppHost.NewProductAsync();
            WriteSheet(file, new[] { "Barcode", "Name" }, new object[] { third.Barcode, "w" });
            AppHost.Import(vm.ImportToExcelCommand, file, "[alert] Import Product: Insert Count : 1\nReject Count : 0");
            AppHost.Until(() => vm.OrderLines.Count == 3, "the line from two columns");
        }

        /// <summary>
        /// Builds an .xlsx file with NPOI. Each inner array becomes one row, starting at row 0, and
        /// cells are filled left to right. Int values become numeric cells, and every other value
        /// is cast to string, so a value of any other type throws.
        /// </summary>
        internal static void WriteSheet(string path, params object[][] rows)
        {
            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet("Sheet1");
            for (var r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(r);
                for (var c = 0; c < rows[r].Length; c++)
                {
                    if (rows[r][c] is int number)
                        row.CreateCell(c).SetCellValue(number);
                    else
                        row.CreateCell(c).SetCellValue((string)rows[r][c]);
                }
            }
            // File.Create replaces any existing file, so tests can rewrite the same path between
            // imports.
            using (var stream = File.Create(path))
                workbook.Write(stream);
        }

        [Fact]
        public async Task ExportSharesTheLinesAndNothingWhenEmpty()
        {
            var product = await AppHost.NewProductAsync();
            // A supplier whose name contains a slash backs the order, and the assert on the shared
            // file's folder checks that the export still lands in the cache directory.
            var partner = new PartnerModel { PartnerType = "S", PartnerName = "North/South" };
            await (await InventoryDB.Instance).InsertAsync(partner);
            var (page, vm, _) = await OpenAsync("IB", partner.ID);
            // With no lines yet, the export is expected to share no file.
            AppHost.Export(vm.ExportToExcelCommand, () => vm.IsControlEnable, expectFile: false);

            Type(page, product.Barcode);
            AppHost.Until(() => vm.OrderLines.Count == 1 && vm.IsControlEnable, "the line");
            using var workbook = AppHost.Export(vm.ExportToExcelCommand, () => vm.IsControlEnable);

            Assert.Equal(FileSystem.CacheDirectory, Path.GetDirectoryName(Share.LastRequest.File.FullPath));
            // Row 0 holds the headers, so the first line's barcode is read from row 1, column 0.
            Assert.Equal(product.Barcode, workbook.GetSheetAt(0).GetRow(1).GetCell(0).StringCellValue);
        }

        [Fact]
        public async Task LeavingHandsTheItemCountBackToTheOrders()
        {
            var product = await AppHost.NewProductAsync();
            var (page, vm, order) = await OpenAsync("IB");
            Type(page, product.Barcode);
            AppHost.Until(() => vm.OrderLines.Count == 1, "the line");

            // Popping the lines page returns to the order list, whose row for this order must
            // already show the new item count with no reload run by the test.
            await AppHost.Navigation.PopAsync();

            var orders = (OrderViewModel)AppHost.TopPage.BindingContext;
            Assert.Equal(1, orders.Orders.Single(o => o.ID == order.ID).ItemCount);
        }
    }
}
