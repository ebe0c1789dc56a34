/*
 * Backs a page that creates, views and edits one product record held in SelectedProduct. Commands
 * bound from the page feed scanner results into the barcode field and scanner status into the
 * camera display. They also toggle between read-only and edit states and run the save. Save checks
 * the name and barcode, rejects a new product whose trimmed barcode is already stored, builds a
 * ProductModel with trimmed text and timestamps, then inserts it when ID is 0 and updates it
 * otherwise. Edit, ToolbarControl, Save and the snackbar helper all expect their parameter to be
 * the ContentPage that holds the named toolbar items.
 */
namespace VisionInventory.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using Plugin.StoreReview;

    using Xamarin.CommunityToolkit.Extensions;
    using Xamarin.CommunityToolkit.UI.Views.Options;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using VisionInventory.Data;
    using VisionInventory.Models;
    using VisionInventory.Helpers;
    using VisionInventory.Views;
    using VisionInventory.Resx;
    public class ProductNewViewModel : BaseViewModel
    {
        #region Private,protected fields

        /// <summary>
        /// Read on each use, so navigation follows whatever page is the app's MainPage at that
        /// moment, not the one present at construction.
        /// </summary>
        INavigation Navigation => Application.Current.MainPage.Navigation;

        private Color _scannerStatusColor;
        private string _scannerStatus;
        private int _mainGridRowHeightForCamera;
        private bool _isAbleCamera;
        private bool _isSaveButtonEnable;
        private bool _isEdit;
        private string _editButtonName;
        /// <summary>
        /// Compared with "VIEW" and "NEW" in ToolbarControl; any other value leaves both toolbar
        /// items as they are.
        /// </summary>
        private string _mode;
        /// <summary>
        /// Set by Save to the value returned from the insert or update call when that value is
        /// above zero.
        /// </summary>
        public int _productID;

        #endregion
        #region Public Properties

        public ICommand SaveCommand { get; }

        public ICommand EditCommand { get; }

        public ICommand BarcodeScanCommand { get; private set; }

        public ICommand BarcodeDetectedCommand { get; private set; }

        public ICommand ScannerStatusChangedCommand { get; private set; }

        public string ScannerStatus
        {
            get { return _scannerStatus; }
            set { SetProperty(ref _scannerStatus, value); }
        }

        public Color ScannerStatusColor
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
        /// Starts as an empty ProductDto, so scanner results and Save can dereference it before the
        /// page assigns a product.
        /// </summary>
        private ProductDto _selectedProduct = new ProductDto();
        public ProductDto SelectedProduct
        {
            get { return _selectedProduct; }
            set { SetProperty(ref _selectedProduct, value); }
        }
        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set { SetProperty(ref _isChecked, value); }
        }
        public bool IsEdit
        {
            get { return _isEdit; }
            set { SetProperty(ref _isEdit, value); }
        }
        public bool IsSaveButtonEnable
        {
            get { return _isSaveButtonEnable; }
            set { SetProperty(ref _isSaveButtonEnable, value); }
        }
        public string EditButtonName
        {
            get { return _editButtonName; }
            set { SetProperty(ref _editButtonName, value); }
        }
        public string Mode
        {
            get { return _mode; }
            set { SetProperty(ref _mode, value); }
        }


        #endregion

        #region Constructor

        public ProductNewViewModel()
        {
            // Both commands share the IsControlEnable guard. Save clears it and re-queries
            // CanExecute, so neither command can run again until the save ends.
            SaveCommand = new Command<object>(async (obj) => await Save(obj), (obj) => IsControlEnable);
            EditCommand = new Command<object>((obj) => Edit(obj), (obj) => IsControlEnable);

            BarcodeScanCommand = new Command<CameraPreview>(async (obj) => await BarcodeScan(obj));
            BarcodeDetectedCommand = new Command<ScannedResult>((obj) => ScannerResultReceived(obj));
            ScannerStatusChangedCommand = new Command<ScannerStatusModel>((obj) => ScannerStatusChanged(obj));
            // The label starts as the Edit text, which matches IsEdit starting false.
            EditButtonName = new TranslateExtension { Text = AppResources.Edit }.Text;
        }

        /// <summary>
        /// Copies a scan result into SelectedProduct.Barcode. EAN-13 results are recognised by the
        /// type name "Ean13" on Android and "EAN13Code" on iOS, and a code whose length is not 13
        /// is dropped; for example, a 12-character read leaves the barcode unchanged. Other types
        /// and platforms are taken with no length check, and a null result is ignored.
        /// </summary>
        private void ScannerResultReceived(ScannedResult obj)
        {
            if (obj != null)
            {
                if (Device.RuntimePlatform == "Android" && obj.ResultType == "Ean13")
                {
                    if (obj.ResultCode.Length != 13)
                        return;
                }
                else if (Device.RuntimePlatform == "iOS" && obj.ResultType == "EAN13Code")
                {
                    if (obj.ResultCode.Length != 13)
                        return;
                }

                SelectedProduct.Barcode = obj.ResultCode;
            }
        }

        /// <summary>
        /// Any status other than "Disconnected" counts as connected. On disconnect, the camera row
        /// collapses to height 0 and the camera is disabled only when IsCameraViewHide is set;
        /// otherwise only the colour and text change. On connect, the row height comes from
        /// Settings.Instance.ScanViewHeight.
        /// </summary>
        private void ScannerStatusChanged(ScannerStatusModel scannerStatusModel)
        {
            if (scannerStatusModel.Status == "Disconnected")
            {
                ScannerStatusColor = Color.FromHex("#ff4444");
                ScannerStatus = new TranslateExtension { Text = AppResources.DisabledScan }.Text;
                if (scannerStatusModel.IsCameraViewHide)
                {
                    MainGridRowHeightForCamera = 0;
                    IsAbleCamera = false;
                }
            }
            else
            {
                ScannerStatusColor = Color.FromHex("#669900");
                ScannerStatus = new TranslateExtension { Text = AppResources.AbledScan }.Text;
                MainGridRowHeightForCamera = Settings.Instance.ScanViewHeight;
                IsAbleCamera = true;
            }
        }

        /// <summary>
        /// Toggles scanning on the preview passed as the command parameter; nothing inside is
        /// awaited.
        /// </summary>
        private async Task BarcodeScan(CameraPreview obj)
        {
            obj.ToggleScanning();
            return;
        }

        #endregion
        /// <summary>
        /// Sets toolbar state from Mode: VIEW enables Edit and disables Save, and NEW does the
        /// reverse. obj must be a ContentPage with items named ToolbarItemPrimaryEdit and
        /// ToolbarItemPrimarySave, or the cast or the property set throws.
        /// </summary>
        public void ToolbarControl(object obj)
        {
             ToolbarItem toolbarItemPrimaryEdit = (ToolbarItem)((ContentPage)obj).FindByName("ToolbarItemPrimaryEdit");
             ToolbarItem toolbarItemPrimarySave = (ToolbarItem)((ContentPage)obj).FindByName("ToolbarItemPrimarySave");
            if (this.Mode == "VIEW")
            {
                toolbarItemPrimaryEdit.IsEnabled = true;
                toolbarItemPrimarySave.IsEnabled = false;
            }
            else if (this.Mode == "NEW")
            {
                toolbarItemPrimaryEdit.IsEnabled = false;
                toolbarItemPrimarySave.IsEnabled = true;
            }

        }

        /// <summary>
        /// Switches between the read-only and edit states. Entering edit relabels the button Cancel
        /// and enables Save both on the toolbar item and through IsSaveButtonEnable; leaving edit
        /// reverses all three. Values already typed into SelectedProduct are not reverted.
        /// </summary>
        private void Edit(object obj)
        {
            ToolbarItem toolbarItemPrimarySave = (ToolbarItem)((ContentPage)obj).FindByName("ToolbarItemPrimarySave");
            if (IsEdit)
            {
                EditButtonName = new TranslateExtension { Text = AppResources.Edit }.Text;
                toolbarItemPrimarySave.IsEnabled = false;
                IsSaveButtonEnable = false;
                IsEdit = false;
            }
            else
            {
                EditButtonName = new TranslateExtension { Text = AppResources.Cancel }.Text;

                toolbarItemPrimarySave.IsEnabled = true;
                IsSaveButtonEnable = true;
                IsEdit = true;
            }

        }
        private async Task Save(object obj)
        {
            // The flags are set and CanExecute re-queried before the first await, so a second tap
            // cannot start another save. The finally block restores them on every exit, including
            // validation returns and exceptions.
            this.IsControlEnable = false;
            this.IsBusy = true;
            (this.SaveCommand as Command).ChangeCanExecute();
            (this.EditCommand as Command).ChangeCanExecute();
            try
            {
                // Name and barcode must hold more than whitespace, which would be trimmed to an
                // empty string on save. Only the first missing field is named, with the name
                // checked first.
                if (string.IsNullOrWhiteSpace(this.SelectedProduct.ProductName) ||
                    string.IsNullOrWhiteSpace(this.SelectedProduct.Barcode))
                {
                    string item = string.IsNullOrWhiteSpace(this.SelectedProduct.ProductName) ? new TranslateExtension { Text = AppResources.ProductName }.Text : new TranslateExtension { Text = AppResources.Barcode }.Text;
                    // The message is the localised prompt, a colon and the field label, shown for
                    // 3000 ms on the page passed in obj.
                    await DisplaySnackBarAdvanced(obj , $"{new TranslateExtension { Text = AppResources.PleaseInput }.Text} : {item}",3000);
                    return;
                }

                // Getting the database instance is itself awaited before any query runs.
                InventoryDB db = await InventoryDB.Instance;

                int result = -1;
                if (this.SelectedProduct.ID == 0)
                {
                    // The duplicate check runs only for new products, so an edit may change the
                    // barcode to one already in use. It looks up the trimmed barcode, the one that
                    // is stored, so "123 " and "123" are the same barcode.
                    if (await db.GetProduct4BarcodeAsync(this.SelectedProduct.Barcode.Trim()) != null)
                    {
                        // The message shows the barcode as entered, untrimmed, followed by the
                        // localised already-registered text.
                        await DisplaySnackBarAdvanced(obj, $"{ this.SelectedProduct.Barcode} {new TranslateExtension { Text = AppResources.BarcodeAlreadyRegistered }.Text}", 3000);
                        return;
                    }

                    // Location and Category become "" when null or empty and are trimmed
                    // otherwise, while Comment is stored as entered. Both timestamps use the
                    // local-time format yyyy-MM-dd HH:mm:ss from two separate DateTime.Now reads,
                    // so they can differ by a second at a boundary.
                    ProductModel productModel = new ProductModel()
                    {
                        ProductName = this.SelectedProduct.ProductName.Trim(),
                        Barcode = this.SelectedProduct.Barcode.Trim(),
                        Location = string.IsNullOrEmpty(this.SelectedProduct.Location) ? "" : this.SelectedProduct.Location.Trim(),
                        Category = string.IsNullOrEmpty(this.SelectedProduct.Category) ? "" : this.SelectedProduct.Category.Trim(),
                        Cost = this.SelectedProduct.Cost,
                        Price = this.SelectedProduct.Price,
                        IsUsed = this.SelectedProduct.IsUsed,
                        Comment = this.SelectedProduct.Comment,
                        CreatedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        ModifiedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    };

                    result = await db.InsertAsync(productModel);
                }
                else
                {
                    // An update keeps the ID and the CreatedDate already on the DTO and refreshes
                    // only ModifiedDate.
                    ProductModel productModel = new ProductModel()
                    {
                        ID = this.SelectedProduct.ID,
                        ProductName = this.SelectedProduct.ProductName.Trim(),
                        Barcode = this.SelectedProduct.Barcode.Trim(),
                        Location = string.IsNullOrEmpty(this.SelectedProduct.Location) ? "" : this.SelectedProduct.Location.Trim(),
                        Category = string.IsNullOrEmpty(this.SelectedProduct.Category) ? "" : this.SelectedProduct.Category.Trim(),
                        Cost = this.SelectedProduct.Cost,
                        Price = this.SelectedProduct.Price,
                        IsUsed = this.SelectedProduct.IsUsed,
                        Comment = this.SelectedProduct.Comment,
                        CreatedDate = this.SelectedProduct.CreatedDate,
                        ModifiedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    };
                    result = await db.UpdateAsync(productModel);
                }

                // Only a result above 0 closes the page. Zero or a negative value leaves the page
                // open and shows no message.
                if (result > 0)
                {
                    this._productID = result;
                    await Navigation.PopAsync();
                }

            }
            finally
            {
                this.IsBusy = false;
                this.IsControlEnable = true;
                (this.SaveCommand as Command).ChangeCanExecute();
                (this.EditCommand as Command).ChangeCanExecute();
            }
        }
        /// <summary>
        /// Shows msg on the page passed in obj for the given number of milliseconds, with an OK
        /// action that does nothing beyond completing. Text direction follows the right-to-left
        /// setting of the current culture.
        /// </summary>
        private async Task DisplaySnackBarAdvanced(object obj, string msg, int duration)
        {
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
                Duration = TimeSpan.FromMilliseconds(duration),
                BackgroundColor = Color.Coral,
                IsRtl = System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft,
                Actions = new List<SnackBarActionOptions>
                {
                    new SnackBarActionOptions
                    {
                        ForegroundColor = Color.Blue,
                        BackgroundColor = Color.White,
                        Font = Font.OfSize("Times New Roman", 15),
                        Padding = new Thickness(10, 10, 10, 10),
                        Text = "OK",
                        Action = () => Task.CompletedTask
                    }
                }
            };
            // obj must be a ContentPage; Save passes its own command parameter straight through to
            // here.
            await ((ContentPage)obj).DisplaySnackBarAsync(snackbarOptions);
        }
    }
}
