/*
 * Runs the real-time inventory screen. Four text boxes (barcode, product name, location, category)
 * query the database for inventory rows. The result is cached in a private list, and a bound
 * observable collection holds the rows on screen. Search replaces the cache, the text-changed
 * command filters that cache locally without a database call, and a header tap re-sorts only the
 * shown rows. Camera scan results fill the barcode box, scanner status events drive the status
 * text, color and camera row height, and export writes the shown rows to a spreadsheet and opens
 * the share sheet.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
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
    public class InventoryRealTimeViewModel : BaseViewModel
    {
        private INavigation Navigation => Xamarin.Forms.Application.Current.MainPage.Navigation;

        public ICommand SearchBarTextChangedCommand { get; private set; }
        public ICommand BarcodeScanCommand { get; private set; }
        public ICommand BarcodeDetectedCommand { get; private set; }
        public ICommand ScannerStatusChangedCommand { get; private set; }
        public ICommand SearchCommand { get; private set; }
        public ICommand ExportToExcelCommand { get; private set; }

        /// <summary>
        /// Rows bound to the grid. They are refilled in place with Clear and AddRange, so the view
        /// stays attached to the same collection.
        /// </summary>
        private ObservableRangeCollection<InventoryDto> _inventorys = new ObservableRangeCollection<InventoryDto>();

        private string _barcode = string.Empty;
        private string _productName = string.Empty;
        private string _location = string.Empty;
        private string _category = string.Empty;

        private Xamarin.Forms.Color _scannerStatusColor;
        private string _scannerStatus;
        /// <summary>
        /// Height of the camera preview row. A value of 0 hides the camera; otherwise the height
        /// comes from Settings.ScanViewHeight.
        /// </summary>
        private int _mainGridRowHeightForCamera;

        private bool _isAbleCamera;

        /// <summary>
        /// Holds the last database result. Local filtering reads from it, so typing only narrows
        /// what the latest Search returned.
        /// </summary>
        private List<InventoryDto> _inventoryInnerList = new List<InventoryDto>();
        /// <summary>
        /// Wires every command. Search and export both use IsControlEnable as CanExecute, so each
        /// one greys out while the flag is false, once that command's ChangeCanExecute has been
        /// raised.
        /// </summary>
        public InventoryRealTimeViewModel() : base()
        {
            SearchBarTextChangedCommand = new Command<TextChangedEventArgs>((obj) => SearchBarTextChanged(obj));
            BarcodeScanCommand = new Command<CameraPreview>(async (obj) => await BarcodeScan(obj));
            BarcodeDetectedCommand = new Command<ScannedResult>(async (obj) => await ScannerResultReceived(obj));
            ScannerStatusChangedCommand = new Command<ScannerStatusModel>((obj) => ScannerStatusChanged(obj));
            SortedCommand = new Command<DataGridHeader>(Sorted);
            SearchCommand = new Command(async () => await Search(),
                               () =>
                               {
                                   return IsControlEnable;
                               });
            ExportToExcelCommand = new Command(async () => await ExportToExcel(),
                               () =>
                               {
                                   return IsControlEnable;
                               });
        }

        /// <summary>
        /// Exports whatever rows are shown, so local filtering and sorting carry into the file; no
        /// date is passed to the export here. The flags are set on entry and restored on every exit
        /// path.
        /// </summary>
        private async Task ExportToExcel()
        {
            IsControlEnable = false;
            IsBusy = true;
            (ExportToExcelCommand as Command).ChangeCanExecute();

            // The grid is empty, so the controls are re-enabled before returning; otherwise the
            // button would stay disabled.
            if (Inventorys.Count == 0)
            {
                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            // A null, empty or missing path skips the share sheet and goes straight to re-enabling
            // the controls.
            string savedFile = await ExportToShare.Instance.ToExcel(Inventorys);
            if (!string.IsNullOrEmpty(savedFile))
            {
                if (File.Exists(savedFile))
                {
                    try
                    {
                        TranslateExtension content = new TranslateExtension();
                        content.Text = AppResources.Inventory4RealTime;

                        await Xamarin.Essentials.Share.RequestAsync(new ShareFileRequest
                        {
                            Title = content.Text,
                            File = new ShareFile(savedFile)
                        });
                    }
                    catch (System.Exception e)
                    {
                        // A share failure is shown as an alert, and the method still reaches the
                        // restore below.
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Err", e.Message, "OK");
                    }
                }
            }

            IsControlEnable = true;
            IsBusy = false;
            (ExportToExcelCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Replaces both the cache and the shown rows with a fresh query, which drops any sort or
        /// local filter applied before.
        /// </summary>
        private async Task Search()
        {
            IsControlEnable = false;
            IsBusy = true;
            (SearchCommand as Command).ChangeCanExecute();

            var db = await InventoryDB.Instance;

            // The box values are passed as they stand, without trimming, so surrounding spaces
            // reach the query.
            _inventoryInnerList = await db.GetInventorysAsync(Barcode, ProductName, Location, Category);

            Inventorys.Clear();
            Inventorys.AddRange(_inventoryInnerList);
            IsBusy = false;
            IsControlEnable = true;
            (SearchCommand as Command).ChangeCanExecute();
        }

        private async Task BarcodeScan(CameraPreview obj)
        {
            obj.ToggleScanning();
        }
        /// <summary>
        /// Runs on each text change and rebuilds the shown rows from the cache rather than from the
        /// current view.
        /// </summary>
        private void SearchBarTextChanged(TextChangedEventArgs e)
        {
            // Emptying the last box that held text brings back the full cached list.
            if (string.IsNullOrEmpty(Barcode + ProductName + Location + Category))
            {
                Inventorys.Clear();
                Inventorys.AddRange(_inventoryInnerList);
                return;
            }
            // Contains is ordinal and case-sensitive, and an empty string matches everything, so
            // only the boxes with text filter. For example, Location "A1" alone keeps the rows
            // whose location contains "A1". Results keep the cache order, so a prior sort is lost.
            var result = _inventoryInnerList.Where(f =>
                                    f.ProductName.Contains(ProductName) &&
                                    f.Barcode.Contains(Barcode) &&
                                    f.Location.Contains(Location) &&
                                    f.Category.Contains(Category)
                                    ).ToList();

            Inventorys.Clear();
            Inventorys.AddRange(result);
        }

        /// <summary>
        /// Puts a scanned code into the barcode box and ignores a null result. An EAN-13 code,
        /// named "Ean13" on Android and "EAN13Code" on iOS, is dropped unless it has exactly 13
        /// characters.
        /// </summary>
        private async Task ScannerResultReceived(ScannedResult obj)
        {
            if (obj != null)
            {
                if ((Device.RuntimePlatform == Device.Android && obj.ResultType == "Ean13") ||
                (Device.RuntimePlatform == Device.iOS && obj.ResultType == "EAN13Code"))
                {
                    if (obj.ResultCode.Length != 13)
                    {
                        return;
                    }
                }
                Barcode = obj.ResultCode;
            }
        }

        private void ScannerStatusChanged(ScannerStatusModel scannerStatusModel)
        {
            TranslateExtension content = new TranslateExtension();

            // Only the exact string "Disconnected" counts as disconnected, and then the camera row
            // is hidden only if the event sets IsCameraViewHide. Any other status restores the row
            // to the configured height.
            if (scannerStatusModel.Status == "Disconnected")
            {
                content.Text = AppResources.DisabledScan;
                this.ScannerStatusColor = Xamarin.Forms.Color.FromHex("#ff4444");
                this.ScannerStatus = content.Text;

                if (scannerStatusModel.IsCameraViewHide)
                {
                    this.MainGridRowHeightForCamera = 0;

                    this.IsAbleCamera = false;
                }
            }
            else
            {
                content.Text = AppResources.AbledScan;
                this.ScannerStatusColor = Xamarin.Forms.Color.FromHex("#669900");
                this.ScannerStatus = content.Text;

                this.MainGridRowHeightForCamera = Settings.Instance.ScanViewHeight;
                this.IsAbleCamera = true;
            }
        }

        /// <summary>
        /// Skips headers with sorting disabled. Otherwise it flips SortFlag on the header itself
        /// (unsorted or ascending becomes descending, descending becomes ascending), sorts a copy
        /// of the shown rows by the header's field name and refills the collection.
        /// </summary>
        private void Sorted(DataGridHeader e)
        {
            if (!e.SortingEnabled)
                return;

            e.SortFlag = (e.SortFlag == SortingOrder.None || e.SortFlag == SortingOrder.Ascendant) ? SortingOrder.Descendant : SortingOrder.Ascendant;

            List<InventoryDto> list = Inventorys.ToList();
            SortData.SortList<InventoryDto>(ref list, e.SortFlag, e.FieldName);

            Inventorys.Clear();
            Inventorys.AddRange(list);
            list.Clear();
        }

        public string ScannerStatus
        {
            get { return _scannerStatus; }
            set { SetProperty(ref _scannerStatus, value); }
        }
        public Xamarin.Forms.Color ScannerStatusColor
        {
            get { return _scannerStatusColor; }
            set { SetProperty(ref _scannerStatusColor, value); }
        }
        public int MainGridRowHeightForCamera
        {
            get { return _mainGridRowHeightForCamera; }
            set { SetProperty(ref _mainGridRowHeightForCamera, value); }
        }
        public bool IsAbleCamera
        {
            get { return _isAbleCamera; }
            set { SetProperty(ref _isAbleCamera, value); }
        }

        public ObservableRangeCollection<InventoryDto> Inventorys
        {
            get { return _inventorys; }
            set { SetProperty(ref _inventorys, value); }
        }

        /// <summary>
        /// Search box texts. They start as empty strings because the local filter passes them to
        /// Contains, which throws on null.
        /// </summary>
        public string Barcode { get => _barcode; set => SetProperty(ref _barcode, value); }
        public string ProductName { get => _productName; set => SetProperty(ref _productName, value); }
        public string Location { get => _location; set => SetProperty(ref _location, value); }
        public string Category { get => _category; set => SetProperty(ref _category, value); }
    }
}
