/*
 * Lists orders of one document type (inbound, outbound or stock adjustment) between two dates and
 * drives the pages that add, edit, open and delete them. Init is called first: it stores the
 * document type, sets the title, the radio labels and codes and the default type, then queues the
 * first load. Search reloads Orders from InventoryDB using the same date strings and type code.
 * Tap handlers push edit, line or new-order pages and subscribe to their callbacks, which change
 * Orders in place. Each command turns IsControlEnable off while it runs, re-queries its own
 * CanExecute, and turns it back on at the end.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.UI.Views.Options;
using VisionInventory.Data;
using VisionInventory.Resx;
using VisionInventory.Models;
using VisionInventory.Helpers;
using VisionInventory.Views;

namespace VisionInventory.ViewModels
{
    using System.Linq;
    using Xamarin.CommunityToolkit.ObjectModel;
	using VisionInventory.Interfaces;

	public class OrderViewModel : BaseViewModel
    {
        /// <summary>
        /// Used by newOrderCompleted to scroll to a new order, so the view must assign it before
        /// any new order is reported.
        /// </summary>
        public CollectionView _collectionView;

        /// <summary>
        /// Resolved on each use, so navigation always goes through whichever page is MainPage at
        /// that moment.
        /// </summary>
        INavigation Navigation => Application.Current.MainPage.Navigation;

        /// <summary>
        /// Every command's CanExecute reads IsControlEnable, and each handler calls
        /// ChangeCanExecute after changing it so bound controls re-read that value.
        /// </summary>
        public ICommand AddCommand { get; private set; }
        public ICommand SearchCommand { get; private set; }
        public ICommand RadioButtonCheckedChangedCommand { get; private set; }
        public ICommand OpenConfirmationDialog { get; private set; }
        public ICommand OrderDeleteCommand { get; private set; }
        public ICommand LineItemTappedCommand { get; private set; }
        public ICommand EditTappedCommand { get; private set; }

        private DateTime _dateFrom;
        public DateTime DateFrom
        {
            get { return _dateFrom; }
            set => SetProperty(ref _dateFrom, value);
        }

        private DateTime _dateTo;
        public DateTime DateTo
        {
            get { return _dateTo; }
            set => SetProperty(ref _dateTo, value);
        }

        /// <summary>
        /// Holds the type code sent to GetOrdersAsync; Init sets it to the code of the first radio
        /// button.
        /// </summary>
        private object _selectedOrderType;
        public object SelectedOrderType
        {
            get => _selectedOrderType;
            set => SetProperty(ref _selectedOrderType, value);
        }

        /// <summary>
        /// Changed only in bulk or at single positions, so the view reloads or updates without a
        /// rebuild per row.
        /// </summary>
        private ObservableRangeCollection<OrderDto> _orders = new ObservableRangeCollection<OrderDto>();
        public ObservableRangeCollection<OrderDto> Orders
        {
            get => _orders;
            set => SetProperty(ref _orders, value);
        }

        private OrderDto _selectedItem;
        public OrderDto SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        /// <summary>
        /// RadioName1 to RadioName3 hold translated labels; RadioValue1 to RadioValue3 hold the
        /// matching type codes.
        /// </summary>
        private object _radioName1;
        public object RadioName1
        {
            get => _radioName1;
            set => SetProperty(ref _radioName1, value);
        }
        private object _radioName2;
        public object RadioName2
        {
            get => _radioName2;
            set => SetProperty(ref _radioName2, value);
        }
        private object _radioName3;
        public object RadioName3
        {
            get => _radioName3;
            set => SetProperty(ref _radioName3, value);
        }

        private object _radioValue1;
        public object RadioValue1
        {
            get => _radioValue1;
            set => SetProperty(ref _radioValue1, value);
        }

        private object _radioValue2;
        public object RadioValue2
        {
            get => _radioValue2;
            set => SetProperty(ref _radioValue2, value);
        }

        private object _radioValue3;
        public object RadioValue3
        {
            get => _radioValue3;
            set => SetProperty(ref _radioValue3, value);
        }

        /// <summary>
        /// Both flags stay true unless Init gets "STOCKADJUST", which leaves only the first radio
        /// button.
        /// </summary>
        private bool _radio2IsVisible = true;

        public bool Radio2IsVisible
        {
            get => _radio2IsVisible;
            set => SetProperty(ref _radio2IsVisible, value);
        }

        private bool _radio3IsVisible = true;

        public bool Radio3IsVisible
        {
            get => _radio3IsVisible;
            set => SetProperty(ref _radio3IsVisible, value);
        }
        /// <summary>
        /// Set by Init and handed on to OrderNewPage, so Init has to run before AddCommand does.
        /// </summary>
        string _documentType = string.Empty;
        public OrderViewModel()
        {
            // The default search window runs from 15 days before now up to now.
            DateFrom = DateTime.Now.AddDays(-15);
            DateTo = DateTime.Now;
            AddCommand = new Command(async () => await AddNewTask(), () => IsControlEnable);
            SearchCommand = new Command(async () => await Search(), () => IsControlEnable);
            EditTappedCommand = new Command<OrderDto>(async (obj) => await EditTapped(obj), (obj) => IsControlEnable);
            OrderDeleteCommand = new Command(async () => await OrderDelete(), () => IsControlEnable);
            LineItemTappedCommand = new Command<OrderDto>(async (obj) => await LineItemTapped(obj), (obj) => IsControlEnable);
        }

        private async Task EditTapped(OrderDto obj)
        {
            IsControlEnable = false;
            (EditTappedCommand as Command).ChangeCanExecute();
            SelectedItem = obj;

            string statusText = string.Empty;
            // Maps the order type code to a translated label; an unmatched code leaves the label
            // empty, so the title starts with a space before the translated "Edit" text.
            switch (SelectedItem.OrderType)
            {
                case "IB":
                    statusText = new TranslateExtension() { Text = AppResources.IB }.Text;
                    break;
                case "IR":
                    statusText = new TranslateExtension() { Text = AppResources.IR }.Text;
                    break;
                case "OB":
                    statusText = new TranslateExtension() { Text = AppResources.OB }.Text;
                    break;
                case "OR":
                    statusText = new TranslateExtension() { Text = AppResources.OR }.Text;
                    break;
                case "SA":
                    statusText = new TranslateExtension() { Text = AppResources.SA }.Text;
                    break;
            }
            var edit = new TranslateExtension() { Text = AppResources.Edit };
            var orderEditViewModel = new OrderEditViewModel() { SelectedOrder = obj, Title = $"{statusText} {edit.Text}" };
            orderEditViewModel.editOrderEvent += EditOrderCompleted;
            var orderEditPage = new OrderEditPage
            {
                BindingContext = orderEditViewModel
            };
            // PushAsync completes once the page is shown, not when it closes, so controls are
            // enabled again while the edit page is open.
            await Navigation.PushAsync(orderEditPage);
            IsControlEnable = true;
            (EditTappedCommand as Command).ChangeCanExecute();
        }
        public void EditOrderCompleted(OrderDto order)
        {
        }

        private async Task LineItemTapped(OrderDto obj)
        {
            IsControlEnable = false;
            (LineItemTappedCommand as Command).ChangeCanExecute();
            SelectedItem = obj;

            #region === KickOff ===            

            // Returns early if an order-line page is already on the stack, so a second tap cannot
            // push another one.
            foreach (Page page in Navigation.NavigationStack)
            {
                // With no ToString override, the string form of the binding context is the full
                // type name, so this matches OrderLineViewModel by its class name.
                if (page.BindingContext.ToString().EndsWith(nameof(OrderLineViewModel)))
                {
                    IsControlEnable = true;
                    (LineItemTappedCommand as Command).ChangeCanExecute();
                    return;
                }
            }

            #endregion

            // The line page is opened only after camera permission is granted; otherwise the app
            // settings screen opens so the user can grant it.
            if (await PermissionMethods.AskForRequiredCameraPermission())
            {
                var orderLineViewModel = new OrderLineViewModel(_selectedItem.ID)
                {
                    SelectedOrder = _selectedItem,
                    Title = _selectedItem.DisplayName
                };
                var orderLinePage = new OrderLinePage()
                {
                    BindingContext = orderLineViewModel
                };
                // Completed later puts the order returned by the line page back into the list.
                orderLinePage.Completed += Completed;
                await Navigation.PushAsync(orderLinePage);
            }
            else
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
            }

            IsControlEnable = true;
            (LineItemTappedCommand as Command).ChangeCanExecute();
        }
        /// <summary>
        /// Requires SelectedItem to still be in Orders: its index picks the slot that gets the
        /// updated order, and the new order then becomes the selection.
        /// </summary>
        public void Completed(OrderDto orderDto)
        {
            Orders[Orders.IndexOf(SelectedItem)] = orderDto;
            SelectedItem = orderDto;
        }

        private async Task OrderDelete()
        {
            IsControlEnable = false;
            (OrderDeleteCommand as Command).ChangeCanExecute();

            // Only rows marked IsChecked are deleted; with none checked, nothing is shown or
            // deleted.
            var resultChecked = Orders.Where(i => i.IsChecked).ToList();

            if (resultChecked != null && resultChecked.Count() > 0)
            {
                var confirm = new TranslateExtension() { Text = AppResources.DeleteConfirm };
                // The message begins with the count, so three checked rows read "3, " followed by
                // the translated confirmation text.
                if (await Application.Current.MainPage.DisplayAlert(AppResources.Delete, $"{resultChecked.Count()}, {confirm.Text}", "OK", "CANCEL"))
                {
                    // DeleteOrderAsync runs its transaction before it returns the count, or -1
                    // when it failed; the rows leave the list only after a delete that worked.
                    var deleteResult = (await InventoryDB.Instance).DeleteOrderAsync(resultChecked);
                    Console.WriteLine(deleteResult);
                    if (deleteResult < 0)
                    {
                        await Application.Current.MainPage.DisplayAlert("Error", "Delete Error", "OK");
                    }
                    else
                    {
                        // Removes all deleted rows under a single Reset notification.
                        Orders.RemoveRange(resultChecked, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
                    }
                }
            }
            IsControlEnable = true;
            (OrderDeleteCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// documentType is one of "INBOUND", "OUTBOUND" or "STOCKADJUST"; any other value leaves
        /// the title, radio fields and SelectedOrderType untouched.
        /// </summary>
        public void Init(string documentType)
        {
            _documentType = documentType;

            if(documentType == "INBOUND")
            {
                var inbound = new TranslateExtension() { Text = AppResources.Inbound };
                Title = inbound.Text;

                var all = new TranslateExtension() { Text = AppResources.ALL };
                RadioName1 = all.Text;
                // "IA" and "OA" are the codes for the "all" choice of their direction, next to the
                // specific codes in the other two radio buttons.
                RadioValue1 = "IA";

                var ib = new TranslateExtension() { Text = AppResources.IB };
                RadioName2 = ib.Text;
                RadioValue2 = "IB";

                var ir = new TranslateExtension() { Text = AppResources.IR };
                RadioName3 = ir.Text;
                RadioValue3 = "IR";

                SelectedOrderType = "IA";
            }
            else if(documentType == "OUTBOUND")
            {
                var outbound = new TranslateExtension() { Text = AppResources.Outbound };
                Title = outbound.Text;

                var all = new TranslateExtension() { Text = AppResources.ALL };
                RadioName1 = all.Text;
                RadioValue1 = "OA";

                var ob = new TranslateExtension() { Text = AppResources.OB };
                RadioName2 = ob.Text;
                RadioValue2 = "OB";

                var or = new TranslateExtension() { Text = AppResources.OR };
                RadioName3 = or.Text;
                RadioValue3 = "OR";

                SelectedOrderType = "OA";
            }
            else if (documentType == "STOCKADJUST")
            {
                var sa = new TranslateExtension() { Text = AppResources.StockAdjust };
                Title = sa.Text;

                var gr = new TranslateExtension() { Text = AppResources.SA };
                RadioName1 = gr.Text;
                RadioValue1 = "SA";

                SelectedOrderType = "SA";

                Radio2IsVisible = false;
                Radio3IsVisible = false;
            }
            // The first load is not awaited, so the caller is not blocked. Orders is changed on
            // the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Dates go out as "yyyy-MM-dd" strings, with a four-digit year and zero-padded
                    // month and day, together with the selected type code; any failure is shown in
                    // an alert.
                    var list = await (await InventoryDB.Instance).GetOrdersAsync(DateFrom.ToString("yyyy-MM-dd"), DateTo.ToString("yyyy-MM-dd"), SelectedOrderType.ToString());
                    Orders.Clear();
                    Orders.AddRange(list, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
                }
                catch (Exception ex)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                }
            });
        }
        /// <summary>
        /// Reloads Orders with the current date range and type code; IsBusy stays true until the
        /// list has been replaced.
        /// </summary>
        public async Task Search()
        {
            IsControlEnable = false;
            IsBusy = true;
            (SearchCommand as Command).ChangeCanExecute();

            var list = await (await InventoryDB.Instance).GetOrdersAsync(DateFrom.ToString("yyyy-MM-dd"), DateTo.ToString("yyyy-MM-dd"), SelectedOrderType.ToString());
            // Clearing first and then adding the whole list with Reset replaces the contents with
            // two notifications rather than one per row.
            Orders.Clear();
            Orders.AddRange(list, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
            IsBusy = false;
            IsControlEnable = true;
            (SearchCommand as Command).ChangeCanExecute();
        }


        async Task AddNewTask()
        {
            IsControlEnable = false;
            IsBusy = true;
            (AddCommand as Command).ChangeCanExecute();

            // The new-order page gets the stored document type and reports the created order
            // through newOrder.
            var orderNewPage = new OrderNewPage(_documentType);
            orderNewPage.newOrder += newOrderCompleted;
            await Navigation.PushAsync(orderNewPage);

            IsBusy = false;
            IsControlEnable = true;
            (AddCommand as Command).ChangeCanExecute();
        }
        /// <summary>
        /// An async void event handler: the page raising the event does not wait for the lookup to
        /// finish.
        /// </summary>
        public async void newOrderCompleted(int orderID)
        {
            // Only a positive ID is looked up; zero or below adds nothing.
            if (orderID > 0)
            {
                var newOrder = await (await InventoryDB.Instance).GetOrderAsync(orderID);
                // GetOrderAsync returns a list, and only its first element is used.
                if (newOrder != null && newOrder.Count() > 0)
                {
                    Orders.Insert(0, newOrder[0]);
                    // The new order is inserted at index 0, so scrolling to 0 brings it into view
                    // before it is selected.
                    _collectionView.ScrollTo(0, position: ScrollToPosition.MakeVisible);
                    SelectedItem = newOrder[0];
                }
            }
        }


    }
}
