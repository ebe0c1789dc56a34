/*
 * Code-behind for the order line page. It passes its `page` element and the collection view to the
 * OrderLineViewModel when it appears, and returns the model's SelectedOrder through Completed when
 * it disappears. Tapping a row's number button or focusing its quantity entry selects that row.
 * Leaving the entry clears the selection. The barcode scan button is hidden while the new-product
 * field has focus.
 */
using D = System.Diagnostics.Debug;
using VisionInventory.Models;
using VisionInventory.ViewModels;
using System;
using System.Linq;
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VisionInventory.Controls;

namespace VisionInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderLinePage : ContentPage
    {
        /// <summary>
        /// Set by the caller. It runs on every disappearance, so a page shown and hidden twice
        /// reports SelectedOrder twice.
        /// </summary>
        public Action<OrderDto> Completed;
        public OrderLinePage()
        {
            InitializeComponent();
            // The rows are built in code: check box, quantity entry and the -/+ buttons.
            collection.ItemTemplate = new DataTemplate(new OrderLineTemplate { root = this }.LoadDataTemplate);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as OrderLineViewModel)._view = page;
            (BindingContext as OrderLineViewModel)._collectionView = collection;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Return completed order to calling method
            Completed?.Invoke((BindingContext as OrderLineViewModel).SelectedOrder);
        }
        //ENTRY KEYBOARD BUTTON NUMERIC
        void NumberButton_Tapped(object sender, EventArgs e)
        {            
            // The tap parameter must be a boxed int. If no line has that ID, FirstOrDefault gives
            // null and the selection is cleared.
            var selection = (BindingContext as OrderLineViewModel).OrderLines.Where(i => i.OrderLineID == (int)(e as TappedEventArgs).Parameter).FirstOrDefault();
            collection.SelectedItem = selection;
        }

        void ConfirmQtyEntry_Focused(object sender, FocusEventArgs e)
        {
            // ReturnCommandParameter carries the line's OrderLineID.
            var selection = (BindingContext as OrderLineViewModel).OrderLines.Where(i => i.OrderLineID == (int)(sender as ExtendedEntry).ReturnCommandParameter).FirstOrDefault();
            collection.SelectedItem = selection;
        }
        void ConfirmQtyEntry_UnFocused(object sender, FocusEventArgs e)
        {
            var item = (sender as ExtendedEntry).Text;
            if (String.IsNullOrEmpty(item))
                (sender as ExtendedEntry).Text = "0";
            else
            { 
                int num;
                // Drops everything from the first dot on: "12.7" becomes "12", and ".5" becomes
                // "0" because an empty prefix fails to parse. Text without a dot is left as typed.
                for(int i = 0; i < item.Length; i++)
                {
                    Console.WriteLine(item[i]);
                    if(item[i].ToString() == ".")
                    {
                            if (Int32.TryParse(item.Substring(0, i), out num))
                            { 
                                (sender as ExtendedEntry).Text = num.ToString();
                                break;
                            }
                            else
                            {
                                (sender as ExtendedEntry).Text = "0";
                                break;
                            }                        
                    }
                }
         
            }
            // Deselects the row once editing ends.
            collection.SelectedItem = null;
        }
        void TxtNewProduct_Focused(object sender, FocusEventArgs e)
        {
            BarcodeScanButton.IsEnabled = false;
            BarcodeScanButton.IsVisible = false;
        }
        void TxtNewProduct_Unfocused(object sender, FocusEventArgs e)
        {
            BarcodeScanButton.IsEnabled = true;
            BarcodeScanButton.IsVisible = true;
        }
        void AddNew_Tapped(object sender, EventArgs e)
        {
            // The add-new tap starts or stops the scanner control.
            scannerControl.ToggleScanning();
        }

    }
}
