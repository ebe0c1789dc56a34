/*
 * Runs the daily inventory screen. A date and four text boxes (barcode, product name, location,
 * category) query the database for that day's rows. The rows are kept in a private cache list, and
 * a bound observable collection holds the rows on screen. Search replaces the cache, the
 * text-changed command re-filters that cache locally without touching the database, and a header
 * tap re-sorts only the rows currently shown. Camera scan results fill the barcode box, scanner
 * status events set the status text, its color and the camera row's height, and export writes the
 * shown rows to a spreadsheet and opens the platform share sheet.
 */
using System;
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
    internal class InventoryDailyViewModel : BaseViewModel
    {
        private INavigation Navigation => Xamarin.Forms.Application.Current.MainPage.Navigation;

        public ICommand SearchCommand { get; private set; }

        /// <summary>
        /// Rows bound to the grid. The methods here refill it in place with Clear and AddRange
        /// rather than assigning a new collection, so the view stays bound to the same instance.
        /// </summary>
        private ObservableRangeCollection<InventoryDailyDto> _inventorys = new ObservableRangeCollection<InventoryDailyDto>();
        /// <summary>
        /// Holds the last database result. Local filtering in SearchBarTextChanged works against
        /// this list, so it only narrows what the most recent Search returned, in the order the
        /// database gave it.
        /// </summary>
        private List<InventoryDailyDto> _innerList = new List<InventoryDailyDto>();

        /// <summary>
        /// The day being inventoried. Search sends it as "yyyy-MM-dd", while export passes only its
        /// year and month as "yyyy-MM".
        /// </summary>
        private DateTime _inventoryDate;

        private string _barcode = string.Empty;
        private string _productName = string.Empty;
        private string _location = string.Empty;
        private string _category = string.Empty;

        private Xamarin.Forms.Color _scannerStatusColor;
        private string _scannerStatus;
        /// <summary>
        /// Height of the grid row that hosts the camera preview. A value of 0 hides it; otherwise
        /// the height comes from Settings.ScanViewHeight.
        /// </summary>
        private int _mainGridRowHeightForCamera;

        private bool _isAbleCamera;

        public ICommand SearchBarTextChangedCommand { get; private set; }
        public ICommand BarcodeScanCommand { get; private set; }
        public ICommand BarcodeDetectedCommand { get; private set; }
        public ICommand ScannerStatusChangedCommand { get; private set; }
        public ICommand ExportToExcelCommand { get; private set; }

        /// <summary>
        /// Builds the title from the localized resource and wires each command. Search and export
        /// both use IsControlEnable as CanExecute, so each button greys out while that flag is
        /// false, once that command's ChangeCanExecute has been raised.
        /// </summary>
        public InventoryDailyViewModel() : base()
        {
            TranslateExtension content = new TranslateExtension();
            content.Text = AppResources.Inventory4Daily;
            this.Title = content.Text;

            // Starts on today's date, so a first search made without touching the date looks up
            // the current day.
            InventoryDate = DateTime.Now;

            SortedCommand = new Command<DataGridHeader>(Sorted);

            SearchCommand = new Command(async () => await Search(),
                               () =>
                               {
                                   return IsControlEnable;
                               });

            SearchBarTextChangedCommand = new Command<TextChangedEventArgs>((obj) => SearchBarTextChanged(obj));
            BarcodeScanCommand = new Command<CameraPreview>(async (obj) => await BarcodeScan(obj));
            BarcodeDetectedCommand = new Command<ScannedResult>(async (obj) => await ScannerResultReceived(obj));
            ScannerStatusChangedCommand = new Command<ScannerStatusModel>((obj) => ScannerStatusChanged(obj));
            ExportToExcelCommand = new Command(async () => await ExportToExcel(),
                                    () =>
                                    {
                                        return IsControlEnable;
                                    }
                                );
        }

        /// <summary>
        /// Exports the rows currently shown, so a local filter or sort carries into the file. The
        /// busy and enable flags are set on entry and restored on each exit path, and
        /// ChangeCanExecute makes the button re-read IsControlEnable.
        /// </summary>
        private async Task ExportToExcel()
        {
            IsControlEnable = false;
            IsBusy = true;
            (ExportToExcelCommand as Command).ChangeCanExecute();

            // Nothing to export, so the controls are restored before leaving; without this the
            // button would stay disabled.
            if (Inventorys.Count == 0)
            {
                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            // A null or empty path, or a path not found on disk, skips sharing and falls through
            // to the restore below.
            string savedFile = await ExportToShare.Instance.ToExcel(Inventorys, InventoryDate.ToString("yyyy-MM"));
            if (!string.IsNullOrEmpty(savedFile))
            {
                if (File.Exists(savedFile))
                {
                    try
                    {
                        TranslateExtension content = new TranslateExtension();
                        content.Text = AppResources.Inventory4Daily;

                        await Xamarin.Essentials.Share.RequestAsync(new ShareFileRequest
                        {
                            Title = content.Text,
                            File = new ShareFile(savedFile)
                        });
                    }
                    catch (System.Exception e)
                    {
                        // An error from the share request is shown as an alert and does not stop
                        // the controls from being re-enabled.
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Err", e.Message, "OK");
                    }
                }
            }

            IsControlEnable = true;
            IsBusy = false;
            (ExportToExcelCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Queries the database with the date and the trimmed boxes, then replaces both the cache
        /// and the shown rows, so any earlier sort or local filter is dropped.
        /// </summary>
        private async Task Search()
        {
            IsControlEnable = false;
            IsBusy = true;
            (SearchCommand as Command).ChangeCanExecute();
            
            var db = await InventoryDB.Instance;

            // Each box is trimmed, so leading or trailing spaces typed by the user do not reach
            // the query.
            var result = await db.GetInventoryDailyAsync(InventoryDate.ToString("yyyy-MM-dd")
                                    , Barcode.Trim()
                                    , ProductName.Trim()
                                    , Location.Trim()
                                    , Category.Trim());

            _innerList = result;

            Inventorys.Clear();
            Inventorys.AddRange(_innerList);
            IsBusy = false;
            IsControlEnable = true;
            (SearchCommand as Command).ChangeCanExecute();
        }
        private void SearchBarTextChanged(TextChangedEventArgs e)
        {
            // When every box is empty, show the whole cached list; a box that still holds text
            // keeps filtering below.
            if (string.IsNullOrEmpty(Barcode + ProductName + Location + Category))
            {
                Inventorys.Clear();
                Inventorys.AddRange(_innerList);
                return;
            }
            // string.Contains is ordinal and case-sensitive, and an empty box matches every row,
            // so only the boxes holding text narrow the result. For example, Barcode "12" with the
            // other boxes empty keeps the rows whose barcode contains "12". Filtering starts from
            // _innerList, so a sort applied to the shown rows is lost.
            var result = _innerList.Where(f =>
                                    f.ProductName.Contains(ProductName) &&
                                    f.Barcode.Contains(Barcode) &&
                                    f.Location.Contains(Location) &&
                                    f.Category.Contains(Category)).ToList();

            Inventorys.Clear();
            Inventorys.AddRange(result);
        }
        /// <summary>
        /// Starts or stops camera scanning on the preview control that the view passes in.
        /// </summary>
        private async Task BarcodeScan(CameraPreview obj)
        {
            obj.ToggleScanning();
        }
        /// <summary>
        /// Copies a scanned code into the barcode box and ignores a null result. Each platform
        /// reports EAN-13 under its own type name, and a code of that type is accepted only if it
        /// has 13 characters; other symbologies pass through unchecked.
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

            // A disconnected scanner shows the disabled text and color, but the camera row is
            // hidden only when the event asks for it. Every other status counts as connected.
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

                // A connected scanner restores the camera row to the configured height and
                // re-enables the camera.
                this.MainGridRowHeightForCamera = Settings.Instance.ScanViewHeight;
                this.IsAbleCamera = true;
            }
        }

        /// <summary>
        /// Handles a header tap on the grid. The header object carries its own sort state, and that
        /// state is updated in place before the rows are reordered.
        /// </summary>
        private void Sorted(DataGridHeader e)
        {
            Console.WriteLine(e.SortFlag);
            Console.WriteLine(e.SortingEnabled);
            Console.WriteLine(e.FieldName);

            if (!e.SortingEnabled)
                return;

            // Toggles the direction: an unsorted or ascending column becomes descending, and a
            // descending one becomes ascending. So the first tap on a column sorts it descending
            // and the second ascending.
            e.SortFlag = (e.SortFlag == SortingOrder.None || e.SortFlag == SortingOrder.Ascendant) ? SortingOrder.Descendant : SortingOrder.Ascendant;

            // Sorts a copy of the shown rows by the header's field name, then refills the bound
            // collection in the sorted order.
            List<InventoryDailyDto> list = Inventorys.ToList();
            SortData.SortList<InventoryDailyDto>(ref list, e.SortFlag, e.FieldName);

            Inventorys.Clear();
            Inventorys.AddRange(list);
            list.Clear();
        }

        public DateTime InventoryDate
        {
            get { return _inventoryDate; }
            set
            {
                SetProperty(ref _inventoryDate, value);
            }
        }

        public ObservableRangeCollection<InventoryDailyDto> Inventorys
        {
            get { return _inventorys; }
            set { SetProperty(ref _inventorys, value); }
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

        /// <summary>
        /// Search box texts. They start as empty strings because Search trims them and the local
        /// filter passes them to Contains, and both would throw on null.
        /// </summary>
        public string Barcode { get => _barcode; set => SetProperty(ref _barcode, value); }
        public string ProductName { get => _productName; set => SetProperty(ref _productName, value); }
        public string Location { get => _location; set => SetProperty(ref _location, value); }
        public string Category { get => _category; set => SetProperty(ref _category, value); }

    }
}
