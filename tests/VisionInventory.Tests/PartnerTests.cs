/*
 * Drives the partner screen: listing suppliers and customers by type, narrowing by name, adding,
 * viewing and editing a partner, and importing and exporting sheets. Partners are stored directly
 * with a chosen type and IsUsed flag, and the screen is opened from the main page with Open.
 * Choose switches the shown type by checking the radio button whose value matches.
 * OrderLineTests.WriteSheet builds the import file.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VisionInventory.Data;
using VisionInventory.Models;
using VisionInventory.ViewModels;
using VisionInventory.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace VisionInventory.Tests
{
    public class PartnerTests
    {
        /// <summary>
        /// IsUsed defaults to "Y"; passing "N" makes a partner that the new-order page must not
        /// offer.
        /// </summary>
        static async Task<PartnerModel> NewPartnerAsync(string type, string name, string isUsed = "Y")
        {
            var partner = new PartnerModel { PartnerType = type, PartnerName = name, IsUsed = isUsed };
            await (await InventoryDB.Instance).InsertAsync(partner);
            return partner;
        }

        static (PartnerPage Page, PartnerViewModel Vm) Open()
        {
            AppHost.Start();
            ((MainAppViewModel)AppHost.TopPage.BindingContext).PartnerCommand.Run();
            AppHost.Until(() => AppHost.TopPage is PartnerPage, "the partner page");
            var page = (PartnerPage)AppHost.TopPage;
            return (page, (PartnerViewModel)page.BindingContext);
        }

        /// <summary>
        /// The button is found by its value, so the type code, not the label, picks it.
        /// </summary>
        static void Choose(PartnerPage page, string type) => page.Find<RadioButton>(r => (string)r.Value == type).IsChecked = true;

        [Fact]
        public async Task RadioShowsThatTypeAndTheSearchBarFiltersByName()
        {
            var supplier = await NewPartnerAsync("S", "Sup " + AppHost.NewBarcode());
            var customer = await NewPartnerAsync("C", "Cus " + AppHost.NewBarcode());
            var (page, vm) = Open();
            // Suppliers show first, so no choice is needed before checking them.
            AppHost.Until(() => vm.Partners.Any(p => p.ID == supplier.ID) && vm.IsControlEnable, "the suppliers");
            Assert.All(vm.Partners, p => Assert.Equal("S", p.PartnerType));

            Choose(page, "C");
            AppHost.Until(() => vm.Partners.Any(p => p.ID == customer.ID) && vm.IsControlEnable, "the customers");
            Assert.All(vm.Partners, p => Assert.Equal("C", p.PartnerType));
            // Setting the search text filters the list at once, and the unique name leaves one
            // row.
            page.Find<SearchBar>().Text = customer.PartnerName;
            Assert.Equal(customer.ID, vm.Partners.Single().ID);
        }

        [Fact]
        public async Task NewCustomerIsSavedFirstAndOfferedForOutboundOrdersWhileActive()
        {
            // An inactive customer lets the end of the test check that only active customers are
            // offered for outbound orders.
            var inactive = await NewPartnerAsync("C", "Gone " + AppHost.NewBarcode(), "N");
            var (page, vm) = Open();
            Choose(page, "C");
            AppHost.Until(() => (string)vm.SelectedType == "C" && vm.IsControlEnable, "the customers");
            vm.AddNewCommand.Run();
            AppHost.Until(() => AppHost.TopPage is PartnerNewPage, "the new partner page");
            var newPage = (PartnerNewPage)AppHost.TopPage;
            var name = "Client " + AppHost.NewBarcode();
            // The first entry takes the name, and the phone entry is found by its name Index2.
            newPage.Find<Entry>().Text = name;
            newPage.FindByName<Entry>("Index2").Text = "010-1234";
            ((PartnerNewViewModel)newPage.BindingContext).SaveCommand.Run(newPage);

            // New partners head the list, so the wait checks the first row's name.
            AppHost.Until(() => AppHost.TopPage is PartnerPage && vm.Partners.FirstOrDefault()?.PartnerName == name, "the new partner");
            // The new partner takes the type being shown, the phone typed in and IsUsed "Y".
            Assert.Equal(("C", "010-1234", "Y"), (vm.Partners[0].PartnerType, vm.Partners[0].Phone, vm.Partners[0].IsUsed));

            // Goes back to the main screen to open an outbound order, whose new-order page lists
            // customers.
            await AppHost.Navigation.PopAsync();
            ((MainAppViewModel)AppHost.TopPage.BindingContext).OutboundCommand.Run();
            AppHost.Until(() => AppHost.TopPage is OrderPage, "the outbound page");
            ((OrderViewModel)AppHost.TopPage.BindingContext).AddCommand.Run();
            AppHost.Until(() => AppHost.TopPage is OrderNewPage, "the new order page");
            var offered = ((OrderNewViewModel)AppHost.TopPage.BindingContext).PartnerList;
            AppHost.Until(() => offered.Any(p => p.PartnerName == name), "the offered customer");
            Assert.DoesNotContain(offered, p => p.ID == inactive.ID);
        }

        [Fact]
        public void EmptyNameIsRefused()
        {
            var (_, vm) = Open();
            vm.AddNewCommand.Run();
            AppHost.Until(() => AppHost.TopPage is PartnerNewPage, "the new partner page");
            var page = (PartnerNewPage)AppHost.TopPage;

            ((PartnerNewViewModel)page.BindingContext).SaveCommand.Run(page);

            // Saving with no name shows a message and keeps the page open.
            AppHost.WaitForOutput("[snackbar] Please input name");
            Assert.Same(page, AppHost.TopPage);
        }

        [Fact]
        public async Task ViewIsReadOnlyUntilEditThenSaves()
        {
            var supplier = await NewPartnerAsync("S", "Old " + AppHost.NewBarcode());
            var (_, vm) = Open();
            AppHost.Until(() => vm.Partners.Any(p => p.ID == supplier.ID) && vm.IsControlEnable, "the supplier");
            vm.ViewCommand.Run(vm.Partners.Single(p => p.ID == supplier.ID));
            AppHost.Until(() => AppHost.TopPage is PartnerNewPage, "the partner");
            var page = (PartnerNewPage)AppHost.TopPage;
            var viewVm = (PartnerNewViewModel)page.BindingContext;
            // Viewing opens the same page as adding, with Edit enabled, Save disabled and the name
            // entry read-only.
            Assert.Equal((true, false, false), (page.FindByName<ToolbarItem>("ToolbarItemPrimaryEdit").IsEnabled, page.FindByName<ToolbarItem>("ToolbarItemPrimarySave").IsEnabled, page.Find<Entry>().IsEnabled));

            // Edit unlocks the entry, so the new name can be typed and saved.
            viewVm.EditCommand.Run(page);
            page.Find<Entry>().Text = "New " + supplier.PartnerName;
            viewVm.SaveCommand.Run(page);

            AppHost.Until(() => AppHost.TopPage is PartnerPage, "the list");
            Assert.Equal("New " + supplier.PartnerName, (await (await InventoryDB.Instance).GetPartnerAsync(supplier.ID)).Single().PartnerName);
        }

        [Fact]
        public async Task ImportTakesRowsOfTheShownTypeInsertingOrUpdatingByName()
        {
            var known = await NewPartnerAsync("S", "Known " + AppHost.NewBarcode());
            var fresh = "Fresh " + AppHost.NewBarcode();
            var file = Path.Combine(FileSystem.CacheDirectory, "partners.xlsx");
            // A header row, then two suppliers and one customer; with suppliers shown, the
            // expected counts of one insert and one update leave the customer row out.
            OrderLineTests.WriteSheet(file, new object[] { "Type", "Name", "Phone", "Email", "IsUsed", "Comment" },
                new object[] { "S", known.PartnerName, "111", "k@x", "Y", "" },
                new object[] { "S", fresh, "222", "f@x", "Y", "" },
                new object[] { "C", "Customer " + AppHost.NewBarcode(), "333", "c@x", "Y", "" });
            var (_, vm) = Open();
            AppHost.Until(() => vm.Partners.Any(p => p.ID == known.ID) && vm.IsControlEnable, "the suppliers");

            // The known supplier is matched by name and updated, and the fresh one is inserted.
            AppHost.Import(vm.ImportToExcelCommand, file, "[alert] Import Partner: Insert Count : 1\nUpdate Count : 1");

            var suppliers = await (await InventoryDB.Instance).GetPartnersAsync("S");
            // The update keeps the existing ID and takes the phone from the sheet.
            Assert.Equal("111", suppliers.Single(p => p.ID == known.ID).Phone);
            Assert.Equal("222", suppliers.Single(p => p.PartnerName == fresh).Phone);
        }

        [Fact]
        public async Task ExportSharesTheShownListAndNothingWhenEmpty()
        {
            var supplier = await NewPartnerAsync("S", "Export " + AppHost.NewBarcode());
            var (page, vm) = Open();
            AppHost.Until(() => vm.Partners.Any(p => p.ID == supplier.ID) && vm.IsControlEnable, "the suppliers");
            // A search matching nothing leaves the shown list empty, so the export is expected to
            // share no file.
            page.Find<SearchBar>().Text = "no such partner";
            AppHost.Export(vm.ExportToExcelCommand, () => vm.IsControlEnable, expectFile: false);

            // Narrowing to this supplier puts its row first after the header row.
            page.Find<SearchBar>().Text = supplier.PartnerName;
            using var workbook = AppHost.Export(vm.ExportToExcelCommand, () => vm.IsControlEnable);

            var row = workbook.GetSheetAt(0).GetRow(1);
            // The name is looked for among all string cells of the first data row rather than in a
            // fixed column.
            Assert.Contains(row.Cells, c => c.CellType == NPOI.SS.UserModel.CellType.String && c.StringCellValue == supplier.PartnerName);
        }
    }
}
