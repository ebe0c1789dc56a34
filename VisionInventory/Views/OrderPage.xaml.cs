/*
 * Builds an order page that gives the OrderViewModel in its binding context the page's list
 * control and a document type.
 */
using VisionInventory.Models;
using VisionInventory.ViewModels;
using Xamarin.Forms;

namespace VisionInventory.Views
{
    public partial class OrderPage : ContentPage
    {
        public OrderPage(string documentType)
        {
            InitializeComponent();

            (BindingContext as OrderViewModel)._collectionView = this.OrderList;
            (BindingContext as OrderViewModel).Init(documentType);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
