/*
 * Backs the screen that lists one order's lines. It loads them from the InventoryDB singleton into
 * an observable collection that the view binds to. Lines can be added by scanner, camera barcode
 * or typed barcode, quantities confirmed and saved, checked lines deleted, barcodes imported from
 * an Excel sheet, the list exported for sharing, and columns sorted. The constructor wires each
 * command to a private async handler. Several handlers clear IsControlEnable and call
 * ChangeCanExecute so their command cannot start again until they finish. Handlers that add or
 * remove lines also update SelectedOrder.ItemCount and the page Title, and scrolling and the snack
 * bar go through the public _collectionView and _view fields, which the page assigns.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;

using VisionInventory.Controls;
using VisionInventory.Helpers;
using VisionInventory.Models;
using VisionInventory.Interfaces;
using VisionInventory.Resx;
using VisionInventory.Views;

using Command = Xamarin.Forms.Command;
using VisionInventory.Data;
using System.Data;
using System.Text;

using ExcelDataReader;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.CommunityToolkit.Extensions;

namespace VisionInventory.ViewModels
{
    /// <summary>
    /// Title, IsBusy, IsControlEnable, SortedCommand and SetProperty are used here but declared in
    /// BaseViewModel.
    /// </summary>
    public class OrderLineViewModel : BaseViewModel
    {
        /// <summary>
        /// The handlers clear, refill, insert into and remove from this one instance rather than
        /// assigning a new collection, so the binding keeps watching the same object.
        /// </summary>
        private ObservableRangeCollection<VisionInventory.Models.OrderLineDto> _orderLines = new ObservableRangeCollection<OrderLineDto>();
        /// <summary>
        /// The line being edited. Quantity text typed into the entry is written into this item, and
        /// scans and lookups set it to the line they touched.
        /// </summary>
        private OrderLineDto _selectedItem;
        private OrderDto _selectedOrder;

        private string _scannerStatus;
        private Xamarin.Forms.Color _scannerStatusColor;
        /// <summary>
        /// Scans and typed barcodes call ScrollTo on this, so the page must assign it before either
        /// can arrive.
        /// </summary>
        public CollectionView _collectionView = null;
        /// <summary>
        /// Bound height of the camera row: 0 collapses it, and a connected scanner sets it to
        /// Settings.Instance.ScanViewHeight.
        /// </summary>
        private int _mainGridRowHeightForCamera;
        private bool _isAbleCamera = false;
        private string _newProduct;

        /// <summary>
        /// The page that hosts this view model; DisplaySnackBarAdvanced shows its snack bar through
        /// it.
        /// </summary>
        public ContentPage _view;

        /// <summary>
        /// Read afresh on each access from whatever page is currently the application's main page.
        /// </summary>
        INavigation Navigation => Xamarin.Forms.Application.Current.MainPage.Navigation;

        public ICommand ScannerResultReceivedCommand { get; private set; }
        public ICommand NewProductCompletedCommand { get; private set; }
        public ICommand BarcodeDetectedCommand { get; private set; }
        public ICommand ScannerStatusChangedCommand { get; private set; }
        public ICommand ConfirmQtyEntryFocusedCommand { get; private set; }
        public ICommand ConfirmQtyTextChangedCommand { get; set; }
        public ICommand ImportToExcelCommand { get; private set; }
        public ICommand ExportToExcelCommand { get; private set; }
        public ICommand ScannerSettingCommand { get; private set; }
        public ICommand LineItemEditCommand { get; private set; }
        public ICommand LineItemDeleteCommand { get; private set; }
        public ICommand ConfirmQtyEntryTextChangedCommand { get; private set; }
        public ICommand SendToPCCommand { get; private set; }

        private readonly object lockObject = new object();

        /// <summary>
        /// Commands given a canExecute of IsControlEnable re-query it only when ChangeCanExecute is
        /// called, which is why every handler that flips the flag calls it right after.
        /// </summary>
        public OrderLineViewModel(
            int orderID
            )
        {
            SortedCommand = new Command<DataGridHeader>(Sorted);

            NewProductCompletedCommand = new Command<object>(
                async (object obj) => await NewProductCompleted(obj)
                );

            BarcodeDetectedCommand = new Command<ScannedResult>(
                async (ScannedResult obj) => await ScannerResultReceived(obj)
                );

            ScannerStatusChangedCommand = new Command<ScannerStatusModel>(
                (ScannerStatusModel obj) => ScannerStatusChanged(obj)
                );

            // Import, export, delete and the quantity command share IsControlEnable, so while one
            // runs with the flag cleared, the others report they cannot execute too.
            ImportToExcelCommand = new Command(
                async () => await ImportToExcel(),
                () => IsControlEnable);

            ExportToExcelCommand = new Command(
                async () => await ExportToExcel(),
                () => IsControlEnable);

            LineItemEditCommand = new Command<int>(
                async (int obj) => await LineItemEdit(obj)
                );

            LineItemDeleteCommand = new Command(
                async () => await LineItemDelete(),
                () => IsControlEnable);

            ConfirmQtyEntryTextChangedCommand = new Command<object>(
                async (object obj) => await ConfirmQtyEntryTextChanged(obj),
                (object obj) => IsControlEnable);

            // Search only posts its work to the main thread, so the constructor returns before any
            // line is loaded.
            Search(orderID);
        }

        /// <summary>
        /// Loads the order's lines without blocking the caller, changing the bound list on the
        /// main thread. The item count and title come from the loaded list, and the visible list
        /// is replaced wholesale.
        /// </summary>
        private void Search(int orderID)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    List<OrderLineDto> list = await (await InventoryDB.Instance).GetOrderLineAsync(orderID);
                    // The count is taken from the loaded list, so after an import reload it
                    // matches the database instead of relying on the increments made elsewhere.
                    SelectedOrder.ItemCount = list.Count;
                    this.Title = SelectedOrder.DisplayName;

                    OrderLines.Clear();
                    OrderLines.AddRange(list, NotifyCollectionChangedAction.Add);
                }
                catch (Exception ex)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                }
            });
        }
        /// <summary>
        /// Clears the flags and returns at once on an empty list. Otherwise it asks ExportToShare
        /// for a file and opens the platform share sheet on it, restoring the flags at the end; a
        /// sharing failure becomes an "Err" alert.
        /// </summary>
        private async Task ExportToExcel()
        {
            IsControlEnable = false; IsBusy = true;
            (ExportToExcelCommand as Command).ChangeCanExecute();
            if (OrderLines.Count == 0)
            {
                IsControlEnable = true; IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            // A null or empty path, or a path whose file does not exist, skips sharing quietly and
            // just re-enables the controls.
            string FilePath = await ExportToShare.Instance.ToExcel(OrderLines, SelectedOrder);
            if (!string.IsNullOrEmpty(FilePath))
            {
                if (File.Exists(FilePath))
                {
                    try
                    {
                        await Share.RequestAsync(new ShareFileRequest
                        {
                            Title = SelectedOrder.OrderTypeName + " List",
                            File = new ShareFile(FilePath)
                        });
                    }
                    catch (Exception ex)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
                    }
                }
            }

            IsControlEnable = true; IsBusy = false;
            (ExportToExcelCommand as Command).ChangeCanExecute();
        }
        /// <summary>
        /// Asks for storage read permission if needed, then lets the user pick an Excel file. It
        /// reads the first sheet, with row one as headers: column one is the barcode and column
        /// three an optional quantity. The distinct barcodes go to ImportBarcodeSave, and controls
        /// are re-enabled on the paths that reach the end or the catch.
        /// </summary>
        private async Task ImportToExcel()
        {
            IsControlEnable = false; IsBusy = true;
            (ImportToExcelCommand as Command).ChangeCanExecute();

            // Only asks when the permission is not already granted. A refusal shows an alert and
            // opens the app's settings page so the user can grant it there.
            if (await Permissions.CheckStatusAsync<Permissions.StorageRead>() != PermissionStatus.Granted)
            {
                try
                {
                    if (await Permissions.RequestAsync<Permissions.StorageRead>() != PermissionStatus.Granted)
                    {
                        IsControlEnable = true; IsBusy = false;
                        (ImportToExcelCommand as Command).ChangeCanExecute();

                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "Storage Permission Check", "OK");
                        DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    IsControlEnable = true; IsBusy = false;
                    (ImportToExcelCommand as Command).ChangeCanExecute();

                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "Storage Permission Check", "OK");
                    return;
                }
            }

            // Restricts the picker to Excel files: iOS filters by type identifiers and Android by
            // MIME types. No other platform has an entry in this map.
            var excelFileType = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                        {
                            { DevicePlatform.iOS, new[] { "com.microsoft.excel.xls", "org.openxmlformats.spreadsheetml.sheet" } },
                            { DevicePlatform.Android,
                                new[] { "application/excel", "application/vnd.ms-excel", "application/x-excel", "application/x-msexcel","application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"}
                            },
                        });
            FileResult result = await FilePicker.PickAsync(new PickOptions
            {
                PickerTitle = "Please select a file",
                FileTypes = excelFileType
            });

            // A null result means the picker was dismissed; control goes straight to re-enabling
            // the command.
            if (result != null)
            {
                try
                {
                    // ExcelDataReader uses the fallback encoding when the workbook does not state
                    // its own.
                    var config = new ExcelReaderConfiguration() { FallbackEncoding = Encoding.Unicode };

                    using (var reader = ExcelReaderFactory.CreateReader(await result.OpenReadAsync(), config))
                    {
                        // With UseHeaderRow, the first sheet row becomes the column names and is
                        // not returned as data, so a header like "Barcode, Name, Qty" is never
                        // imported as a barcode.
                        var conf = new ExcelDataSetConfiguration()
                        {
                            ConfigureDataTable = (tableReader) => new ExcelDataTableConfiguration()
                            {
                                UseHeaderRow = true
                            }
                        };

                        DataSet dataSet = reader.AsDataSet(conf);
                        if (dataSet.Tables.Count == 0) return;
                        Console.WriteLine(dataSet.Tables[0].Columns.Count);

                        List<OrderLineDto> lstClient = new List<OrderLineDto>();

                        // At least two columns are required, but only the first and third are
                        // read. A one-column sheet gets the "File Error" alert.
                        if (dataSet.Tables[0].Columns.Count >= 2)
                        {
                            foreach (DataRow row in dataSet.Tables[0].Rows)
                            {
                                // Empty cells come back as DBNull, whose ToString is empty, so the
                                // string check below is what skips blank barcode rows.
                                if (row[0] != null)
                                {
                                    if (!string.IsNullOrEmpty(row[0].ToString()))
                                    {
                                        // Duplicate barcodes in the sheet are compared after
                                        // trimming, and the first row wins: rows "123 …5" and "
                                        // 123 …9" yield one line with quantity 5.
                                        if (!lstClient.Exists(x => x.Barcode == row[0].ToString().Trim()))
                                        {
                                            // If the third cell is missing or does not parse as an
                                            // integer, the quantity stays 0.
                                            int confirmQty = 0;
                                            // A cell holding 7.5 gives the text "7.5", which fails
                                            // integer parsing, so that row's quantity is 0.
                                            Int32.TryParse(dataSet.Tables[0].Columns.Count > 2 ? row[2].ToString() : "", out confirmQty);
                                            lstClient.Add(
                                                new OrderLineDto
                                                {
                                                    Barcode = row[0].ToString().Trim(),
                                                    ConfirmQty = confirmQty
                                                });
                                        }
                                    }
                                }
                            }
                            await ImportBarcodeSave(lstClient);
                        }
                        else
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "File Error", "OK");
                        }
                    }
                }
                catch (Exception ex)
                {
                    IsControlEnable = true; IsBusy = false;
                    (ImportToExcelCommand as Command).ChangeCanExecute();
                    Console.WriteLine(ex.Message);
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                }
            }

            IsControlEnable = true; IsBusy = false;
            (ImportToExcelCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// For each imported barcode, looks the product up and inserts a new order line. OrderQty
        /// and ConfirmQty both take the sheet quantity, and cost and price come from the product.
        /// Unknown barcodes are counted as rejects. Lines already on the order are not consulted,
        /// so a barcode already present gets another line.
        /// </summary>
        private async Task ImportBarcodeSave(List<OrderLineDto> lstClient)
        {
            int reject = 0;
            int insert = 0;

            try
            {
                InventoryDB db = await InventoryDB.Instance;
                foreach (OrderLineDto key in lstClient)
                {
                    var product = await db.GetProduct4BarcodeAsync(key.Barcode.Trim());
                    if (product != null)
                    {
                        await db.InsertAsync(new OrderLineModel
                        {
                            OrderID = SelectedOrder.ID,
                            ProductID = product.ID,
                            OrderQty = key.ConfirmQty,
                            ConfirmQty = key.ConfirmQty,
                            Cost = product.Cost,
                            Price = product.Price,
                            CreateDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            ModifiedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                        });
                        insert++;
                    }
                    else { reject++; }
                }

                // Reloads from the database instead of adding rows locally, so the new lines
                // arrive with their ids, names and inventory figures, and ItemCount is recounted.
                Search(SelectedOrder.ID);
                Console.WriteLine("ok");
                // For a sheet of 10 barcodes where 8 match products, this reports Insert Count 8
                // and Reject Count 2. If an insert throws midway, earlier inserts stay, the error
                // alert shows, and no reload happens.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Import Product", $"Insert Count : {insert}\nReject Count : {reject}", "OK");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Handles two payloads. Entry text changes update SelectedItem's ConfirmQty in memory. An
        /// OrderLineDto is written back to the database if one of its status flags says "UPDATE".
        /// </summary>
        private async Task ConfirmQtyEntryTextChanged(object obj)
        {
            IsControlEnable = false;
            (ConfirmQtyEntryTextChangedCommand as Command).ChangeCanExecute();

            if (obj is TextChangedEventArgs)
            {
                if (SelectedItem != null)
                {
                    var newTextValue = (obj as TextChangedEventArgs).NewTextValue;
                    if (!string.IsNullOrEmpty(newTextValue))
                    {
                        int newValue;
                        // Only text containing a '.' changes anything, and the part before the
                        // first dot is parsed: "12.0" sets 12, ".5" sets 0, and "12" without a dot
                        // leaves the quantity as it was.
                        for (var i = 0; i < newTextValue.Length; i++)
                        {
                            Console.WriteLine(newTextValue[i]);
                            if (newTextValue[i].ToString() == ".")
                            {
                                if (Int32.TryParse(newTextValue.Substring(0, i), out newValue))
                                {
                                    SelectedItem.ConfirmQty = newValue;
                                    // Writing the item back at its own index raises a Replace
                                    // notification, so the view redraws that row with the new
                                    // quantity.
                                    OrderLines[OrderLines.IndexOf(SelectedItem)] = SelectedItem;
                                }
                                else
                                {
                                    SelectedItem.ConfirmQty = 0;
                                    OrderLines[OrderLines.IndexOf(SelectedItem)] = SelectedItem;
                                }
                                break;
                            }
                        }
                    }
                }
                else { Console.WriteLine("null"); }
            }
            else if (obj is VisionInventory.Models.OrderLineDto)
            {
                var item = obj as OrderLineDto;
                if (item != null)
                {
                    var db = await InventoryDB.Instance;
                    // ScannerResultReceived sets ScanStatus when it bumps a quantity. A line with
                    // no flag set causes no database write.
                    if (item.QtyStatus == "UPDATE" || item.ButtonStatus == "UPDATE" || item.ScanStatus == "UPDATE")
                    {
                        // Carries the existing row ID and CreateDate so UpdateAsync overwrites
                        // that row; only ModifiedDate gets the current time.
                        OrderLineModel modified = new OrderLineModel
                        {
                            ID = item.OrderLineID,
                            OrderID = item.OrderID,
                            ProductID = item.ProductID,
                            OrderQty = item.OrderQty,
                            ConfirmQty = item.ConfirmQty,
                            Cost = item.Cost,
                            Price = item.Price,
                            CreateDate = item.CreateDate,
                            ModifiedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                        };
                        // Flags are cleared before the write, so a later event for the same line
                        // skips the write unless something marks it again.
                        item.QtyStatus = string.Empty;
                        item.ButtonStatus = string.Empty;
                        item.ScanStatus = string.Empty;

                        await db.UpdateAsync(modified);
                    }
                }
            }

            IsControlEnable = true;
            (ConfirmQtyEntryTextChangedCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Deletes every checked line after a confirmation naming how many there are. On success it
        /// removes them from the list and lowers the order's item count; a negative result shows
        /// "Delete Error" and leaves the list as it is.
        /// </summary>
        private async Task LineItemDelete()
        {
            IsControlEnable = false;
            (LineItemDeleteCommand as Command).ChangeCanExecute();

            var result = OrderLines.Where(i => i.IsChecked).ToList();
            // With nothing checked, no dialog appears and the command is simply re-enabled.
            if (result != null && result.Count() > 0)
            {
                TranslateExtension translate = new TranslateExtension();
                translate.Text = AppResources.DeleteConfirm;
                if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Delete", $"{result.Count()}, {translate.Text}", "OK", "CANCEL"))
                {
                    var db = await InventoryDB.Instance;
                    // The delete returns -1 when its transaction failed; the lines then stay.
                    var deleteResult = db.DeleteLineItemAsync(result);
                    Console.WriteLine(deleteResult);
                    if (deleteResult < 0)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "Delete Error", "OK");
                    }
                    else
                    {
                        // Reset raises a single collection notification for the whole batch
                        // instead of one per removed line.
                        OrderLines.RemoveRange(result, NotifyCollectionChangedAction.Reset);
                        // With 12 lines and 3 deleted, ItemCount becomes 9 and the title is
                        // rebuilt from it.
                        SelectedOrder.ItemCount -= result.Count;
                        this.Title = SelectedOrder.DisplayName;
                    }
                }
            }
            IsControlEnable = true;
            (LineItemDeleteCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Selects the line with the given OrderLineID. If no line has that ID, FirstOrDefault
        /// gives null, which clears the selection.
        /// </summary>
        private async Task LineItemEdit(int obj)
        {
            OrderLineDto line = OrderLines.Where(i => i.OrderLineID == obj).FirstOrDefault();
            this.SelectedItem = line;
        }

        private async Task ScannerResultReceived(ScannedResult obj)
        {
            if (obj != null)
            {
                // && binds tighter than ||, so this reads (Android and "Ean13") or (iOS and
                // "EAN13Code"). Only those results get the length check, and an EAN-13 code that
                // isn't 13 characters long is dropped silently.
                if (Xamarin.Forms.Device.RuntimePlatform == "Android" && obj.ResultType == "Ean13" || Xamarin.Forms.Device.RuntimePlatform == "iOS" && obj.ResultType == "EAN13Code")
                {
                    if (obj.ResultCode.Length != 13) return;
                }

                // With IsScanDuplicate on, every scan inserts a fresh line even if the barcode is
                // already listed; with it off, an existing line is reused.
                if (Settings.Instance.IsScanDuplicate)
                {
                    await NewItemInsert(obj);
                }
                else
                {
                    OrderLineDto line = OrderLines.Where(i => i.Barcode == obj.ResultCode).FirstOrDefault();
                    if (line == null)
                    {
                        await NewItemInsert(obj);
                    }
                    else
                    {
                        // With IsScanDuplicateCount on, scanning a listed barcode raises its
                        // confirmed quantity by one, say 4 to 5, and flags ScanStatus for the
                        // later save. With it off, the scan only scrolls to and selects the line.
                        if (Settings.Instance.IsScanDuplicateCount)
                        {
                            line.ScanStatus = "UPDATE";
                            line.ConfirmQty += 1;
                        }
                        _collectionView.ScrollTo(line);
                        SelectedItem = line;
                    }
                }
            }
        }

        /// <summary>
        /// "Disconnected" shows the disabled text in red and collapses the camera row only when the
        /// model asks for it. Any other status shows the enabled text in green and sizes the camera
        /// row from settings.
        /// </summary>
        private void ScannerStatusChanged(ScannerStatusModel scannerStatusModel)
        {
            TranslateExtension translate = new TranslateExtension();
            if (scannerStatusModel.Status == "Disconnected")
            {
                translate.Text = AppResources.DisabledScan;
                ScannerStatusColor = Xamarin.Forms.Color.FromHex("#ff4444");
                ScannerStatus = translate.Text;

                if (scannerStatusModel.IsCameraViewHide)
                {
                    MainGridRowHeightForCamera = 0;
                    IsAbleCamera = false;
                }
            }
            else
            {
                translate.Text = AppResources.AbledScan;
                ScannerStatusColor = Xamarin.Forms.Color.FromHex("#669900");
                ScannerStatus = translate.Text;

                MainGridRowHeightForCamera = Settings.Instance.ScanViewHeight;
                IsAbleCamera = true;
            }
        }

        /// <summary>
        /// Follows the same path as a scan for text typed into the entry and confirmed. The barcode
        /// is the trimmed entry text, and an empty ResultType means no length check applies. Blank
        /// input is ignored and the entry is left as it is.
        /// </summary>
        private async Task NewProductCompleted(object obj)
        {
            if (((Entry)obj).Text != null && ((Entry)obj).Text.Trim().Length > 0)
            {
                if (Settings.Instance.IsScanDuplicate)
                {
                    await NewItemInsert(new ScannedResult { ResultCode = ((Entry)obj).Text.Trim(), ResultType = string.Empty });
                }
                else
                {
                    OrderLineDto line = OrderLines.Where(i => i.Barcode == ((Entry)obj).Text.Trim()).FirstOrDefault();
                    if (line == null)
                    {
                        await NewItemInsert(new ScannedResult { ResultCode = ((Entry)obj).Text.Trim(), ResultType = string.Empty });
                    }
                    else
                    {
                        if (Settings.Instance.IsScanDuplicateCount)
                        {
                            // When the setting allows it, the matching line's confirmed quantity
                            // rises by one, and the line is then scrolled to and selected.
                            line.ButtonStatus = "UPDATE";
                            line.ConfirmQty += 1;
                            line.ButtonStatus = string.Empty;
                        }
                        _collectionView.ScrollTo(line);
                        SelectedItem = line;
                    }
                }
                // Clears the bound entry so the next barcode can be typed; this happens only after
                // non-blank input.
                NewProduct = string.Empty;
            }
        }

        /// <summary>
        /// Inserts one order line for a scanned or typed barcode and returns its new id, or 0 when
        /// nothing was added. A barcode with no product shows a snack bar. On success the line is
        /// put at the top of the list and selected, and ItemCount and Title are updated.
        /// </summary>
        private async Task<int> NewItemInsert(ScannedResult obj)
        {
            int id = 0;
            InventoryDB db = await InventoryDB.Instance;
            ProductDto productModel = await db.GetProduct4BarcodeAsync(obj.ResultCode);
            if (productModel == null)
            {
                TranslateExtension translate = new TranslateExtension();
                translate.Text = AppResources.UnregisteredBarcode;
                await DisplaySnackBarAdvanced(translate.Text);
                return 0;
            }

            int orderQty = 1;
            int inventoryQty = 0;
            int confirmQty = 1;

            // For order type "SA", order and inventory quantities both take the current stock and
            // the confirmed quantity starts at 0. Other types order 1 and confirm 1, showing stock
            // alongside. With stock 7, "SA" gives 7/7/0 and other types 1/7/1.
            if (SelectedOrder?.OrderType == "SA")
            {
                orderQty = await db.GetInventoryAsync(productModel.ID);
                inventoryQty = orderQty;
                confirmQty = 0;
            }
            else
            {
                orderQty = 1;
                inventoryQty = await db.GetInventoryAsync(productModel.ID);
                confirmQty = 1;
            }

            OrderLineModel orderLineModel = new OrderLineModel
            {
                OrderID = SelectedOrder.ID,
                ProductID = productModel.ID,
                OrderQty = orderQty,
                ConfirmQty = confirmQty,
                Cost = productModel.Cost,
                Price = productModel.Price,
                CreateDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                ModifiedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };

            // The value InsertAsync returns is used as the new line's id; a result that isn't
            // positive leaves the list, selection and count untouched.
            id = await db.InsertAsync(orderLineModel);
            if (id > 0)
            {
                OrderLineDto newLine = new OrderLineDto
                {
                    OrderLineID = id,
                    OrderID = SelectedOrder.ID,
                    ProductID = productModel.ID,
                    ProductName = productModel.ProductName,
                    Barcode = productModel.Barcode,
                    Location = productModel.Location,
                    OrderQty = orderQty,
                    InventoryQty = inventoryQty,
                    ConfirmQty = confirmQty,
                    Cost = productModel.Cost,
                    Price = productModel.Price,
                    CreateDate = orderLineModel.CreateDate,
                    ModifiedDate = orderLineModel.ModifiedDate
                };

                OrderLines.Insert(0, newLine);
                // Index 0 with group index -1 targets the first item of an ungrouped list, which
                // is where the new line was just inserted, with animation.
                _collectionView.ScrollTo(0, -1, ScrollToPosition.MakeVisible, true);
                SelectedItem = newLine;

                SelectedOrder.ItemCount += 1;
                this.Title = SelectedOrder.DisplayName;
            }
            return id;
        }

        /// <summary>
        /// Shows a three-second coral snack bar on _view. Its text is laid out right to left when
        /// the current culture is, and its single OK action does nothing but close it.
        /// </summary>
        private async Task DisplaySnackBarAdvanced(string msg)
        {
            var messageOptions = new MessageOptions
            {
                Foreground = Xamarin.Forms.Color.White,
                Font = Font.OfSize("FARegular", 40),
                Padding = new Thickness(10, 10, 10, 10),
                Message = msg,
            };

            var action1 = new SnackBarActionOptions
            {
                ForegroundColor = Xamarin.Forms.Color.Blue,
                BackgroundColor = Xamarin.Forms.Color.White,
                Font = Font.OfSize("Times New Roman", 15),
                Padding = new Thickness(10, 10, 10, 10),
                Text = "OK",
                Action = async () => await Task.CompletedTask,
            };

            var snackbarOptions = new SnackBarOptions
            {
                MessageOptions = messageOptions,
                CornerRadius = new Thickness(10, 10, 10, 10),
                Duration = TimeSpan.FromMilliseconds(3000),
                BackgroundColor = Xamarin.Forms.Color.Coral,
                IsRtl = CultureInfo.CurrentCulture.TextInfo.IsRightToLeft,
                Actions = new List<SnackBarActionOptions> {
                        action1,
                }
            };

            await _view.DisplaySnackBarAsync(snackbarOptions);
        }

        /// <summary>
        /// Ignores headers with sorting disabled. It flips the header's flag, None or Ascendant to
        /// Descendant and Descendant back to Ascendant, so the first click sorts descending. It
        /// then sorts a copy of the lines by the header's FieldName and refills the collection from
        /// it; three clicks on one column give descending, ascending, descending.
        /// </summary>
        private void Sorted(DataGridHeader e)
        {
            Console.WriteLine(e.SortFlag);
            Console.WriteLine(e.SortingEnabled);
            Console.WriteLine(e.FieldName);
            if (!e.SortingEnabled) return;

            if (e.SortFlag == SortingOrder.None || e.SortFlag == SortingOrder.Ascendant)
            {
                e.SortFlag = SortingOrder.Descendant;
            }
            else
            {
                e.SortFlag = SortingOrder.Ascendant;
            }

            List<OrderLineDto> items = OrderLines.ToList();
            // The list is passed by ref, so whatever list SortList leaves in items is the one used
            // to refill the collection.
            SortData.SortList(ref items, e.SortFlag, e.FieldName);
            OrderLines.Clear();
            OrderLines.AddRange(items, NotifyCollectionChangedAction.Add);
            items.Clear();
        }

        public ObservableRangeCollection<VisionInventory.Models.OrderLineDto> OrderLines
        {
            get { return _orderLines; }
            set { SetProperty(ref _orderLines, value); }
        }
        public OrderLineDto SelectedItem
        {
            get { return _selectedItem; }
            set { SetProperty(ref _selectedItem, value); }
        }
        /// <summary>
        /// The order whose lines are shown. Its ID goes into new lines, its OrderType selects the
        /// quantity rules, and its ItemCount and DisplayName drive the page title, so it must be
        /// assigned before lines load or are added.
        /// </summary>
        public OrderDto SelectedOrder
        {
            get { return _selectedOrder; }
            set { SetProperty(ref _selectedOrder, value); }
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

        /// <summary>
        /// Bound to the camera row's height; ScannerStatusChanged sets it to 0 or to the configured
        /// scan view height.
        /// </summary>
        public int MainGridRowHeightForCamera
        {
            get { return _mainGridRowHeightForCamera; }
            set { SetProperty(ref _mainGridRowHeightForCamera, value); }
        }
        
        /// <summary>
        /// True after the scanner reports any status other than "Disconnected", and false after a
        /// disconnect that asks for the camera view to be hidden.
        /// </summary>
        public bool IsAbleCamera
        {
            get { return _isAbleCamera; }
            set { SetProperty(ref _isAbleCamera, value); }
        }

        /// <summary>
        /// Bound to the manual barcode entry and emptied after each accepted non-blank entry.
        /// </summary>
        public string NewProduct
        {
            get { return _newProduct; }
            set { SetProperty(ref _newProduct, value); }
        }
    }
}
