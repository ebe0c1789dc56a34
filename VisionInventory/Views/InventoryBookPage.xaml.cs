/*
 * Builds the inventory ledger page in code: a camera row whose height the view model binds, a
 * search area with a date range, barcode search bar and three filter entries, and a horizontally
 * scrolling table of sortable headers over a CollectionView. Every binding resolves against one
 * InventoryBookViewModel, set on the page and on each header. Edits in the search bar and filter
 * entries all reach SearchBarTextChangedCommand, and a tap on the barcode image hands the scanner
 * control to BarcodeScanCommand.
 */
using System;
using System.Linq;
using VisionInventory.Controls;
using VisionInventory.ViewModels;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VisionInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventoryBookPage : ContentPage
    {
        /// <summary>
        /// Created before any header is built and shared as binding context by the page and every
        /// DataGridHeader.
        /// </summary>
        private InventoryBookViewModel vm;
        private ToolbarItem ToolbarItemPrimarySearch;
        private RowDefinition MainGridRowCamera;
        private Grid gridCamera;
        /// <summary>
        /// Continuous scanning and scan-right-away are off, so it stops after each barcode and does
        /// not start when the page shows; it is also the barcode tap's command parameter.
        /// </summary>
        private CameraPreview scannerControl;
        private Label lblStatus;
        private DatePicker startDatePicker;
        private DatePicker endDatePicker;
        private SearchBar searchBar;
        private Grid HeaderGrid;

        public InventoryBookPage()
        {
            InitializeComponent ();
        }

        /// <summary>
        /// Builds the whole page in code. vm is created first because the headers built later take
        /// it as their binding context.
        /// </summary>
        private void InitializeComponent()
        {
            vm = new InventoryBookViewModel();

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            var titleLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = 14,
                TextColor = Color.White
            };
            titleLabel.SetBinding(Label.TextProperty, Translate("Inventory4RP"));
            NavigationPage.SetTitleView(this, titleLabel);
            BindingContext = vm;

            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.LightSkyBlue });
            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(new VisualState { Name = "Normal" });
            commonStates.States.Add(selectedState);
            var gridStyle = new Style(typeof(Grid));
            gridStyle.Setters.Add(new Setter
            {
                Property = VisualStateManager.VisualStateGroupsProperty,
                Value = new VisualStateGroupList { commonStates }
            });
            Resources.Add(gridStyle);

            var exportItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 0,
                IconImageSource = ImageResource("VisionInventory.Images.export64.png")
            };
            exportItem.SetBinding(MenuItem.CommandProperty, "ExportToExcelCommand");
            ToolbarItems.Add(exportItem);

            ToolbarItemPrimarySearch = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 1
            };
            ToolbarItemPrimarySearch.SetBinding(MenuItem.TextProperty, Translate("Search"));
            ToolbarItemPrimarySearch.SetBinding(MenuItem.CommandProperty, "SearchCommand");
            ToolbarItems.Add(ToolbarItemPrimarySearch);

            var mainGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            MainGridRowCamera = new RowDefinition();
            MainGridRowCamera.SetBinding(RowDefinition.HeightProperty, "MainGridRowHeightForCamera");
            mainGrid.RowDefinitions.Add(MainGridRowCamera);
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(120) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Camera preview with scanner status overlay
            gridCamera = new Grid();
            Grid.SetRow(gridCamera, 0);
            scannerControl = new CameraPreview
            {
                IsContinuousScanning = false,
                IsScanRightAway = false
            };
            scannerControl.SetBinding(CameraPreview.BarcodeDetectedCommandProperty, "BarcodeDetectedCommand");
            scannerControl.SetBinding(CameraPreview.ScannerStatusChangedCommandProperty, "ScannerStatusChangedCommand");
            gridCamera.Children.Add(scannerControl);

            lblStatus = new Label
            {
                TextColor = Color.White,
                FontSize = 11,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 5, 5, 0)
            };
            lblStatus.SetBinding(VisualElement.IsVisibleProperty, "IsAbleCamera");
            lblStatus.SetBinding(Label.TextProperty, "ScannerStatus");
            lblStatus.SetBinding(VisualElement.BackgroundColorProperty, "ScannerStatusColor");
            gridCamera.Children.Add(lblStatus);
            mainGrid.Children.Add(gridCamera);

            // Search criteria
            var searchArea = new Grid();
            Grid.SetRow(searchArea, 1);
            var searchGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

            var fromLabel = new Label
            {
                Text = "From",
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            searchGrid.Children.Add(WrapInCell(fromLabel, 0, 0));

            startDatePicker = new DatePicker
            {
                FontSize = 14,
                Format = "yyyy-MM-dd"
            };
            startDatePicker.SetBinding(DatePicker.DateProperty, "DateFrom");
            searchGrid.Children.Add(WrapInCell(startDatePicker, 0, 1));

            var rangeLabel = new Label
            {
                Text = "~",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            searchGrid.Children.Add(WrapInCell(rangeLabel, 0, 2));

            var toLabel = new Label
            {
                Text = "To",
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            searchGrid.Children.Add(WrapInCell(toLabel, 0, 3));

            endDatePicker = new DatePicker
            {
                FontSize = 14,
                Format = "yyyy-MM-dd"
            };
            endDatePicker.SetBinding(DatePicker.DateProperty, "DateTo");
            endDatePicker.SetBinding(DatePicker.MinimumDateProperty, new Binding("Date", source: startDatePicker));
            searchGrid.Children.Add(WrapInCell(endDatePicker, 0, 4));

            searchBar = new SearchBar { FontSize = 14 };
            Grid.SetRow(searchBar, 1);
            Grid.SetColumn(searchBar, 0);
            Grid.SetColumnSpan(searchBar, 6);
            searchBar.SetBinding(SearchBar.TextProperty, "Barcode");
            searchBar.SetBinding(SearchBar.PlaceholderProperty, Translate("Barcode"));
            searchBar.Behaviors.Add(CreateTextChangedBehavior());
            searchGrid.Children.Add(searchBar);

            var barcodeImage = new Image
            {
                Source = ImageResource("VisionInventory.Images.barcode36.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var barcodeTap = new TapGestureRecognizer
            {
                CommandParameter = scannerControl,
                NumberOfTapsRequired = 1
            };
            barcodeTap.SetBinding(TapGestureRecognizer.CommandProperty, "BarcodeScanCommand");
            barcodeImage.GestureRecognizers.Add(barcodeTap);
            searchGrid.Children.Add(WrapInCell(barcodeImage, 1, 6));

            var filterArea = new Grid();
            Grid.SetRow(filterArea, 2);
            Grid.SetColumnSpan(filterArea, 7);
            var filterGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            filterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            filterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            filterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            filterGrid.Children.Add(WrapInCell(CreateSearchEntry("ProductNameSarg", "ProductName"), 0, 0));
            filterGrid.Children.Add(WrapInCell(CreateSearchEntry("LocationSarg", "Location"), 0, 1));
            filterGrid.Children.Add(WrapInCell(CreateSearchEntry("CategorySarg", "Category"), 0, 2));
            filterArea.Children.Add(filterGrid);
            searchGrid.Children.Add(filterArea);

            searchArea.Children.Add(searchGrid);
            mainGrid.Children.Add(searchArea);

            // Ledger table
            var tableScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Always,
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(tableScroll, 2);

            var tableGrid = new Grid();
            tableGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
            tableGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            HeaderGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            Grid.SetRow(HeaderGrid, 0);
            HeaderGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            HeaderGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            HeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            HeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            for (int column = 0; column < 7; column++)
            {
                HeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
            }

            HeaderGrid.Children.Add(CreateHeader(0, "InventoryDate", new Binding("InventoryDateLocation"), true));
            HeaderGrid.Children.Add(CreateHeader(1, "Barcode", Translate("Product"), true));
            HeaderGrid.Children.Add(CreateHeader(2, "AA", Translate("AA"), false));
            HeaderGrid.Children.Add(CreateHeader(3, "IB", Translate("IB"), false));
            HeaderGrid.Children.Add(CreateHeader(4, "IR", new Binding("InboundReturn"), false));
            HeaderGrid.Children.Add(CreateHeader(5, "OB", Translate("OB"), false));
            HeaderGrid.Children.Add(CreateHeader(6, "OR", new Binding("OutboundReturn"), false));
            var adjustHeader = CreateHeader(7, "SA", Translate("SA"), false);
            adjustHeader.LineBreakMode = LineBreakMode.WordWrap;
            HeaderGrid.Children.Add(adjustHeader);
            HeaderGrid.Children.Add(CreateHeader(8, "ZZ", Translate("ZZ"), false));

            var headerLine = new BoxView
            {
                Color = Color.DarkGray,
                CornerRadius = new CornerRadius(5)
            };
            Grid.SetRow(headerLine, 1);
            Grid.SetColumnSpan(headerLine, 9);
            HeaderGrid.Children.Add(headerLine);
            tableGrid.Children.Add(HeaderGrid);

            var inventoryList = new CollectionView
            {
                Style = (Style)Application.Current.Resources["gridStyle"],
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(new InventoryItemTemplate().LoadDataTemplate)
            };
            Grid.SetRow(inventoryList, 1);
            inventoryList.SetBinding(ItemsView.ItemsSourceProperty, "Inventorys");
            inventoryList.SetBinding(ItemsView.EmptyViewProperty, Translate("EmptyView"));
            tableGrid.Children.Add(inventoryList);

            tableScroll.Content = tableGrid;
            mainGrid.Children.Add(tableScroll);

            var busyIndicator = new ActivityIndicator
            {
                Color = Color.Red,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(busyIndicator, 2);
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            mainGrid.Children.Add(busyIndicator);

            Content = mainGrid;
        }

        /// <summary>
        /// column must be 0–8 to fit HeaderGrid: columns 0 and 1 are 120 wide, columns 2–8 are 70
        /// each.
        /// </summary>
        private DataGridHeader CreateHeader(int column, string fieldName, BindingBase text, bool sortingEnabled)
        {
            var header = new DataGridHeader
            {
                FieldName = fieldName,
                HorizontalTextAlignment = TextAlignment.Center
            };
            // Row 0 of HeaderGrid; row 1 holds the divider line.
            Grid.SetRow(header, 0);
            Grid.SetColumn(header, column);
            header.SetBinding(Label.TextProperty, text);
            // Only the date/location and product headers pass true here; the quantity columns stay
            // unsortable.
            header.SetValue(DataGridHeader.SortingEnabledProperty, sortingEnabled);
            // Binds each header to the view model directly rather than through the grid it sits
            // in.
            header.BindingContext = vm;
            return header;
        }

        /// <summary>
        /// placeholderKey is a translation key; textPath is a view-model property path bound
        /// two-way by Entry's default.
        /// </summary>
        private static ExtendedEntry CreateSearchEntry(string placeholderKey, string textPath)
        {
            // Text prediction is off so the keyboard does not alter typed product, location or
            // category filters.
            var entry = new ExtendedEntry
            {
                IsTextPredictionEnabled = false,
                FontSize = 14,
                ClearButtonVisibility = ClearButtonVisibility.WhileEditing
            };
            entry.SetBinding(Entry.PlaceholderProperty, Translate(placeholderKey));
            entry.SetBinding(Entry.TextProperty, textPath);
            // Each filter entry gets its own copy of the search bar's behavior, so any edit
            // reaches the same SearchBarTextChangedCommand.
            entry.Behaviors.Add(CreateTextChangedBehavior());
            return entry;
        }

        private static EventToCommandBehavior CreateTextChangedBehavior()
        {
            // EventName must match an event on the view it is attached to; Entry and SearchBar
            // both raise TextChanged.
            var behavior = new EventToCommandBehavior { EventName = "TextChanged" };
            behavior.SetBinding(EventToCommandBehavior.CommandProperty, "SearchBarTextChangedCommand");
            // The parameter comes from a view-model property of that name, not from the raised
            // event's arguments.
            behavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, "TextChangedEventArgs");
            return behavior;
        }

        /// <summary>
        /// Row and column are set on the wrapper, so content must not carry its own grid position.
        /// </summary>
        private static Grid WrapInCell(View content, int row, int column)
        {
            var cell = new Grid();
            Grid.SetRow(cell, row);
            Grid.SetColumn(cell, column);
            cell.Children.Add(content);
            return cell;
        }

        /// <summary>
        /// Returns the binding the translation markup extension gives for key, used for every
        /// translated text on this page.
        /// </summary>
        private static BindingBase Translate(string key)
        {
            // No service provider is passed, so the extension must work without one.
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        /// <summary>
        /// Uses ImageResourceExtension outside XAML; a null source gives a null image.
        /// </summary>
        private static ImageSource ImageResource(string source)
        {
            return (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = source }).ProvideValue(null);
        }
    }
}
