/*
 * View model for a page that creates a new order of the inbound, outbound or stock-adjust kind.
 * Init sets the page title, the order-type radio options and the partner search type, then loads
 * partners into a cached list and a bound list. The search text filters the cached list into the
 * bound list, and tapping a row selects the partner. OK builds an OrderModel from the selected
 * values and inserts it through InventoryDB. OKButton reads the document type and order type that
 * Init sets, so Init is expected to run before it. Both buttons share the IsControlEnable gate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.ObjectModel;
using VisionInventory.Models;
using Xamarin.CommunityToolkit.UI.Views.Options;
using VisionInventory.Data;
using VisionInventory.Resx;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using System.Threading.Tasks;
using System.Globalization;

namespace VisionInventory.ViewModels
{
    public class OrderNewViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved on each access from the current main page, so navigation always acts on
        /// whichever stack is current at that moment.
        /// </summary>
        INavigation Navigation => Application.Current.MainPage.Navigation;


        DateTime orderDate = DateTime.Now;
        object selectedOrderType;

        object _radioName1;
        object _radioName2;
        /// <summary>
        /// The radio values are the codes that end up in OrderType, while the radio names are the
        /// localized labels shown beside them.
        /// </summary>
        object _radioValue1;
        object _radioValue2;
       

        ObservableRangeCollection<PartnerModel> partnerList = new ObservableRangeCollection<PartnerModel>(); //ListView Model들
        public ICommand SearchBarTextChangedCommand { get; private set; } 
        public ICommand PartnerListItemTappedCommand { get; private set; }
        public ICommand OKButtonCommand { get; private set; } //확인 버튼
        public ICommand CancelButtonCommand { get; private set; } //취소 버튼

        /// <summary>
        /// Unfiltered partner list from the database, used as the source for every search.
        /// partnerList only ever holds a filtered or sorted copy of it.
        /// </summary>
        List<PartnerModel> partnerInnerList = new List<PartnerModel>();

        PartnerModel selectedPartner;
        string partnerNameSarg;

        string comment = null;

        public ContentPage _view = null;
        private bool _radio2IsVisible = true;

        private string _documentType;
        private bool _isVisible = true;
        private int _orderID;

        public OrderNewViewModel()
        {
            OrderDate = DateTime.Now;

            //ListView
            SearchBarTextChangedCommand = new Command<TextChangedEventArgs>((obj) => SearchBarTextChanged(obj));
            PartnerListItemTappedCommand = new Command<PartnerModel>((obj) => PartnerListItemTapped(obj));
            // Both commands can run only while IsControlEnable is true. This is re-checked only
            // when ChangeCanExecute is called, which is why every handler calls it after changing
            // the flag.
            OKButtonCommand = new Command<object>(async (obj) => await OKButton(obj), (obj) => IsControlEnable);
            CancelButtonCommand = new Command<object>(async (obj) => await CancelButton(obj), (obj) => IsControlEnable);
        }

        /// <summary>
        /// For INBOUND the search type is "S" with order types IB or IR. For OUTBOUND it is "C"
        /// with OB or OR. STOCKADJUST hides the partner area and the second radio, offers only SA
        /// and leaves the search type empty. Any other value changes no labels and queries with an
        /// empty search type.
        /// </summary>
        public void Init(string documentType)
        {
            _documentType = documentType;

            var searchType = string.Empty;
            if (documentType == "INBOUND")
            {
                searchType = "S";
                Title = AppResources.InboundNew;
                RadioName1 = AppResources.IB;
                RadioValue1 = "IB";
                RadioName2 = AppResources.IR;
                RadioValue2 = "IR";
                SelectedOrderType = "IB";
            }
            else if (documentType == "OUTBOUND")
            {
                searchType = "C";
                Title = AppResources.OutboundNew;
                RadioName1 = AppResources.OB;
                RadioValue1 = "OB";
                RadioName2 = AppResources.OR;
                RadioValue2 = "OR";
                SelectedOrderType = "OB";
            }
            else if (documentType == "STOCKADJUST")
            {
                IsVisible = false;
                Title = AppResources.StockAdjustNew;
                RadioName1 = AppResources.SA;
                RadioValue1 = "SA";
                SelectedOrderType = "SA";
                Radio2IsVisible = false;
            }
            
            Device.BeginInvokeOnMainThread(async () => {
                // Fills the bound list on the main thread and is not awaited, so Init returns
                // before the list is filled; the search filter reads partnerInnerList and sees the
                // list from before the load until the load finishes.
                try
                {
                    // The first load shows partners sorted by ID. Later searches keep the database
                    // order of partnerInnerList instead.
                    partnerInnerList = await (await InventoryDB.Instance).GetPartnerListAsync(searchType);
                    partnerList.Clear();
                    partnerList.AddRange(partnerInnerList.OrderBy(p => p.ID));
                }
                catch (Exception ex)
                {
                    // The lambda runs detached on the main thread, so a failure is shown to the
                    // user here rather than reaching the caller of Init.
                    await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                }
            });
        }

        void PartnerListItemTapped(PartnerModel obj)
        {
            SelectedPartner = obj;
            // The tapped partner's name is copied into PartnerNameSarg alongside the selection.
            PartnerNameSarg = obj.PartnerName;
        }
        public async Task OKButton(object obj)
        {
            // Disabling both commands before the first await blocks a second tap from inserting a
            // duplicate order or popping twice.
            IsControlEnable = false;
            IsBusy = true;
            (OKButtonCommand as Command).ChangeCanExecute();
            (CancelButtonCommand as Command).ChangeCanExecute();
            // A partner is required except for stock adjustment. Without one, the snackbar is
            // shown and the controls are restored before returning.
            if (_documentType != "STOCKADJUST" && selectedPartner == null)
            {
                await DisplaySnackBarAdvanced(obj, AppResources.SelectPartner);
                IsBusy = false;
                IsControlEnable = true;
                (OKButtonCommand as Command).ChangeCanExecute();
                (CancelButtonCommand as Command).ChangeCanExecute();
                return;
            }

            // OrderDate and ConfirmDate both take the chosen date as "yyyy-MM-dd". CreatedDate
            // takes the current time to the second. Stock adjustments store PartnerID 0.
            var order = new OrderModel
            {
                OrderDate = OrderDate.ToString("yyyy-MM-dd"),
                ConfirmDate = OrderDate.ToString("yyyy-MM-dd"),
                OrderType = selectedOrderType.ToString(),
                PartnerID = _documentType == "STOCKADJUST" ? 0 : selectedPartner.ID,
                IsUsed = "Y",
                IsInspection = "N",
                CreatedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                Comment = Comment                   
            };
            var orderID = await (await InventoryDB.Instance).InsertAsync(order);
            // Only a positive key counts as success. Otherwise the page stays open and the
            // controls are simply re-enabled below.
            if (orderID > 0)
            {
                // OrderID is set before the pop, so it already holds the new key when the page
                // closes.
                OrderID = orderID;
                await Navigation.PopAsync();
            }

            IsBusy = false;
            IsControlEnable = true;
            (OKButtonCommand as Command).ChangeCanExecute();
            (CancelButtonCommand as Command).ChangeCanExecute();
        }
                
        /// <summary>
        /// Uses the same disable, pop and re-enable sequence as OKButton, so the page cannot be
        /// popped twice from repeated taps.
        /// </summary>
        async Task CancelButton(object obj)
        {
            IsControlEnable = false;
            IsBusy = true;
            (OKButtonCommand as Command).ChangeCanExecute();
            (CancelButtonCommand as Command).ChangeCanExecute();
            await Navigation.PopAsync();
            IsBusy = false;
            IsControlEnable = true;
            (OKButtonCommand as Command).ChangeCanExecute();
            (CancelButtonCommand as Command).ChangeCanExecute();
        }

        private void SearchBarTextChanged(TextChangedEventArgs e)
        {   
            // The filter uses string.Contains, a case-sensitive substring match. Empty text
            // matches every name, so clearing the box restores the whole cached list.
            var list = partnerInnerList.Where(f => f.PartnerName.Contains(e.NewTextValue)).ToList();
            partnerList.Clear();
            // The Reset action makes the bound list raise one notification for the whole
            // replacement instead of one per item.
            partnerList.AddRange(list, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);

            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                // Clearing the search text also drops the selection, so OK will ask for a partner
                // again.
                SelectedPartner = null;
            }
        }

        /// <summary>
        /// SnackBar의 메시지를 넣어준다.
        /// </summary>
        /// <param name="obj">SnackBar의 위치</param>
        /// <param name="msg">SnackBar의 메시지를 넣어준다.</param>
        private async Task DisplaySnackBarAdvanced(object obj, string msg)
        {
            // Builds a coral snackbar lasting 3000 ms, with right-to-left layout following the
            // current culture. Its OK action does no work beyond completing.
            var snackbarOptions = new SnackBarOptions
            {

                MessageOptions = new MessageOptions
                {
                    Foreground = Color.White,
                    Font = Font.OfSize("FARegular", 40),
                    Padding = new Thickness(10, 10, 10, 10),
                    Message = msg,
                },
                CornerRadius = new Thickness(10, 10, 10, 10),
                Duration = TimeSpan.FromMilliseconds(3000),
                BackgroundColor = Color.Coral,
                IsRtl = CultureInfo.CurrentCulture.TextInfo.IsRightToLeft,
                Actions = new List<SnackBarActionOptions>()
                {
                    new SnackBarActionOptions
                    {
                        ForegroundColor = Color.Blue,
                        BackgroundColor = Color.White,
                        Font = Font.OfSize("Times New Roman", 15),
                        Padding = new Thickness(10, 10, 10, 10),
                        Text = "OK",
                        Action = () =>
                        {
                            return Task.CompletedTask;
                        }
                    }
                }
            };
            // The command parameter must be the ContentPage hosting the snackbar, because it is
            // cast directly here.
            await ((ContentPage)obj).DisplaySnackBarAsync(snackbarOptions);
        }

        #region Properties
        /// <summary>
        /// Holds the code of the chosen radio, such as "IB". OKButton stores its ToString() as
        /// OrderType.
        /// </summary>
        public object SelectedOrderType
        {
            get => selectedOrderType;
            set => SetProperty(ref selectedOrderType, value);
        }

        public ObservableRangeCollection<PartnerModel> PartnerList
        {
            get => partnerList;
            // Replacing the collection raises a change notification, but Init and the search
            // handler mutate the existing instance in place.
            set => SetProperty(ref partnerList, value);
        }

        public PartnerModel SelectedPartner
        {
            get => selectedPartner;
            set => SetProperty(ref selectedPartner, value);
        }        

        public string Comment
        {
            get => comment;
            set => SetProperty(ref comment, value);
        }

        public DateTime OrderDate
        {
            get => orderDate;
            set => SetProperty(ref orderDate, value);
        }

        public string PartnerNameSarg
        {
            get => partnerNameSarg;
            set => SetProperty(ref partnerNameSarg, value);
        }

        public object RadioName1
        {
            get => _radioName1;
            set => SetProperty(ref _radioName1, value);
        }

        public object RadioName2
        {
            get => _radioName2;
            set => SetProperty(ref _radioName2, value);
        }

        public object RadioValue1
        {
            get => _radioValue1;
            set => SetProperty(ref _radioValue1, value);
        }

        public object RadioValue2
        {
            get => _radioValue2;
            set => SetProperty(ref _radioValue2, value);
        }

        /// <summary>
        /// Set to false only for stock adjustment, which offers a single order type.
        /// </summary>
        public bool Radio2IsVisible
        {
            get => _radio2IsVisible;
            set => SetProperty(ref _radio2IsVisible, value);
        }
        /// <summary>
        /// Controls visibility of the partner selection, which is hidden for stock adjustment
        /// because no partner is stored.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }
        
        /// <summary>
        /// Stays 0 until an insert returns a positive key.
        /// </summary>
        public int OrderID
        {
            get => _orderID;
            set => SetProperty(ref _orderID, value);
        }

        #endregion
    }
}
