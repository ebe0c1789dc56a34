/*
 * Checks at the data layer alone, with no page involved. Inserting a line on an inbound order
 * raises the product's stock, and deleting that line by its order and line IDs lowers the stock
 * again and leaves the order with no lines.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VisionInventory.Data;
using VisionInventory.Models;
using Xunit;

namespace VisionInventory.Tests
{
    public class DataLayerTests
    {
        [Fact]
        public async Task OrderLineMovesStockAndDeletingItMovesItBack()
        {
            AppHost.Start();
            var db = await InventoryDB.Instance;
            var product = await AppHost.NewProductAsync();
            var order = await AppHost.NewOrderAsync("IB");

            var line = new OrderLineModel { OrderID = order.ID, ProductID = product.ID, OrderQty = 7, ConfirmQty = 7 };
            await db.InsertAsync(line);
            // A fresh product has no stock, so the seven confirmed units alone make up the 7.
            Assert.Equal(7, await db.GetInventoryAsync(product.ID));

            var deleted = db.DeleteLineItemAsync(new List<OrderLineDto> { new OrderLineDto { OrderID = order.ID, OrderLineID = line.ID } });

            Assert.Equal(1, deleted);
            Assert.Equal(0, await db.GetInventoryAsync(product.ID));
            Assert.Empty(await db.GetOrderLineAsync(order.ID));
        }
    }
}
