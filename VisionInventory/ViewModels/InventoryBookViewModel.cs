/*
 * Loads inventory book rows from InventoryDB for a date range and trimmed barcode, product,
 * location and category filters. The full query result is kept in _innerList, and a copy goes to
 * Inventorys, which the grid shows. Search bar filtering rebuilds Inventorys from _innerList,
 * while header sorting reorders only Inventorys. Export writes the rows currently shown to an
 * Excel file and opens the platform share sheet. Scanner callbacks fill the Barcode filter and
 * show or hide the camera row. Search and export both clear IsControlEnable and call
 * ChangeCanExecute before working, then restore both when done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using VisionInventory.Controls;
using VisionInventory.Data;
using VisionInventory.Helpers;
using VisionInventory.Models;
using VisionInventory.Resx;
using VisionInventory.Views;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace VisionInventory.ViewModels
{
    class InventoryBookViewModel : BaseViewModel
    {
        /// <summary>
        /// The dates are passed to the query and the export only as "yyyy-MM-dd" strings, so the
        /// time of day is dropped.
        /// </summary>
        DateTime _dateFrom;
        DateTime _dateTo;

        INavigation Navigation => Application.Current.MainPage.Navigation;

        public System.Windows.Input.ICommand SearchCommand { get; private set; }
        public System.Windows.Input.ICommand SearchBarTextChangedCommand { get; private set; }
        public System.Windows.Input.ICommand BarcodeScanCommand { get; private set; }
        public System.Windows.Input.ICommand BarcodeDetectedCommand { get; private set; }
        public System.Windows.Input.ICommand ScannerStatusChangedCommand { get; private set; }
        public System.Windows.Input.ICommand ExportToExcelCommand { get; private set; }


        ObservableRangeCollection<InventoryBookDto> _inventorys = new ObservableRangeCollection<InventoryBookDto>();
        /// <summary>
        /// The unfiltered rows from the last Search. Search bar filtering always starts from this
        /// list, never from what is currently shown.
        /// </summary>
        List<InventoryBookDto> _innerList = new List<InventoryBookDto>();
        string _barcode = string.Empty;
        string _productName = string.Empty;
        string _location = string.Empty;
        string _category = string.Empty;

        Color _scannerStatusColor;
        string _scannerStatus;
        int _mainGridRowHeightForCamera;
        bool _isAbleCamera;

        string _inventoryDateLocation = string.Empty;
        string _outboundReturn = string.Empty;
        string _inboundReturn = string.Empty;
        
        public InventoryBookViewModel()
        {
            // AddDays(0) leaves the value unchanged, so the default range covers only today.
            DateFrom = DateTime.Now.AddDays(0);
            DateTo = DateTime.Now;

            SortedCommand = new Command<DataGridHeader>(Sorted);
            // CanExecute reads IsControlEnable. Search and ExportToExcel therefore call
            // ChangeCanExecute each time they change that flag, otherwise the bound button would
            // not update.
            SearchCommand = new Command(async () => await Search(), () => { return IsControlEnable; });
            SearchBarTextChangedCommand = new Command<TextChangedEventArgs>((obj => SearchBarTextChanged(obj)));
            BarcodeScanCommand = new Command<CameraPreview>((async obj => await BarcodeScan(obj)));
            BarcodeDetectedCommand = new Command<ScannedResult>(async obj => await ScannerResultReceived(obj));
            ScannerStatusChangedCommand = new Command<ScannerStatusModel>((obj => ScannerStatusChanged(obj)));
            ExportToExcelCommand = new Command(async () => await ExportToExcel(), () => { return IsControlEnable; });

            // Each column caption is two localized words on separate lines, for example the Date
            // text, a newline, then the Location text.
            InventoryDateLocation = new TranslateExtension { Text = AppResources.Date }.Text + Environment.NewLine + new TranslateExtension { Text = AppResources.Location }.Text;
            OutboundReturn = new TranslateExtension { Text = AppResources.OB }.Text + Environment.NewLine + new TranslateExtension { Text = AppResources.Return }.Text;
            InboundReturn = new TranslateExtension { Text = AppResources.IB }.Text + Environment.NewLine + new TranslateExtension { Text = AppResources.Return }.Text;
        }

        private async Task ExportToExcel()
        {
            IsControlEnable = false;
            IsBusy = true;
            (ExportToExcelCommand as Command).ChangeCanExecute();

            // With no rows there is nothing to export. This exit restores the same flags as the
            // normal end so the button becomes usable again.
            if (Inventorys.Count == 0)
            {
                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }


            // Exports Inventorys rather than _innerList, so the current search bar filter and sort
            // order carry into the file.
            string resultFile = await ExportToShare.Instance.ToExcel(Inventorys, DateFrom.ToString("yyyy-MM-dd"), DateTo.ToString("yyyy-MM-dd"));
            
            // A share sheet opens only when a path came back and the file exists. Otherwise the
            // controls are simply re-enabled. A sharing failure is shown to the user and does not
            // skip the re-enable below.
            if (!string.IsNullOrEmpty(resultFile) && System.IO.File.Exists(resultFile))
            {
                try
                {
                    await Share.RequestAsync(new ShareFileRequest
                    {
                        Title = new TranslateExtension { Text = AppResources.Inventory4RP }.Text,
                        File = new ShareFile(resultFile)
                    });
                }
                catch (Exception ex)
                {
                    await Application.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
                }
            }
            IsControlEnable = true;
            IsBusy = false;
            (ExportToExcelCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Each text filter is trimmed, so it must not be null; the fields start as empty strings.
        /// The new result replaces _innerList and is shown in full, so any search bar text or sort
        /// order is not reapplied.
        /// </summary>
        private async Task Search()
        {
            IsControlEnable = false;
            IsBusy = true;
            (SearchCommand as Command).ChangeCanExecute();

            // InventoryDB.Instance is itself awaited to get the database object, and then the
            // query is awaited.
            List<InventoryBookDto> result = await (await InventoryDB.Instance).GetInventoryBookAsync(DateFrom.ToString("yyyy-MM-dd"), DateTo.ToString("yyyy-MM-dd"), Barcode.Trim(), ProductName.Trim(), Location.Trim(), Category.Trim());
            _innerList = result;

            Inventorys.Clear();
            Inventorys.AddRange(_innerList, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
            

            IsBusy = false;
            IsControlEnable = true;
            (SearchCommand as Command).ChangeCanExecute();
        }
        /// <summary>
        /// Empty text restores every row of the last query. Otherwise it keeps rows whose
        /// ProductName, Barcode or Location contains the text. string.Contains is case-sensitive,
        /// so "AB" matches barcode "XAB1" but not "xab1". Because rows come from _innerList, any
        /// header sort order is lost.
        /// </summary>
        void SearchBarTextChanged(TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                Inventorys.Clear();
                Inventorys.AddRange(_innerList, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                return;
            }
            else
            {
                List<InventoryBookDto> findedrow = _innerList
                .Where(f => f.ProductName.Contains(e.NewTextValue) || f.Barcode.Contains(e.NewTextValue) || f.Location.Contains(e.NewTextValue))
                .ToList();

                Inventorys.Clear();
                Inventorys.AddRange(findedrow, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
            }

        }

        async Task BarcodeScan(CameraPreview cameraPreview)
        {
            // The camera preview comes in as the command parameter, and the same command both
            // starts and stops scanning.
            cameraPreview.ToggleScanning();
        }

        /// <summary>
        /// Null results are ignored. EAN-13 results are reported as "Ean13" on Android and
        /// "EAN13Code" on iOS, and they are dropped unless the code is exactly 13 characters. Other
        /// types pass through unchecked. The code only fills the Barcode filter; the user still has
        /// to run Search.
        /// </summary>
        async Task ScannerResultReceived(ScannedResult obj)
        {
            if (obj != null)
            {
                if ((Device.RuntimePlatform == "Android" && obj.ResultType == "Ean13")
                || (Device.RuntimePlatform == "iOS" && obj.ResultType == "EAN13Code"))
                {
                    if (obj.ResultCode.Length != 13) return;
                }


                Barcode = obj.ResultCode;
            }

        }
        /// <summary>
        /// A "Disconnected" status shows the disabled text in red, and collapses the camera row
        /// only when IsCameraViewHide is set. Any other status shows the enabled text in green and
        /// sizes the camera row from Settings.ScanViewHeight.
        /// </summary>
        void ScannerStatusChanged(ScannerStatusModel scannerStatusModel)
        {
            var text = string.Empty;
            if (scannerStatusModel.Status == "Disconnected")
            {
                text = new TranslateExtension { Text = AppResources.DisabledScan }.Text;
                ScannerStatusColor = Color.FromHex("#ff4444");
                ScannerStatus = text;
                if (scannerStatusModel.IsCameraViewHide)
                {
                    MainGridRowHeightForCamera = 0;
                    IsAbleCamera = false;
                }
            }
            else
            {
                text = new TranslateExtension { Text = AppResources.AbledScan }.Text;
                ScannerStatusColor = Color.FromHex("#669900");
                ScannerStatus = text;
                MainGridRowHeightForCamera = Settings.Instance.ScanViewHeight;
                IsAbleCamera = true;
            }
        }

        private void Sorted(DataGridHeader e)
        {
            Console.WriteLine(e.SortFlag);
            Console.WriteLine(e.SortingEnabled);
            Console.WriteLine(e.FieldName);

            // Headers with sorting disabled leave the flag and the rows untouched.
            if (!e.SortingEnabled) return;

            SortingOrder sortingOrder;
            // The direction toggles. None or Ascendant becomes Descendant, and Descendant becomes
            // Ascendant, so the first click on a header sorts descending.
            if (e.SortFlag == SortingOrder.None || e.SortFlag == SortingOrder.Ascendant)
            {
                sortingOrder = SortingOrder.Descendant;
            }
            else
            {
                sortingOrder = SortingOrder.Ascendant;
            }
            e.SortFlag = sortingOrder;

            // Only the displayed rows are sorted, through a copy, because SortList takes a List by
            // ref. _innerList keeps query order, so clearing the search text shows the rows
            // unsorted again.
            var temp = Inventorys.ToList();
            VisionInventory.Controls.SortData.SortList(ref temp, e.SortFlag, e.FieldName);
            Inventorys.Clear();
            Inventorys.AddRange(temp, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
            temp.Clear();
        }

        public DateTime DateFrom
        {
            get => _dateFrom;
            set => SetProperty(ref _dateFrom, value);
        }
        public DateTime DateTo
        {
            get => _dateTo;
            set => SetProperty(ref _dateTo, value);
        }
        public ObservableRangeCollection<InventoryBookDto> Inventorys
        {
            get => _inventorys;
            set => SetProperty(ref _inventorys, value);
        }
        public string ScannerStatus
        {
            get => _scannerStatus;
            set => SetProperty(ref _scannerStatus, value);
        }
        public Color ScannerStatusColor
        {
            get => _scannerStatusColor;
            set => SetProperty(ref _scannerStatusColor, value);
        }
        public int MainGridRowHeightForCamera
        {
            get => _mainGridRowHeightForCamera;
            set => SetProperty(ref _mainGridRowHeightForCamera, value);
        }
        public bool IsAbleCamera
        {
            get => _isAbleCamera;
            set => SetProperty(ref _isAbleCamera, value);
        }
        public string Barcode
        {
            get => _barcode;
            set => SetProperty(ref _barcode, value);
        }
        public string ProductName
        {
            get => _productName;
            set => SetProperty(ref _productName, value);
        }
        public string Location
        {
            get => _location;
            set => SetProperty(ref _location, value);
        }
        public string Category
        {
            get => _category;
            set => SetProperty(ref _category, value);
        }

        public string InventoryDateLocation
        {
            get => _inventoryDateLocation;
            set => SetProperty(ref _inventoryDateLocation, value);
        }

        public string OutboundReturn
        {
            get => _outboundReturn;
            set => SetProperty(ref _outboundReturn, value);
        }

        public string InboundReturn
        {
            get => _inboundReturn;
            set => SetProperty(ref _inboundReturn, value);
        }

    }
}
