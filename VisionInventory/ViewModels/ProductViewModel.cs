/*
 * Backs the product list screen by loading products from the inventory database, filtering them by
 * search text, opening the product page for new or viewed items, and importing or exporting
 * products as Excel sheets. Search fills a private full list and the bound Products collection.
 * Text filtering rebuilds only Products from that full list, and NewCompleted patches both lists
 * after the product page reports a saved ID. Long-running commands clear IsControlEnable, set
 * IsBusy and call ChangeCanExecute, so their buttons stay disabled until the work ends. Scanner
 * events copy a scanned code into ProductSarg and switch the status text, color and camera row
 * height.
 */
using Plugin.StoreReview;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using ExcelDataReader;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Essentials.Permissions;


namespace VisionInventory.ViewModels
{
    public class ProductViewModel : BaseViewModel
    {
        #region property
        /// <summary>
        /// Public and assigned from outside; NewCompleted calls ScrollTo on it, so it must be set
        /// before any product page completes.
        /// </summary>
        public CollectionView _collectionView;
        /// <summary>
        /// Bound list shown on screen; after filtering it holds only the matching subset of
        /// _productInnerList.
        /// </summary>
        ObservableRangeCollection<Models.ProductDto> _products = new ObservableRangeCollection<Models.ProductDto>();
        public ObservableRangeCollection<Models.ProductDto> Products { get => _products; set => SetProperty(ref _products, value); }

        /// <summary>
        /// Full product list from the last Search, patched by NewCompleted. The search filter and
        /// the import's insert-or-update decision both read it, so an import is compared against
        /// what was last loaded, not against the database at that moment.
        /// </summary>
        List<Models.ProductDto> _productInnerList = new List<Models.ProductDto>();

        Models.ProductDto _selectedProduct;
        public Models.ProductDto SelectedProduct { get => _selectedProduct; set => SetProperty(ref _selectedProduct, value); }

        /// <summary>
        /// ScannerResultReceived writes the scanned code here.
        /// </summary>
        string _productSarg = string.Empty;
        public string ProductSarg { get => _productSarg; set => SetProperty(ref _productSarg, value); }

        Color _scannerStatusColor;
        string _scannerStatus;
        /// <summary>
        /// Zero when the scanner disconnects with the camera view hidden; otherwise the
        /// ScanViewHeight setting.
        /// </summary>
        int _mainGridRowHeightForCamera;
        bool _isAbleCamera;
        public string ScannerStatus { get => _scannerStatus; set => SetProperty(ref _scannerStatus, value); }
        public Color ScannerStatusColor { get => _scannerStatusColor; set => SetProperty(ref _scannerStatusColor, value); }
        public int MainGridRowHeightForCamera { get => _mainGridRowHeightForCamera; set => SetProperty(ref _mainGridRowHeightForCamera, value); }
        public bool IsAbleCamera { get => _isAbleCamera; set => SetProperty(ref _isAbleCamera, value); }


        /// <summary>
        /// Read on each use, so pushes go through whichever page is MainPage at the time of the
        /// call.
        /// </summary>
        INavigation Navigation => Application.Current.MainPage.Navigation;
        #endregion

        public ICommand ImportToExcelCommand { get; private set; }
        public ICommand ExportToExcelCommand { get; private set; }
        public ICommand AddNewCommand { get; private set; }
        public ICommand SearchCommand { get; private set; }
        public ICommand ViewCommand { get; private set; }
        public ICommand SearchBarTextChangedCommand { get; private set; }
        public ICommand BarcodeScanCommand { get; private set; }
        public ICommand BarcodeDetectedCommand { get; private set; }
        public ICommand ScannerStatusChangedCommand { get; private set; }


