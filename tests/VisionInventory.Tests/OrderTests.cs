/*
 * Drives the order list screen and the new-order and edit pages opened from it. Each test stores
 * its own partners, orders and lines through InventoryDB or AppHost, then opens the list through
 * one of the main screen's buttons with Open. It waits with AppHost.Until for loading and
 * navigation before asserting on the view models and on what was stored. Orders get dates written
 * as yyyy-MM-dd strings counted back from today, which lets a test place them inside or outside
 * the list's date range.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using VisionInventory.Data;
using VisionInventory.Models;
using VisionInventory.ViewModels;
using VisionInventory.Views;
using Xamarin.Forms;
using Xunit;

namespace VisionInventory.Tests
{
    public class OrderTests
    {
        /// <summary>
        /// Gives the date the given number of days before now, so Day(0) is today and Day(20)
        /// twenty days back.
        /// </summary>
        static string Day(int daysAgo) => DateTime.Now.AddDays(-daysAgo).ToString("yyyy-MM-dd");

        static async Task<PartnerModel> NewPartnerAsync(string type, string name)
        {
            var partner = new PartnerModel { PartnerType = type, PartnerName = name };
            await (await InventoryDB.Instance).InsertAsync(partner);
            return partner;
        }

        /// <summary>
        /// Order and confirmed quantity are both set to qty, so an inbound line moves stock by qty.
        /// </summary>
        static async Task AddLineAsync(OrderModel order, ProductModel product, int qty) =>
            await (await InventoryDB.Instance).InsertAsync(new OrderLineModel { OrderID = order.ID, ProductID = product.ID, OrderQty = qty, ConfirmQty = qty });

        /// <summary>
        /// Takes a selector for one of the main view model's commands, so each test picks the
        /// inbound, outbound or stock-adjust list.
        /// </summary>
        static OrderPage Open(Func<MainAppViewModel, System.Windows.Input.ICommand> button)
        {
            AppHost.Start();
            button((MainAppViewModel)AppHost.TopPage.BindingContext).Run();
            AppHost.Until(() => AppHost.TopPage is OrderPage, "the order page");
            return (OrderPage)AppHost.TopPage;
        }

        [Fact]
        public async Task InboundListsTheLastFifteenDaysOfInboundOrders()
        {
            var supplier = await NewPartnerAsync("S", "Supplier " + AppHost.NewBarcode());
            var product = await AppHost.NewProductAsync();
            // Three days back is inside the default window and twenty days back outside it, while
            // the outbound order checks the type filter.
            var recent = await AppHost.NewOrderAsync("IB", supplier.ID, Day(3));
            // Two lines on the same product count as two items, which the item count below
            // expects.
            await AddLineAsync(recent, product, 1);
            await AddLineAsync(recent, product, 2);
            var old = await AppHost.NewOrderAsync("IB", supplier.ID, Day(20));
            var outbound = await AppHost.NewOrderAsync("OB", 0, Day(3));

            var vm = (OrderViewModel)Open(m => m.InboundCommand).BindingContext;

            AppHost.Until(() => vm.Orders.Any(o => o.ID == recent.ID), "the recent order");
            var shown = vm.Orders.Single(o => o.ID == recent.ID);
            Assert.Equal(supplier.PartnerName, shown.PartnerName);
            Assert.Equal(2, shown.ItemCount);
            Assert.DoesNotContain(vm.Orders, o => o.ID == old.ID || o.ID == outbound.ID);
            Assert.Equal("Inbound", vm.Title);
            // The inbound screen offers all types, IB and IR.
            Assert.Equal(new object[] { "ALL", "IB", "IR" }, new[] { vm.RadioName1, vm.RadioName2, vm.RadioName3 });
        }

        [Fact]
        public void StockAdjustOffersOnlyItsOwnType()
        {
            var vm = (OrderViewModel)Open(m => m.StockAdjustCommand).BindingContext;

            Assert.Equal("Stock Adjust", vm.Title);
            Assert.Equal("SA", vm.SelectedOrderType);
            // Stock adjust has only its own type, so the other two choices are hidden.
            Assert.False(vm.Radio2IsVisible);
            Assert.False(vm.Radio3IsVisible);
        }

        [Fact]
        public async Task SearchFollowsTheChosenTypeAndDates()
        {
            var inbound = await AppHost.NewOrderAsync("IB", 0, Day(1));
            var inboundReturn = await AppHost.NewOrderAsync("IR", 0, Day(1));
            // Forty days back is outside the default range, so only widening DateFrom to sixty
            // days back lets the search find this order.
            var earlier = await AppHost.NewOrderAsync("IR", 0, Day(40));
            var page = Open(m => m.InboundCommand);
            var vm = (OrderViewModel)page.BindingContext;

            // Checking the radio button updates SelectedOrderType through its binding, with no
            // command run.
            page.Find<RadioButton>(r => (string)r.Value == "IR").IsChecked = true;
            Assert.Equal("IR", vm.SelectedOrderType);
            vm.DateFrom = DateTime.Now.AddDays(-60);
            vm.SearchCommand.Run();

            // The earlier order appearing shows the search used the new DateFrom, and waiting on
            // IsControlEnable lets it finish first.
            AppHost.Until(() => vm.IsControlEnable && vm.Orders.Any(o => o.ID == earlier.ID), "the search");
            Assert.Contains(vm.Orders, o => o.ID == inboundReturn.ID);
            Assert.DoesNotContain(vm.Orders, o => o.ID == inbound.ID);
            // Every row shown is IR, so the type filter applies to the whole result.
            Assert.All(vm.Orders, o => Assert.Equal("IR", o.OrderType));
        }

        [Fact]
        public async Task NewInboundOrderForAChosenSupplierComesFirst()
        {
            var name = "Acme " + AppHost.NewBarcode();
            var supplier = await NewPartnerAsync("S", name);
            // A second supplier gives the search bar something to filter out, so the list must
            // narrow to exactly one.
            await NewPartnerAsync("S", "Other " + AppHost.NewBarcode());
            var vm = (OrderViewModel)Open(m => m.InboundCommand).BindingContext;

            vm.AddCommand.Run();
            AppHost.Until(() => AppHost.TopPage is OrderNewPage, "the new order page");
            var page = (OrderNewPage)AppHost.TopPage;
            var newVm = (OrderNewViewModel)page.BindingContext;
            AppHost.Until(() => newVm.PartnerList.Any(p => p.ID == supplier.ID), "the supplier list");
            // Typing in the search bar filters PartnerList at once, so Single holds straight
            // after.
            page.Find<SearchBar>().Text = name;
            Assert.Equal(supplier.ID, newVm.PartnerList.Single().ID);
            newVm.PartnerListItemTappedCommand.Run(newVm.PartnerList.Single());
            newVm.Comment = "first delivery";
            newVm.OKButtonCommand.Run(page);

            // The new order is expected at the top of the list once the page has closed.
            AppHost.Until(() => AppHost.TopPage is OrderPage && vm.Orders.FirstOrDefault()?.PartnerName == name, "the new order");
            var saved = (await (await InventoryDB.Instance).GetOrderAsync(vm.Orders[0].ID)).Single();
            Assert.Equal(("IB", supplier.ID, "first delivery"), (saved.OrderType, saved.PartnerID, saved.Comment));
        }

        [Fact]
        public void NewInboundOrderWithoutPartnerIsRefused()
        {
            var vm = (OrderViewModel)Open(m => m.InboundCommand).BindingContext;
            vm.AddCommand.Run();
            AppHost.Until(() => AppHost.TopPage is OrderNewPage, "the new order page");
            var page = (OrderNewPage)AppHost.TopPage;
            // Taken before OK is pressed, so the snackbar awaited below comes from this press.
            AppHost.TakeOutput();

            ((OrderNewViewModel)page.BindingContext).OKButtonCommand.Run(page);

            // With no partner chosen, OK shows a message, stays on the page and leaves OrderID at
            // 0.
            AppHost.WaitForOutput("[snackbar] Select Partner");
            Assert.Same(page, AppHost.TopPage);
            Assert.Equal(0, ((OrderNewViewModel)page.BindingContext).OrderID);
        }

        [Fact]
        public async Task StockAdjustNeedsNoPartnerAndCancelSavesNothing()
        {
            // A stored stock-adjust order lets the wait below confirm the list has loaded before
            // anything is counted.
            var stored = await AppHost.NewOrderAsync("SA", 0, Day(0));
            var vm = (OrderViewModel)Open(m => m.StockAdjustCommand).BindingContext;
            AppHost.Until(() => vm.Orders.Any(o => o.ID == stored.ID), "the list");
            vm.AddCommand.Run();
            AppHost.Until(() => AppHost.TopPage is OrderNewPage, "the new order page");
            var cancelled = (OrderNewPage)AppHost.TopPage;
            ((OrderNewViewModel)cancelled.BindingContext).CancelButtonCommand.Run(cancelled);
            // The count is taken only after cancel returns to the list, so the later check shows
            // cancel added no order.
            AppHost.Until(() => AppHost.TopPage is OrderPage, "the order page");
            var count = vm.Orders.Count;

            vm.AddCommand.Run();
            AppHost.Until(() => AppHost.TopPage is OrderNewPage, "the new order page");
            var page = (OrderNewPage)AppHost.TopPage;
            // Stock adjust's new-order page has IsVisible false, and OK is pressed with no partner
            // chosen.
            Assert.False(((OrderNewViewModel)page.BindingContext).IsVisible);
            ((OrderNewViewModel)page.BindingContext).OKButtonCommand.Run(page);

            AppHost.Until(() => vm.Orders.Count == count + 1, "the new order");
            // The new order comes first, with partner ID 0 and "Stock Adjust" shown as its partner
            // name.
            Assert.Equal(("SA", 0, "Stock Adjust"), (vm.Orders[0].OrderType, vm.Orders[0].PartnerID, vm.Orders[0].PartnerName));
        }

        [Fact]
        public async Task EditSavesTheComment()
        {
            var order = await AppHost.NewOrderAsync("OB", 0, Day(0));
            var vm = (OrderViewModel)Open(m => m.OutboundCommand).BindingContext;
            AppHost.Until(() => vm.Orders.Any(o => o.ID == order.ID), "the order");

            vm.EditTappedCommand.Run(vm.Orders.Single(o => o.ID == order.ID));
            AppHost.Until(() => AppHost.TopPage is OrderEditPage, "the edit page");
            var page = AppHost.TopPage;
            // The edit page labels its comment field Notes, and the editor's text is saved as the
            // order's Comment.
            Assert.Contains(page.Descendants().OfType<Label>(), l => l.Text == "Notes");
            page.Find<Editor>().Text = "call before delivery";
            ((OrderEditViewModel)page.BindingContext).OKButtonCommand.Run(page);

            AppHost.Until(() => AppHost.TopPage is OrderPage, "the order page");
            var saved = (await (await InventoryDB.Instance).GetOrderAsync(order.ID)).Single();
            Assert.Equal("call before delivery", saved.Comment);
        }

        [Fact]
        public async Task DeletingCheckedOrdersMovesTheirStockBack()
        {
            var db = await InventoryDB.Instance;
            var product = await AppHost.NewProductAsync();
            var order = await AppHost.NewOrderAsync("IB", 0, Day(0));
            // Five units in make stock 5, so the later 0 shows that deleting the order reverses
            // its lines.
            await AddLineAsync(order, product, 5);
            Assert.Equal(5, await db.GetInventoryAsync(product.ID));
            var page = Open(m => m.InboundCommand);
            var vm = (OrderViewModel)page.BindingContext;
            AppHost.Until(() => vm.Orders.Any(o => o.ID == order.ID), "the order");

            var list = page.Find<CollectionView>();
            // The row's checkbox marks this order for OrderDeleteCommand.
            list.Row(vm.Orders.Single(o => o.ID == order.ID)).Find<CheckBox>().IsChecked = true;
            vm.OrderDeleteCommand.Run();

            // Waiting on IsControlEnable as well as the row's removal makes the database checks
            // run after the delete finishes.
            AppHost.Until(() => vm.IsControlEnable && vm.Orders.All(o => o.ID != order.ID), "the delete");
            Assert.Empty(await db.GetOrderAsync(order.ID));
            Assert.Equal(0, await db.GetInventoryAsync(product.ID));
        }

        [Fact]
        public async Task TappingAnOrderOpensItsLines()
        {
            var order = await AppHost.NewOrderAsync("OB", 0, Day(0));
            var page = Open(m => m.OutboundCommand);
            var vm = (OrderViewModel)page.BindingContext;
            AppHost.Until(() => vm.Orders.Any(o => o.ID == order.ID), "the order");

            // Taps the row's grid that carries a gesture recognizer, rather than running the
            // command, so the row's tap binding is tested.
            page.Find<CollectionView>().Row(vm.Orders.Single(o => o.ID == order.ID)).Find<Grid>(g => g.GestureRecognizers.Count > 0).Tap();

            AppHost.Until(() => AppHost.TopPage is OrderLinePage, "the order lines page");
            Assert.Equal(order.ID, ((OrderLineViewModel)AppHost.TopPage.BindingContext).SelectedOrder.ID);
        }
    }
}
