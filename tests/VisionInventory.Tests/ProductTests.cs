/*
 * Drives the product list, the product entry page and the spreadsheet import and export end to end
 * through the app's own commands and pages, checking results both on screen and in the database.
 * Each test makes its own product with a fresh barcode, so tests can share one database without
 * matching each other's rows. OpenAsync is the entry point for every test: it starts the app,
 * opens the list from the main page and waits for it to load. AddNew then pushes the entry page
 * from that list, and Fill types into that page's fields.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Gms.Vision;
using VisionInventory.Data;
using VisionInventory.Models;
using VisionInventory.ViewModels;
using VisionInventory.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace VisionInventory.Tests
{
    public class ProductTests
    {
        /// <summary>
        /// Opens the list, which holds at least the product made here, once it has loaded.
        /// </summary>
        static async Task<(ProductPage Page, ProductViewModel Vm)> OpenAsync()
        {
            // A product is created before the list opens so that the wait on Products.Count below
            // can finish even on an empty database.
            await AppHost.NewProductAsync();
            AppHost.Start();
            ((MainAppViewModel)AppHost.TopPage.BindingContext).ProductCommand.Run();
            AppHost.Until(() => AppHost.TopPage is ProductPage, "the product page");
            var page = (ProductPage)AppHost.TopPage;
            var vm = (ProductViewModel)page.BindingContext;
            // Waiting on IsBusy as well as on the count keeps callers from reading the list while
            // a load is still marked as running.
            AppHost.Until(() => vm.Products.Count > 0 && !vm.IsBusy, "the products");
            return (page, vm);
        }

        static ProductNewPage AddNew(ProductViewModel vm)
        {
            vm.AddNewCommand.Run();
            AppHost.Until(() => AppHost.TopPage is ProductNewPage, "the new product page");
            return (ProductNewPage)AppHost.TopPage;
        }

        /// <summary>
        /// Index2 takes the product name, Index3 the location and Index5 the cost, as the saved
        /// product in the scanned-barcode test shows with "Valve", "B2" and 3.5. The barcode entry
        /// is left alone, so callers set it themselves.
        /// </summary>
        static void Fill(ProductNewPage page, string name, string location = "B2")
        {
            page.FindByName<Entry>("Index2").Text = name;
            page.FindByName<Entry>("Index3").Text = location;
            page.FindByName<Entry>("Index5").Text = "3.5";
        }

        [Fact]
        public async Task ListLoadsAllProductsAndTheSearchBarFilters()
        {
            var product = await AppHost.NewProductAsync("Gasket " + AppHost.NewBarcode());
            var (page, vm) = await OpenAsync();
            Assert.Contains(vm.Products, p => p.Barcode == product.Barcode);

            // The first ten characters are "Gasket " plus the first three characters of the fresh
            // barcode, so a leading part of the name is enough to narrow the list to this one
            // product.
            page.Find<SearchBar>().Text = product.ProductName.Substring(0, 10);
            Assert.Equal(product.Barcode, vm.Products.Single().Barcode);
            // The same box also matches on barcode; here the whole barcode is the only search
            // text.
            page.Find<SearchBar>().Text = product.Barcode;
            Assert.Equal(product.ProductName, vm.Products.Single().ProductName);
        }

        [Fact]
        public async Task NewProductWithAScannedBarcodeIsSavedAndComesFirst()
        {
            var (_, vm) = await OpenAsync();
            var page = AddNew(vm);
            var newVm = (ProductNewViewModel)page.BindingContext;
            // A new product opens editable: Edit is disabled and Save enabled, the reverse of
            // opening an existing product.
            Assert.Equal((false, true), (page.FindByName<ToolbarItem>("ToolbarItemPrimaryEdit").IsEnabled, page.FindByName<ToolbarItem>("ToolbarItemPrimarySave").IsEnabled));
            var barcode = AppHost.NewBarcode();

            newVm.BarcodeScanCommand.Run(page.FindByName<Views.CameraPreview>("scannerControl"));
            // Capture hands the running camera source a detection with the fresh barcode, and the
            // scan writes it into the page's first Entry.
            CameraSource.Running.Capture(new Android.Gms.Vision.Barcodes.Barcode { RawValue = barcode, Format = Android.Gms.Vision.Barcodes.BarcodeFormat.Code128, BoundingBox = new Android.Graphics.Rect(0, 0, 10, 10) });
            AppHost.Until(() => page.Find<Entry>().Text == barcode, "the scanned barcode");
            Fill(page, "Valve");
            newVm.SaveCommand.Run(page);

            // The new product must sit at index 0, so the list shows it first; IsUsed comes back
            // as "Y" even though Fill never sets it.
            AppHost.Until(() => AppHost.TopPage is ProductPage && vm.Products[0].Barcode == barcode, "the new product");
            Assert.Equal(("Valve", "B2", 3.5, "Y"), (vm.Products[0].ProductName, vm.Products[0].Location, vm.Products[0].Cost, vm.Products[0].IsUsed));
        }

        [Fact]
        public async Task EmptyFieldOrKnownBarcodeIsRefused()
        {
            var known = await AppHost.NewProductAsync();
            var (_, vm) = await OpenAsync();
            var page = AddNew(vm);
            var newVm = (ProductNewViewModel)page.BindingContext;

            // Only the barcode is filled, so the save stops at the empty name and the snackbar
            // names Product Name.
            page.Find<Entry>().Text = AppHost.NewBarcode();
            newVm.SaveCommand.Run(page);
            AppHost.WaitForOutput("[snackbar] Please Input : Product Name");

            page.Find<Entry>().Text = known.Barcode;
            Fill(page, "Copy");
            newVm.SaveCommand.Run(page);
            AppHost.WaitForOutput($"[snackbar] {known.Barcode} Barcode is already registered");

            // Both refusals leave the entry page open, and the known product keeps the name
            // "Widget" it was created with rather than taking "Copy".
            Assert.Same(page, AppHost.TopPage);
            Assert.Equal("Widget", (await (await InventoryDB.Instance).GetProduct4BarcodeAsync(known.Barcode)).ProductName);
        }

        [Fact]
        public async Task ViewIsReadOnlyUntilEditThenSaves()
        {
            var product = await AppHost.NewProductAsync();
            var (listPage, vm) = await OpenAsync();
            // Row finds the visual row bound to this product and keeps it, so its labels can be
            // checked after the save without reopening the list.
            var row = listPage.Find<CollectionView>().Row(vm.Products.Single(p => p.Barcode == product.Barcode));
            vm.ViewCommand.Run(row.BindingContext);
            AppHost.Until(() => AppHost.TopPage is ProductNewPage, "the product");
            var page = (ProductNewPage)AppHost.TopPage;
            var viewVm = (ProductNewViewModel)page.BindingContext;
            var edit = page.FindByName<ToolbarItem>("ToolbarItemPrimaryEdit");
            var save = page.FindByName<ToolbarItem>("ToolbarItemPrimarySave");
            // An existing product opens read-only: Edit is enabled, while Save and the first Entry
            // stay disabled until EditCommand runs.
            Assert.Equal((true, false, false), (edit.IsEnabled, save.IsEnabled, page.Find<Entry>().IsEnabled));

            viewVm.EditCommand.Run(page);
            Assert.Equal((true, true), (save.IsEnabled, page.Find<Entry>().IsEnabled));
            Fill(page, "Widget XL");
            viewVm.SaveCommand.Run(page);

            AppHost.Until(() => AppHost.TopPage is ProductPage, "the list");
            Assert.Equal("Widget XL", (await (await InventoryDB.Instance).GetProduct4BarcodeAsync(product.Barcode)).ProductName);
            // The first three labels of the same row show barcode, location and the new name, so
            // the list updates that row in place after the save.
            Assert.Equal(new[] { product.Barcode, "B2", "Widget XL" }, row.Descendants().OfType<Label>().Take(3).Select(l => l.Text));
        }

        [Fact]
        public async Task ImportInsertsNewBarcodesAndUpdatesKnownOnes()
        {
            var known = await AppHost.NewProductAsync();
            var fresh = AppHost.NewBarcode();
            var file = Path.Combine(FileSystem.CacheDirectory, "products.xlsx");
            // The first row names the columns; the known barcode gets an update and the fresh one
            // an insert, so the alert reports one of each.
            OrderLineTests.WriteSheet(file, new object[] { "Barcode", "Name", "Location", "Category", "Cost", "Price", "IsUsed", "Comment" },
                new object[] { known.Barcode, "Renamed", "C3", "Parts", 1, 2, "Y", "" },
                new object[] { fresh, "Imported", "C4", "Parts", 3, 4, "Y", "new" });
            var (_, vm) = await OpenAsync();

            AppHost.Import(vm.ImportToExcelCommand, file, "[alert] Import Product: Insert Count : 1\nUpdate Count : 1");

            var db = await InventoryDB.Instance;
            Assert.Equal("Renamed", (await db.GetProduct4BarcodeAsync(known.Barcode)).ProductName);
            Assert.Equal(("Imported", 4.0), ((await db.GetProduct4BarcodeAsync(fresh)).ProductName, (await db.GetProduct4BarcodeAsync(fresh)).Price));

            // A sheet of barcode and name alone makes products in use.
            var plain = AppHost.NewBarcode();
            // WriteSheet overwrites the same file, so this import sees only the one new row and
            // reports no updates.
            OrderLineTests.WriteSheet(file, new[] { "Barcode", "Name" }, new object[] { plain, "Plain" });
            AppHost.Import(vm.ImportToExcelCommand, file, "[alert] Import Product: Insert Count : 1\nUpdate Count : 0");
            Assert.Equal("Plain", (await db.GetProduct4BarcodeAsync(plain)).ProductName);
        }

        [Fact]
        public async Task ExportSharesTheListAndNothingWhenEmpty()
        {
            var product = await AppHost.NewProductAsync();
            var (page, vm) = await OpenAsync();
            // A filter that matches nothing leaves the list empty, and exporting then must share
            // no file.
            page.Find<SearchBar>().Text = "no such product";
            AppHost.Export(vm.ExportToExcelCommand, () => vm.IsControlEnable, expectFile: false);

            page.Find<SearchBar>().Text = product.Barcode;
            using var workbook = AppHost.Export(vm.ExportToExcelCommand, () => vm.IsControlEnable);

            // Row index 1 holds the one listed product, and its first cell is the barcode.
            Assert.Equal(product.Barcode, workbook.GetSheetAt(0).GetRow(1).GetCell(0).StringCellValue);
        }
    }
}
