/*
 * Creates orders of a given document type: the constructor initializes the page's
 * OrderNewViewModel, and when the page disappears the view model's OrderID is passed to the
 * newOrder callback.
 */
using System;
using VisionInventory.ViewModels;
using VisionInventory.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VisionInventory.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderNewPage : ContentPage
    {
        /// <summary>
        /// Optional callback that receives the OrderID; if it is left null, nothing is notified.
        /// </summary>
        public Action<int> newOrder;

        public OrderNewPage(string documentType)
        {
            InitializeComponent();

            // BindingContext is read after InitializeComponent, which loads the XAML for the page.
            var viewModel = (BindingContext as OrderNewViewModel);
            viewModel.Init(documentType);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            var viewModel = (BindingContext as OrderNewViewModel);
            var orderID = viewModel.OrderID;

            // This runs on every disappearance, so a caller can be notified more than once.
            newOrder?.Invoke(orderID);
        }
    }
}