        public ProductViewModel()
        {
            Title = Resx.AppResources.Product;
            // A Command re-evaluates its can-execute delegate only when ChangeCanExecute is
            // called, so each handler calls it after changing IsControlEnable.
            AddNewCommand = new Command(async () => await AddNewTask(), () => IsControlEnable);
            SearchCommand = new Command(async () => await Search(), () => IsControlEnable);
            ViewCommand = new Command<Models.ProductDto>(async (obj) => await View(obj), (obj) => IsControlEnable);
            // The text-changed and scanner commands have no can-execute check, so they still run
            // while another command is busy.
            SearchBarTextChangedCommand = new Command<TextChangedEventArgs>((obj) => SearchBarTextChanged(obj));
            BarcodeScanCommand = new Command<Views.CameraPreview>(async (obj) => await BarcodeScan(obj));
            BarcodeDetectedCommand = new Command<Views.ScannedResult>(async (obj) => await ScannerResultReceived(obj));
            ScannerStatusChangedCommand = new Command<Models.ScannerStatusModel>((obj) => ScannerStatusChanged(obj));
            
            ImportToExcelCommand = new Command(async () => await ImportToExcel(), () => IsControlEnable);
            ExportToExcelCommand = new Command(async () => await ExportToExcel(), () => IsControlEnable);

            // The constructor does not wait for the first load, so the list starts empty; the load
            // fills the bound list on the main thread.
            Device.BeginInvokeOnMainThread(async () => await Search());
        }


