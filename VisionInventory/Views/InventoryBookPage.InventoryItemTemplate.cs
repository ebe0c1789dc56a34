/*
 * Builds, in code, the visual tree for one row of the inventory book: a fixed-size Grid with two
 * 16-unit text rows and a 1-unit divider row across nine columns. Each bound value sits in a Label
 * wrapped in its own single-child Grid. That wrapper, not the label, carries the row and column
 * attached properties that place it in the outer Grid. Bindings give only a path, so values come
 * from whatever BindingContext the returned Grid is given.
 */
using Xamarin.Forms;

namespace VisionInventory.Views
{
    public partial class InventoryBookPage : ContentPage
    {
        private sealed partial class InventoryItemTemplate
        {
            /// <summary>
            /// Each call builds a new set of controls and returns it typed as object; nothing is
            /// cached, so two calls never hand back the same Grid.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // NoWrap keeps the date on one line, since its row is only 16 units high and its
                // column 60 wide.
                var dateLabel = new Label { LineBreakMode = LineBreakMode.NoWrap, HorizontalTextAlignment = TextAlignment.Center };
                dateLabel.SetBinding(Label.TextProperty, new Binding("InventoryDateShort"));
                var dateCell = new Grid
                {
                    Children =
                    {
                        dateLabel,
                    },
                };
                // Row 0 of column 0; the location cell fills row 1 below it, so these two stack in
                // the first column.
                Grid.SetRow(dateCell, 0);
                Grid.SetColumn(dateCell, 0);

                // Unlike the date, barcode and product name labels, this one leaves LineBreakMode
                // at its default.
                var locationLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
                locationLabel.SetBinding(Label.TextProperty, new Binding("Location"));
                var locationCell = new Grid
                {
                    Children =
                    {
                        locationLabel,
                    },
                };
                Grid.SetRow(locationCell, 1);
                Grid.SetColumn(locationCell, 0);

                // Column 1 is the widest at 120 units and holds the barcode above the product
                // name.
                var barcodeLabel = new Label { LineBreakMode = LineBreakMode.NoWrap, HorizontalTextAlignment = TextAlignment.Center };
                barcodeLabel.SetBinding(Label.TextProperty, new Binding("Barcode"));
                var barcodeCell = new Grid
                {
                    Children =
                    {
                        barcodeLabel,
                    },
                };
                Grid.SetRow(barcodeCell, 0);
                Grid.SetColumn(barcodeCell, 1);

                var productNameLabel = new Label { LineBreakMode = LineBreakMode.NoWrap, HorizontalTextAlignment = TextAlignment.Center };
                productNameLabel.SetBinding(Label.TextProperty, new Binding("ProductName"));
                var productNameCell = new Grid
                {
                    Children =
                    {
                        productNameLabel,
                    },
                };
                Grid.SetRow(productNameCell, 1);
                Grid.SetColumn(productNameCell, 1);

                // The seven numeric labels are right-aligned (End), so numbers of different
                // lengths line up at the right edge of each 70-unit column.
                var openingLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
                // The custom format groups thousands and keeps at least one digit: 1234567 gives
                // "1,234,567" with a comma separator, 0 gives "0" rather than an empty string, and
                // 12.6 is rounded to "13"; the group separator follows the current culture.
                openingLabel.SetBinding(Label.TextProperty, new Binding("AA", stringFormat: "{0:#,###,0}"));
                var openingCell = new Grid
                {
                    Children =
                    {
                        openingLabel,
                    },
                };
                // The seven numeric cells take row 0 of columns 2 through 8 only, so row 1 in
                // those columns is left empty.
                Grid.SetRow(openingCell, 0);
                Grid.SetColumn(openingCell, 2);

                var inboundLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
                inboundLabel.SetBinding(Label.TextProperty, new Binding("IB", stringFormat: "{0:#,###,0}"));
                var inboundCell = new Grid
                {
                    Children =
                    {
                        inboundLabel,
                    },
                };
                Grid.SetRow(inboundCell, 0);
                Grid.SetColumn(inboundCell, 3);

                var inboundReturnLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
                inboundReturnLabel.SetBinding(Label.TextProperty, new Binding("IR", stringFormat: "{0:#,###,0}"));
                var inboundReturnCell = new Grid
                {
                    Children =
                    {
                        inboundReturnLabel,
                    },
                };
                Grid.SetRow(inboundReturnCell, 0);
                Grid.SetColumn(inboundReturnCell, 4);

                var outboundLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
                outboundLabel.SetBinding(Label.TextProperty, new Binding("OB", stringFormat: "{0:#,###,0}"));
                var outboundCell = new Grid
                {
                    Children =
                    {
                        outboundLabel,
                    },
                };
                Grid.SetRow(outboundCell, 0);
                Grid.SetColumn(outboundCell, 5);

                var outboundReturnLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
                outboundReturnLabel.SetBinding(Label.TextProperty, new Binding("OR", stringFormat: "{0:#,###,0}"));
                var outboundReturnCell = new Grid
                {
                    Children =
                    {
                        outboundReturnLabel,
                    },
                };
                Grid.SetRow(outboundReturnCell, 0);
                Grid.SetColumn(outboundReturnCell, 6);

                var adjustLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
                adjustLabel.SetBinding(Label.TextProperty, new Binding("SA", stringFormat: "{0:#,###,0}"));
                var adjustCell = new Grid
                {
                    Children =
                    {
                        adjustLabel,
                    },
                };
                Grid.SetRow(adjustCell, 0);
                Grid.SetColumn(adjustCell, 7);

                var closingLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
                // Column index 8 is the last of the nine column definitions in the outer Grid.
                closingLabel.SetBinding(Label.TextProperty, new Binding("ZZ", stringFormat: "{0:#,###,0}"));
                var closingCell = new Grid
                {
                    Children =
                    {
                        closingLabel,
                    },
                };
                Grid.SetRow(closingCell, 0);
                Grid.SetColumn(closingCell, 8);
                
                // A thin separator is drawn under each row; its thickness comes from the 1-unit
                // height of row 2, not from any property set here.
                var divider = new BoxView
                {
                    Color = Color.DarkGray,
                    CornerRadius = 5
                };
                Grid.SetRow(divider, 2);
                // With no column set, it starts at column 0, and spanning all nine columns
                // stretches it across the full 670-unit width (60 + 120 + 7 × 70).
                Grid.SetColumnSpan(divider, 9);
                
                // Zero margin, padding and spacing make the row exactly 33 units tall (16 + 16 +
                // 1), with cells touching and no gaps; adding spacing would shift every cell and
                // widen the row. Order in Children does not decide placement, which comes from the
                // row and column values set above.
                return new Grid
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(0, 0, 0 ,0),
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 16 },
                        new RowDefinition { Height = 16 },
                        new RowDefinition { Height = 1 },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 60 },
                        new ColumnDefinition { Width = 120 },
                        new ColumnDefinition { Width = 70 },
                        new ColumnDefinition { Width = 70 },
                        new ColumnDefinition { Width = 70 },
                        new ColumnDefinition { Width = 70 },
                        new ColumnDefinition { Width = 70 },
                        new ColumnDefinition { Width = 70 },
                        new ColumnDefinition { Width = 70 },
                    },
                    Children = {
                        dateCell,
                        locationCell,
                        barcodeCell,
                        productNameCell,
                        openingCell,
                        inboundCell,
                        inboundReturnCell,
                        outboundCell,
                        outboundReturnCell,
                        adjustCell,
                        closingCell,
                        divider,
                    }
                };
            }
        }
    }
}
