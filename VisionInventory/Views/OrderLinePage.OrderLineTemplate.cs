/*
 * Builds one order line row in code: a Grid holding a completion checkbox, labels for barcode,
 * product name, inventory quantity and location, minus and plus tap images around a numeric entry
 * for the confirmed quantity, and a thin separator. Most controls bind to properties of the row's
 * binding context, so the same tree works for any line item given to it. The tap and focus
 * handlers, and the command behind the entry's TextChanged event, come from the page held in root,
 * so root has to be set before LoadDataTemplate is called. Each call builds a new Grid, so rows
 * never share controls.
 */
using VisionInventory.Views;
using VisionInventory.ViewModels;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;
using VisionInventory.Controls;

namespace VisionInventory.Views
{
    public partial class OrderLinePage : ContentPage
    {
        private sealed partial class OrderLineTemplate
        {
            /// <summary>
            /// The page whose handlers and view model the row's controls use.
            /// </summary>
            internal OrderLinePage root;

            /// <summary>
            /// Layout by rows: row 0 holds the checkbox, barcode and inventory quantity; row 1
            /// holds the product name and location; minus, entry and plus span both rows; row 2 is
            /// the separator. Dereferences root while wiring handlers, so a null root fails here.
            /// </summary>
            internal object LoadDataTemplate()
            {
                #region 디자인
                // The fixed columns add up to 40+30+60+30 = 160 units, and the star column takes
                // whatever width is left after those and the auto-sized checkbox column. The rows
                // add up to 25+25+1 = 51 units.
                var layout = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Padding = new Thickness(0, 0, 0, 0),
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) }, // complete
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, //상품이름
                        new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) }, //qty
                        new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) }, //minusBtn
                        new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) }, //confirmQty
                        new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) }, //plusBtn
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) },
                        new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) },
                    }
                };

                CheckBox completeCheckBox = new CheckBox();
                completeCheckBox.SetValue(Grid.RowProperty, 0);
                completeCheckBox.SetValue(Grid.ColumnProperty, 0);
                // CheckBox.IsChecked binds two-way by default, so ticking the box writes back to
                // the item's IsChecked. The same IsEnabled path also drives the minus image, the
                // entry and the plus image, so one flag locks the whole row.
                completeCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsChecked"));
                completeCheckBox.SetBinding(CheckBox.IsEnabledProperty, new Binding("IsEnabled"));

                completeCheckBox.SetValue(CheckBox.ColorProperty, Color.Green);
                completeCheckBox.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                completeCheckBox.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
                layout.Children.Add(completeCheckBox);

                Label barcodeLabel = new Label();
                barcodeLabel.SetValue(Grid.RowProperty, 0);
                barcodeLabel.SetValue(Grid.ColumnProperty, 1);
                barcodeLabel.SetBinding(Label.TextProperty, new Binding(path: "Barcode"));
                barcodeLabel.SetValue(Label.TextColorProperty, Color.Black);
                barcodeLabel.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Start);
                barcodeLabel.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
                layout.Children.Add(barcodeLabel);

                Label qtyLabel = new Label();
                qtyLabel.SetValue(Grid.RowProperty, 0);
                qtyLabel.SetValue(Grid.ColumnProperty, 2);
                // In "#,###,0" the commas group thousands and the final 0 forces at least one
                // digit, so 1234567 shows as "1,234,567" and 0 shows as "0" rather than an empty
                // string.
                qtyLabel.SetBinding(Label.TextProperty, new Binding(path: "InventoryQty", stringFormat: "{0:#,###,0}"));
                qtyLabel.SetValue(Label.FontSizeProperty, 10d);
                qtyLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                qtyLabel.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
                qtyLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                qtyLabel.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.End);
                layout.Children.Add(qtyLabel);

                Label locationValueLabel = new Label();
                locationValueLabel.SetValue(Grid.RowProperty, 1);
                locationValueLabel.SetValue(Grid.ColumnProperty, 2);
                // Shares column 2 with the quantity label, one row lower, and is right-aligned the
                // same way so both values line up on their right edge.
                locationValueLabel.SetBinding(Label.TextProperty, new Binding(path: "Location"));
                locationValueLabel.SetValue(Label.FontSizeProperty, 10d);
                locationValueLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                locationValueLabel.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
                locationValueLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                locationValueLabel.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.End);
                layout.Children.Add(locationValueLabel);

                Label productLabel = new Label();
                productLabel.SetValue(Grid.RowProperty, 1);
                productLabel.SetValue(Grid.ColumnProperty, 0);
                // Starting at column 0 and spanning two columns puts the name under both the
                // checkbox and the barcode, so it is not indented by the checkbox width; NoWrap
                // keeps it within the 25-unit row.
                productLabel.SetValue(Grid.ColumnSpanProperty, 2);
                productLabel.SetBinding(Label.TextProperty, new Binding(path: "ProductName"));
                productLabel.SetValue(Label.TextColorProperty, Color.Black);
                productLabel.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Start);
                productLabel.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
                productLabel.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
                layout.Children.Add(productLabel);

                Image minusButtonImage = new Image();
                minusButtonImage.SetValue(Grid.RowProperty, 0);
                minusButtonImage.SetValue(Grid.RowSpanProperty, 2);
                minusButtonImage.SetValue(Grid.ColumnProperty, 3);
                minusButtonImage.SetBinding(VisualElement.IsEnabledProperty, new Binding(path: "IsEnabled"));
                minusButtonImage.Source = Xamarin.Forms.ImageSource.FromResource("VisionInventory.Images.minus64.png");
                minusButtonImage.Aspect = Aspect.AspectFit;
                minusButtonImage.VerticalOptions = LayoutOptions.Center;
                minusButtonImage.HorizontalOptions = LayoutOptions.Center;

                var minusButtonClick = new TapGestureRecognizer() { NumberOfTapsRequired = 1};
                // The command comes from the row item and receives that line's OrderLineID, so the
                // handler knows which line to decrement.
                minusButtonClick.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(path: "MinusButtonCommand"));
                minusButtonClick.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(path: "OrderLineID"));
                // The page's NumberButton_Tapped also subscribes, so on a tap both the bound
                // command and this handler run; the plus image gets the same handler.
                minusButtonClick.Tapped += root.NumberButton_Tapped;
                minusButtonImage.GestureRecognizers.Add(minusButtonClick); 
                layout.Children.Add(minusButtonImage);

                ExtendedEntry confirmQtyEntry = new ExtendedEntry();
                confirmQtyEntry.SetValue(Grid.RowProperty, 0);
                confirmQtyEntry.SetValue(Grid.RowSpanProperty, 2);
                confirmQtyEntry.SetValue(Grid.ColumnProperty, 4);
                // Every row's entry gets this same StyleId, so it marks the kind of control rather
                // than a particular line.
                confirmQtyEntry.StyleId = "ConfirmQtyEntry";
                // Entry.Text binds two-way by default, so typed text is written back to the item's
                // ConfirmQty.
                confirmQtyEntry.SetBinding(Entry.TextProperty, new Binding(path: "ConfirmQty"));
                confirmQtyEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding(path: "IsEnabled"));
                confirmQtyEntry.SetValue(Entry.IsTextPredictionEnabledProperty, false);
                confirmQtyEntry.SetValue(Entry.TextColorProperty, Xamarin.Forms.Color.Black);
                confirmQtyEntry.SetValue(VisualElement.BackgroundColorProperty, Xamarin.Forms.Color.White);
                confirmQtyEntry.SetValue(Entry.KeyboardProperty, Keyboard.Numeric);
                confirmQtyEntry.SetValue(Entry.FontSizeProperty, 15d);
                // The numeric keyboard only changes the on-screen keys and MaxLength caps the text
                // at 10 characters; the text itself is still a string.
                confirmQtyEntry.SetValue(Entry.MaxLengthProperty, 10);
                // Focus and unfocus go to the page rather than the item, so the page sees which
                // entry the user is editing.
                confirmQtyEntry.Focused += root.ConfirmQtyEntry_Focused;
                confirmQtyEntry.Unfocused += root.ConfirmQtyEntry_UnFocused;
                confirmQtyEntry.SetBinding(Entry.ReturnCommandParameterProperty, new Binding(path: "OrderLineID"));

                var _behavior = new Xamarin.CommunityToolkit.Behaviors.EventToCommandBehavior();
                // The event name is matched as a string against the Entry's events. TextChanged
                // fires whenever Text changes, including when the binding updates it, not only on
                // typing.
                _behavior.SetValue(Xamarin.CommunityToolkit.Behaviors.EventToCommandBehavior.EventNameProperty, "TextChanged");
                // Using root as the source resolves the command on the page's binding context
                // instead of the row item, so every row drives one shared command.
                _behavior.SetBinding(Xamarin.CommunityToolkit.Behaviors.EventToCommandBehavior.CommandProperty, new Binding(path: "BindingContext.ConfirmQtyEntryTextChangedCommand", source: root));
                // The path "." passes the whole binding context object as the parameter, not one
                // of its properties.
                _behavior.SetBinding(Xamarin.CommunityToolkit.Behaviors.EventToCommandBehavior.CommandParameterProperty, new Binding(path: "."));
                confirmQtyEntry.Behaviors.Add(_behavior);
                layout.Children.Add(confirmQtyEntry);

                Image plusButtonImage = new Image();
                plusButtonImage.SetValue(Grid.RowProperty, 0);
                plusButtonImage.SetValue(Grid.RowSpanProperty, 2);
                plusButtonImage.SetValue(Grid.ColumnProperty, 5);
                plusButtonImage.SetBinding(VisualElement.IsEnabledProperty, new Binding(path: "IsEnabled"));
                plusButtonImage.Source = Xamarin.Forms.ImageSource.FromResource("VisionInventory.Images.plus64.png");
                plusButtonImage.Aspect = Aspect.AspectFit;
                plusButtonImage.VerticalOptions = LayoutOptions.Center;
                plusButtonImage.HorizontalOptions = LayoutOptions.Center;
                

                // Mirrors the minus image, but binds PlusButtonCommand, again with the line's
                // OrderLineID as the parameter.
                var plusButtonClick = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
                plusButtonClick.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(path: "PlusButtonCommand"));
                plusButtonClick.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(path: "OrderLineID"));
                plusButtonClick.Tapped += root.NumberButton_Tapped;
                plusButtonImage.GestureRecognizers.Add(plusButtonClick);
                layout.Children.Add(plusButtonImage);

                // The separator sits alone in the 1-unit row 2 and, from column 0, spans all six
                // columns, so it draws a full-width line under each row.
                BoxView boxView = new BoxView();
                boxView.SetValue(Grid.RowProperty, 2);
                boxView.SetValue(Grid.ColumnSpanProperty, 6);
                boxView.SetValue(BoxView.ColorProperty, Xamarin.Forms.Color.DarkGray);
                boxView.SetValue(BoxView.CornerRadiusProperty, new CornerRadius(5));
                layout.Children.Add(boxView);

                // The grid is returned as object to match the method's signature; its controls get
                // their values once a binding context is set on it.
                return layout;
                #endregion
            }
        }
    }
}
