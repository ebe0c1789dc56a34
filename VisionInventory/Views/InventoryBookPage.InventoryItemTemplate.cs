using Xamarin.Forms;

namespace VisionInventory.Views
{
    public partial class InventoryBookPage : ContentPage
    {
        private sealed partial class d
        {
            /// <summary>
            /// Builds one list row as a 9-column grid, 670 units wide (60 + 120 + 7 × 70) and 33
            /// units tall (16 + 16 + 1). Each label sits in its own single-cell Grid, and row and
            /// column are set on that wrapper, not on the label.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Date and location share column 0, on rows 0 and 1. NoWrap keeps the date on one
                // line within the 16-unit row.
                var label1 = new Label { LineBreakMode = LineBreakMode.NoWrap, HorizontalTextAlignment = TextAlignment.Center };
                label1.SetBinding(Label.TextProperty, new Binding("InventoryDateShort"));
                var temp1 = new Grid
                {
                    Children =
                    {
                        label1,
                    },
                };
                Grid.SetRow(temp1, 0);
                Grid.SetColumn(temp1, 0);

                var label2 = new Label { HorizontalTextAlignment = TextAlignment.Center };
                label2.SetBinding(Label.TextProperty, new Binding("Location"));
                var temp2 = new Grid
                {
                    Children =
                    {
                        label2,
                    },
                };
                Grid.SetRow(temp2, 1);
                Grid.SetColumn(temp2, 0);

                // Barcode and product name share column 1, on rows 0 and 1, the widest column at
                // 120 units.
                var label3 = new Label { LineBreakMode = LineBreakMode.NoWrap, HorizontalTextAlignment = TextAlignment.Center };
                label3.SetBinding(Label.TextProperty, new Binding("Barcode"));
                var temp3 = new Grid
                {
                    Children =
                    {
                        label3,
                    },
                };
                Grid.SetRow(temp3, 0);
                Grid.SetColumn(temp3, 1);

                var label4 = new Label { LineBreakMode = LineBreakMode.NoWrap, HorizontalTextAlignment = TextAlignment.Center };
                label4.SetBinding(Label.TextProperty, new Binding("ProductName"));
                var temp4 = new Grid
                {
                    Children =
                    {
                        label4,
                    },
                };
                Grid.SetRow(temp4, 1);
                Grid.SetColumn(temp4, 1);

                // The seven quantity columns (2 to 8) use only row 0, leaving row 1 empty beneath
                // them. End alignment lines up the digits at the right edge.
                var label5 = new Label { HorizontalTextAlignment = TextAlignment.End };
                // "#,###,0" groups thousands with the current culture's separator, and the final 0
                // keeps zero as "0" instead of an empty string. For example, 1234567 shows as
                // "1,234,567" and -1500 as "-1,500".
                label5.SetBinding(Label.TextProperty, new Binding("AA", stringFormat: "{0:#,###,0}"));
                var temp5 = new Grid
                {
                    Children =
                    {
                        label5,
                    },
                };
                Grid.SetRow(temp5, 0);
                Grid.SetColumn(temp5, 2);

                var label6 = new Label { HorizontalTextAlignment = TextAlignment.End };
                label6.SetBinding(Label.TextProperty, new Binding("IB", stringFormat: "{0:#,###,0}"));
                var temp6 = new Grid
                {
                    Children =
                    {
                        label6,
                    },
                };
                Grid.SetRow(temp6, 0);
                Grid.SetColumn(temp6, 3);

                var label7 = new Label { HorizontalTextAlignment = TextAlignment.End };
                label7.SetBinding(Label.TextProperty, new Binding("IR", stringFormat: "{0:#,###,0}"));
                var temp7 = new Grid
                {
                    Children =
                    {
                        label7,
                    },
                };
                Grid.SetRow(temp7, 0);
                Grid.SetColumn(temp7, 4);

                var label8 = new Label { HorizontalTextAlignment = TextAlignment.End };
                label8.SetBinding(Label.TextProperty, new Binding("OB", stringFormat: "{0:#,###,0}"));
                var temp8 = new Grid
                {
                    Children =
                    {
                        label8,
                    },
                };
                Grid.SetRow(temp8, 0);
                Grid.SetColumn(temp8, 5);

                var label9 = new Label { HorizontalTextAlignment = TextAlignment.End };
                label9.SetBinding(Label.TextProperty, new Binding("OR", stringFormat: "{0:#,###,0}"));
                var temp9 = new Grid
                {
                    Children =
                    {
                        label9,
                    },
                };
                Grid.SetRow(temp9, 0);
                Grid.SetColumn(temp9, 6);

                var label10 = new Label { HorizontalTextAlignment = TextAlignment.End };
                label10.SetBinding(Label.TextProperty, new Binding("SA", stringFormat: "{0:#,###,0}"));
                var temp10 = new Grid
                {
                    Children =
                    {
                        label10,
                    },
                };
                Grid.SetRow(temp10, 0);
                Grid.SetColumn(temp10, 7);

                var label11 = new Label { HorizontalTextAlignment = TextAlignment.End };
                label11.SetBinding(Label.TextProperty, new Binding("ZZ", stringFormat: "{0:#,###,0}"));
                var temp11 = new Grid
                {
                    Children =
                    {
                        label11,
                    },
                };
                Grid.SetRow(temp11, 0);
                Grid.SetColumn(temp11, 8);
                
                // Divider line under the row, drawn in the 1-unit third row.
                var temp12 = new BoxView
                {
                    Color = Color.DarkGray,
                    CornerRadius = 5
                };
                Grid.SetRow(temp12, 2);
                // The span of 9 must equal the number of ColumnDefinitions below. If a column is
                // added or removed, this span must change too, or the divider will not cover the
                // full width.
                Grid.SetColumnSpan(temp12, 9);
                
                // Zero margin, padding and spacing keep the column widths exact and let the
                // divider sit directly under the text rows with no gap.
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
                        temp1,
                        temp2,
                        temp3,
                        temp4,
                        temp5,
                        temp6,
                        temp7,
                        temp8,
                        temp9,
                        temp10,
                        temp11,
                        temp12,
                    }
                };
            }
        }
    }
}
