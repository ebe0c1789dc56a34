/*
 * Backs the order edit screen: a caller sets SelectedOrder, OK saves it to the inventory database
 * and notifies editOrderEvent when the update changed at least one row. Both OK and Cancel pop the
 * edit page from the main page's navigation stack. The callback receives the same order instance
 * that was passed to the update.
 */
using Microsoft.AppCenter.Analytics;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using VisionInventory.Data;
using VisionInventory.Models;
using Xamarin.Forms;

namespace VisionInventory.ViewModels
{
    public class OrderEditViewModel : BaseViewModel
    {
        /// <summary>
        /// Optional callback; the null-conditional invoke lets a screen open the edit page without
        /// subscribing.
        /// </summary>
        public Action<OrderDto> editOrderEvent;

        INavigation Navigation
        {
            get
            {
                return Application.Current.MainPage.Navigation;
            }
        }

        #region Command
        public ICommand CancelButtonCommand { get; private set; }
        public ICommand OKButtonCommand { get; private set; }

        #endregion
        public OrderEditViewModel()
        {
            OKButtonCommand = new Command<object>(
                execute: async (obj) =>
                {
                    await OKButton(obj);
                },
                canExecute: (obj) =>
                {
                    return IsControlEnable;
                });

            CancelButtonCommand = new Command<object>(
                execute: (obj) =>
                {
                    CancelButton(obj);
                },
                canExecute: (obj) =>
                {
                    return IsControlEnable;
                });
        }

        async Task OKButton(object obj)
        {
            // InventoryDB.Instance is awaited first to get the database, then the update is
            // awaited. A result of 0 means nothing was written, and the callback is skipped.
            var queryResult = await (await InventoryDB.Instance).UpdateOrderAsync(_selectedOrder);

            if (queryResult > 0)
            {
                editOrderEvent?.Invoke(_selectedOrder);
            }

            // Runs whether or not any row was updated, so the page closes in both cases.
            await Navigation.PopAsync();


        }

        /// <summary>
        /// Closes the page without writing the order to the database.
        /// </summary>
        async void CancelButton(object obj)
        {
            await Navigation.PopAsync();

        }

        OrderDto _selectedOrder;
        public OrderDto SelectedOrder { get => _selectedOrder; set => SetProperty(ref _selectedOrder, value); }

    }
}