        /// <summary>
        /// Exports the currently shown Products, which is the filtered view rather than the full
        /// list, to an Excel file through ExportToShare, then opens the platform share sheet for
        /// that file.
        /// </summary>
        private async Task ExportToExcel()
        {
            IsControlEnable = false;
            IsBusy = true;
            (ExportToExcelCommand as Command).ChangeCanExecute();
            // With nothing to export, the controls are restored here because the reset at the end
            // is skipped by the early return.
            if (Products.Count == 0)
            {
                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            var fileName = await Helpers.ExportToShare.Instance.ToExcel(Products);
            // A null or empty name, or a file that does not exist, skips sharing without any
            // message.
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                try
                {
                    await Share.RequestAsync(new ShareFileRequest
                    {
                        Title = "Product List",
                        File = new ShareFile(fileName)
                    });
                }
                catch (Exception ex)
                {
                    // Share failures are reported in an alert, and the control reset below still
                    // runs afterward.
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
                }
            }

            IsControlEnable = true;
            IsBusy = false;
            (ExportToExcelCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Checks storage read permission and lets the user pick an xls or xlsx file. It then reads
        /// the first sheet, collects one ProductModel per distinct non-empty barcode and passes
        /// them to ImportBarcodeSave.
        /// </summary>
        private async Task ImportToExcel()
        {
            IsControlEnable = false;
            IsBusy = true;
            (ImportToExcelCommand as Command).ChangeCanExecute();

            var status = await CheckStatusAsync<StorageRead>();
            // A request is made only when permission is not already granted. A refusal re-enables
            // the controls, shows an alert and opens the app settings through the platform
            // service.
            if (status != PermissionStatus.Granted)
            {
                try
                {
                    var rt = await Xamarin.Essentials.Permissions.RequestAsync<StorageRead>();

                    if (rt != PermissionStatus.Granted)
                    {
                        IsControlEnable = true;
                        IsBusy = false;
                        (ImportToExcelCommand as Command).ChangeCanExecute();
                        await Application.Current.MainPage.DisplayAlert("Error", "Storage Permission Check", "OK");
                        DependencyService.Get<Interfaces.IPermissionSettingsService>().OpenAppSettings();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // An exception during the request also restores the controls and shows an
                    // alert, but does not open the settings.
                    System.Console.WriteLine(ex.Message);
                    IsControlEnable = true;
                    IsBusy = false;
                    (ImportToExcelCommand as Command).ChangeCanExecute();
                    await Application.Current.MainPage.DisplayAlert("Error", "Storage Permission Check", "OK");
                    return;
                }
            }

            // The allowed file types are UTType identifiers on iOS and MIME types on Android; no
            // other platform gets an entry.
            var customFileType = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                    { DevicePlatform.iOS, new[] { "com.microsoft.excel.xls", "org.openxmlformats.spreadsheetml.sheet" } }, // or general UTType values
                    { DevicePlatform.Android, new[] { "application/excel",
        "application/vnd.ms-excel",
        "application/x-excel",
        "application/x-msexcel",
        "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" } },
                });

            var options = new PickOptions()
            {
                PickerTitle = "Please select a file",
                FileTypes = customFileType
            };

            var result = await FilePicker.PickAsync(options);
            // A cancelled pick gives null and falls straight through to the control reset.
            if (result != null)
            {
                try
                {
                    var config = new ExcelDataReader.ExcelReaderConfiguration()
                    {
                        //  Specify a fallback encoding when to use when the encoding specified by the AppDomain's code page is not supported
                        FallbackEncoding = Encoding.Unicode
                    };

                    // CreateReader detects the xls or xlsx format from the stream, and both the
                    // stream and the reader are disposed when the block ends.
                    using (var stream = await result.OpenReadAsync())
                    using (var reader = ExcelDataReader.ExcelReaderFactory.CreateReader(stream, config))
                    {
                        // UseHeaderRow turns the first sheet row into column names, so data starts
                        // at the second row and a sheet with only a header yields no products.
                        var configuration = new ExcelDataReader.ExcelDataSetConfiguration()
                        {
                            ConfigureDataTable = (tableReader) => new ExcelDataReader.ExcelDataTableConfiguration()
                            {
                                UseHeaderRow = true
                            }
                        };

                        var dataSet = reader.AsDataSet(configuration);
                        if (dataSet.Tables.Count == 0)
                        {
                            return;
                        }
                        System.Console.WriteLine(dataSet.Tables[0].Columns.Count);

                        var lst = new List<Models.ProductModel>();

                        // A sheet needs at least two columns to be read. Each row reads cells 0
                        // through 7 as barcode, name, location, category, cost, price, in-use flag
                        // and comment; a column the sheet lacks reads as empty, its flag as "Y".
                        var columns = dataSet.Tables[0].Columns.Count;
                        if (columns >= 2)
                        {
                            foreach (System.Data.DataRow row in dataSet.Tables[0].Rows)
                            {
                                // Rows with an empty first cell are skipped, and a barcode that is
                                // already collected after trimming keeps its first row while later
                                // duplicates are dropped. For example, rows with " A1 " and "A1"
                                // give a single product with barcode "A1".
                                if (row[0] != null && !string.IsNullOrEmpty(row[0].ToString()) && !lst.Exists(x => x.Barcode == row[0].ToString().Trim()))
                                {
                                    double cost = 0, price = 0;
                                    // TryParse uses the current culture and leaves 0 when the cell
                                    // is not a number or the column is absent. For example, "12.5"
                                    // gives 12.5 and "abc" gives 0.
                                    double.TryParse(columns > 4 ? row[4].ToString() : "", out cost);
                                    double.TryParse(columns > 5 ? row[5].ToString() : "", out price);
                                    lst.Add(new Models.ProductModel()
                                    {
                                        Barcode = row[0].ToString().Trim(),
                                        ProductName = row[1].ToString(),
                                        Location = columns > 2 ? row[2].ToString() : "",
                                        Category = columns > 3 ? row[3].ToString() : "",
                                        Cost = cost,
                                        Price = price,
                                        IsUsed = columns > 6 ? row[6].ToString() : "Y",
                                        Comment = columns > 7 ? row[7].ToString() : ""
                                    });
                                }
                            }
                            // The save runs inside the using block, so the reader stays open until
                            // the database work ends; ImportBarcodeSave catches its own
                            // exceptions.
                            await ImportBarcodeSave(lst);
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Error", "File Error", "OK");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The controls are restored here, and again by the reset after the block.
                    IsControlEnable = true;
                    IsBusy = false;
                    (ImportToExcelCommand as Command).ChangeCanExecute();
                    System.Console.WriteLine(ex.Message);
                    await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                }
            }
            IsControlEnable = true;
            IsBusy = false;
            (ImportToExcelCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Matches each imported row to a loaded product by trimmed barcode. With no match it
        /// inserts a new row stamped with created and modified times; with a match it updates that
        /// ID, keeping its barcode and creation time. For example, three rows with one barcode
        /// already loaded report Insert Count 2 and Update Count 1.
        /// </summary>
        private async Task ImportBarcodeSave(List<Models.ProductModel> lstClient)
        {
            var update = 0;
            var insert = 0;
            try
            {
                // The database instance is obtained asynchronously once and reused for every row.
                var db = await Data.InventoryDB.Instance;
                foreach (var item in lstClient)
                {
                    var dbProduct = _productInnerList.Where(i => i.Barcode == item.Barcode.Trim()).FirstOrDefault();
                    if (dbProduct == null)
                    {
                        // Timestamps are local time stored as text in the form yyyy-MM-dd
                        // HH:mm:ss.
                        await db.InsertAsync(new Models.ProductModel()
                        {
                            ProductName = item.ProductName.Trim(),
                            Barcode = item.Barcode.Trim(),
                            Location = string.IsNullOrEmpty(item.Location) ? "" : item.Location.Trim(),
                            Category = string.IsNullOrEmpty(item.Category) ? "" : item.Category.Trim(),
                            Cost = item.Cost,
                            Price = item.Price,
                            IsUsed = item.IsUsed.Trim(),
                            Comment = item.Comment,
                            CreatedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            ModifiedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                        });
                        insert++;
                    }
                    else
                    {
                        // The update writes the whole row by ID, so every column is filled, and
                        // CreatedDate is carried over from the loaded product.
                        await db.UpdateAsync(new Models.ProductModel()
                        {
                            ID = dbProduct.ID,
                            ProductName = item.ProductName.Trim(),
                            Barcode = dbProduct.Barcode.Trim(),
                            Location = string.IsNullOrEmpty(item.Location.Trim()) ? "" : item.Location.Trim(),
                            Category = string.IsNullOrEmpty(item.Category.Trim()) ? "" : item.Category.Trim(),
                            Cost = item.Cost,
                            Price = item.Price,
                            IsUsed = item.IsUsed.Trim(),
                            Comment = item.Comment,
                            CreatedDate = dbProduct.CreatedDate,
                            ModifiedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                        });
                        update++;
                    }
                }

                // The reload happens before the alert, so the list already shows the imported
                // values. A failure partway through leaves the earlier rows saved and shows the
                // error instead of the counts.
                await Search();
                System.Console.WriteLine("ok");
                await Application.Current.MainPage.DisplayAlert("Import Product", $"Insert Count : {insert}\nUpdate Count : {update}", "OK");
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Toggles scanning on the camera view passed as the command parameter; nothing is awaited,
        /// so it completes synchronously.
        /// </summary>
        private async Task BarcodeScan(Views.CameraPreview obj)
        {
            obj.ToggleScanning();
        }

        private void SearchBarTextChanged(TextChangedEventArgs e)
        {
            // Clearing the search text also clears the selection and restores the full list.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                SelectedProduct = null;
                Products.Clear();
                Products.AddRange(_productInnerList);
                return;
            }
            // string.Contains is ordinal and case-sensitive and matches either the name or the
            // barcode. For example, "ab" matches barcode "1ab2" but not the name "AB".
            var lst = _productInnerList.Where(f => f.ProductName.Contains(e.NewTextValue) || f.Barcode.Contains(e.NewTextValue)).ToList();

            Products.Clear();
            Products.AddRange(lst);
        }
        private async Task Edit(Models.ProductDto obj)
        {

        }

        /// <summary>
        /// Opens the product page in VIEW mode for the tapped product. The page's Completed event
        /// is wired to NewCompleted, so a change saved there flows back into both lists.
        /// </summary>
        private async Task View(Models.ProductDto obj)
        {
            IsControlEnable = false;
            (ViewCommand as Command).ChangeCanExecute();
            SelectedProduct = obj;

            var vm = new ProductNewViewModel
            {
                SelectedProduct = obj,
                Mode = "VIEW",
                Title = Resx.AppResources.ProductDeatil
            };

            var page = new Views.ProductNewPage(vm)
            {
                BindingContext = vm
            };
            page.Completed += NewCompleted;
            await Navigation.PushAsync(page);

            // The controls are re-enabled once the push finishes, not when the pushed page closes.
            IsControlEnable = true;
            (ViewCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Replaces _productInnerList with a fresh database load and refills Products from it. This
        /// drops any filter, even if search text is still in the bar.
        /// </summary>
        private async Task Search()
        {
            IsBusy = true;
            _productInnerList = await (await Data.InventoryDB.Instance).GetProductsAsync();
            Products.Clear();
            Products.AddRange(_productInnerList);
            IsBusy = false;
        }

        /// <summary>
        /// Opens an empty product page in NEW mode with editing on, and also wires its completion
        /// to NewCompleted.
        /// </summary>
        private async Task AddNewTask()
        {
            IsControlEnable = false;
            IsBusy = true;
            (AddNewCommand as Command).ChangeCanExecute();

            var vm = new ProductNewViewModel
            {
                IsEdit = true,
                Mode = "NEW",
                Title = Resx.AppResources.ProductNew
            };

            var page = new Views.ProductNewPage(vm)
            {
                BindingContext = vm
            };
            page.Completed += NewCompleted;
            await Navigation.PushAsync(page);

            IsBusy = false;
            IsControlEnable = true;
            (AddNewCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Receives the saved product's ID from the product page; an ID of zero or less leaves the
        /// lists untouched. Otherwise the product is reloaded, moved to the top of Products,
        /// scrolled into view, selected, and swapped into _productInnerList.
        /// </summary>
        public async void NewCompleted(int productID)
        {
            if (productID > 0)
            {
                var products = await (await Data.InventoryDB.Instance).GetProductAsync(productID);
                if (products != null && products.Count() > 0)
                {
                    // Inserted at the top; an edited product leaves its old place first, so it
                    // is shown once.
                    Products.Remove(Products.FirstOrDefault(p => p.ID == productID));
                    Products.Insert(0, products[0]);
                    _collectionView.ScrollTo(0, position: ScrollToPosition.MakeVisible);
                    SelectedProduct = products[0];
                    // Contains compares references, so the earlier copy of an edited product is
                    // taken out before the freshly loaded one is added.
                    _productInnerList.RemoveAll(p => p.ID == productID);
                    if (!_productInnerList.Contains(products[0]))
                    {
                        _productInnerList.Add(products[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Copies a scanned code into ProductSarg. EAN-13 results, named Ean13 on Android and
        /// EAN13Code on iOS, are dropped unless they are exactly 13 characters long; other result
        /// types pass at any length.
        /// </summary>
        private async Task ScannerResultReceived(Views.ScannedResult obj)
        {
            if (obj != null)
            {
                // && binds tighter than ||, so this reads as Android with Ean13, or iOS with
                // EAN13Code.
                if (Device.RuntimePlatform == "Android" && obj.ResultType == "Ean13" || Device.RuntimePlatform == "iOS" && obj.ResultType == "EAN13Code")
                {
                    if (obj.ResultCode.Length != 13)
                    {
                        return;
                    }
                }

                ProductSarg = obj.ResultCode;
            }
        }

        /// <summary>
        /// Any status other than Disconnected counts as connected and shows the camera row at the
        /// saved height. Disconnected hides the row only when IsCameraViewHide is set; otherwise it
        /// leaves the row height and IsAbleCamera as they were.
        /// </summary>
        private void ScannerStatusChanged(Models.ScannerStatusModel scannerStatusModel)
        {
            if (scannerStatusModel.Status == "Disconnected")
            {
                ScannerStatusColor = Color.FromHex("#ff4444");
                ScannerStatus = Resx.AppResources.DisabledScan;
                if (scannerStatusModel.IsCameraViewHide)
                {
                    MainGridRowHeightForCamera = 0;
                    IsAbleCamera = false;
                }
            }
            else
            {
                ScannerStatusColor = Color.FromHex("#669900");
                ScannerStatus = Resx.AppResources.AbledScan;
                MainGridRowHeightForCamera = Helpers.Settings.Instance.ScanViewHeight;
                IsAbleCamera = true;
            }
        }


    }
}
