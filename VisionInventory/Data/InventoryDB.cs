/*
 * Keeps inventory data in one SQLite file, reached through a static async connection. The lazily
 * built Instance opens that connection, creates the tables and then runs Init. Init adds indexes
 * and the triggers that turn each confirmed order line quantity into dated movement rows, a
 * per-day net row typed ZZ, and a running total per product in Inventory. Writes go through
 * generic update or insert helpers, or through soft deletes that zero line quantities inside a
 * transaction on a second, synchronous connection, so the triggers reverse the stock. Reads are
 * hand-written queries mapped onto DTOs by column name, and the daily and ledger reports rebuild
 * past stock by subtracting later daily nets from the running total.
 */
using System;
using System.Collections.Generic;
using SQLite;
using System.Threading.Tasks;
using Xamarin.Forms;
using VisionInventory.Models;
using System.Resources;

namespace VisionInventory.Data
{
	/// <summary>
	/// The tables, indexes and triggers exist only after Instance's factory has finished. A query
	/// from an instance built any other way can therefore find no tables in a new database file.
	/// </summary>
	public class InventoryDB
	{
		/// <summary>
		/// Order matters here. The constructor must run first because it assigns the static
		/// Database that the CreateTableAsync calls use. Init comes last because its indexes and
		/// triggers name these tables.
		/// </summary>
		public static readonly AsyncLazy<InventoryDB> Instance = new AsyncLazy<InventoryDB>(async () =>
		{
			// The instance is needed only for Init; the awaits below go through the static field
			// the constructor has just set.
			var instance = new InventoryDB();
			await Database.CreateTableAsync<PartnerModel>();
			await Database.CreateTableAsync<ProductModel>();
			await Database.CreateTableAsync<OrderModel>();
			await Database.CreateTableAsync<OrderLineModel>();
			await Database.CreateTableAsync<InventoryDailyModel>();
			await Database.CreateTableAsync<InventoryModel>();
			await instance.Init();

			return instance;
		});
		/// <summary>
		/// Static, so one connection serves all instances, and each call of the public constructor
		/// replaces it.
		/// </summary>
		private static SQLiteAsyncConnection Database;
		///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
		/// Constructor
		///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
		public InventoryDB()
		{
			// Create makes the file at Constants.DatabasePath on first use. storeDateTimeAsTicks
			// makes sqlite-net write the models' DateTime members as tick counts instead of text.
			Database = new SQLiteAsyncConnection(Constants.DatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache, storeDateTimeAsTicks: true);
		}


		/// <summary>
		/// Upsert by primary key. sqlite-net's UpdateAsync returns the number of rows it changed,
		/// so 0 means no row has the item's key and the item is inserted instead. The insert's
		/// result is discarded and the method always returns an empty string. Exceptions from
		/// either call reach the caller. SaveAsync does the same but returns the count.
		/// </summary>
		public async Task<string> UpdateInsertAsync<T>(T item)
		{ 
			if (await Database.UpdateAsync(item, typeof(T)) == 0)
			{ 
				await Database.InsertAsync(item, typeof(T)); 
			}			
			
			return string.Empty;
		}

		/// <summary>
		/// Returns the item's ID as read after the insert, so any key sqlite-net fills in on insert
		/// is what comes back. Returns 0 when no row was inserted and -1 after any exception, which
		/// is also logged to the console.
		/// </summary>
		public async Task<int> InsertAsync<T>(T item)
		{
			try
			{
				if (await Database.InsertAsync(item, typeof(T)) > 0)
				{
					// For a T that does not derive from BaseModel, `as` yields null and reading ID
					// throws; the catch then turns that into -1.
					return (item as BaseModel).ID;
				}
				else
				{
					return 0;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				return -1;
			}			
		}

		/// <summary>
		/// Hard delete of the row of table T whose primary key equals id. Returns the rows removed,
		/// 0 when none matched. Init creates no delete triggers, so removing an OrderLine row here
		/// leaves InventoryDaily and Inventory as they were, unlike the soft deletes below.
		/// </summary>
		public async Task<int> DeleteAsync<T>(int id)
		{ 
			return await Database.DeleteAsync<T>(id);
		}

		/// <summary>
		/// Soft-deletes order lines: each line matched by both its order ID and line ID gets zero
		/// quantities and IsUsed 'N'. Setting ConfirmQty to 0 fires trg_upd_orderline, which posts
		/// the negative of the old confirmed amount, so InventoryDaily, its ZZ row and Inventory
		/// drop back. A line of an order without a ConfirmDate posts nothing. Returns the total
		/// rows updated, 0 for an empty list, or -1 after an exception is logged.
		/// </summary>
		public int DeleteLineItemAsync(List<OrderLineDto> lstLineItem)
		{
			int retVal = 0;

			try
			{
				//Transaction 시작
				using (var conn = new SQLiteConnection(Constants.DatabasePath))
				{
					// The updates commit together or not at all. An exception skips Commit, and
					// the using block closes the connection with the transaction still open, so
					// none of its updates are kept.
					conn.BeginTransaction();

					// The command text is fixed, and only the bound values change from line to
					// line.
					SQLiteCommand cmdLineDelete = new SQLiteCommand(conn)
					{
						CommandText = $@"
										UPDATE OrderLine
										SET OrderQty = 0
										,	ConfirmQty = 0
										,	IsUsed = 'N'
										,	ModifiedDate = datetime('now','localtime')
										WHERE OrderID = @OrderID AND ID = @ID;
										"
					};

					foreach (var item in lstLineItem)
					{
						cmdLineDelete.Bind("@OrderID", item.OrderID);
						cmdLineDelete.Bind("@ID", item.OrderLineID);
						// ExecuteNonQuery counts rows matched by the WHERE clause. A line already
						// at zero still adds to the sum, but it moves no stock, because the
						// trigger's WHEN clause needs the old and new ConfirmQty to differ.
						retVal += cmdLineDelete.ExecuteNonQuery();
					}

					conn.Commit();	//Transaction 종료
				}

				return retVal;

			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				return -1;
			}
		}

		/// <summary>
		/// The same soft delete for whole orders. Lines are zeroed first so their stock is
		/// reversed, and then the order is hidden. The count returned is the number of orders
		/// updated. Returns -1 after an exception, with nothing committed.
		/// </summary>
		public int DeleteOrderAsync(List<OrderDto> lstOrder)
		{
			int retVal = 0;
			try
			{
				//Transaction 시작
				using (var conn = new SQLiteConnection(Constants.DatabasePath))
				{
					conn.BeginTransaction();

					SQLiteCommand cmdLineDelete = new SQLiteCommand(conn)
					{
						CommandText = $@"
										UPDATE OrderLine
										SET OrderQty = 0
										,	ConfirmQty = 0
										,	IsUsed = 'N'
										,	ModifiedDate = datetime('now','localtime')
										WHERE OrderID = @OrderID;												
										"
					};

					// Matches the order row by ID alone, without checking IsUsed, so an order that
					// is already hidden still adds 1 to the result.
					SQLiteCommand cmdOrderDelete = new SQLiteCommand(conn)
					{
						CommandText = $@"
										UPDATE [Order]
										SET
											IsUsed = 'N'
										,	ModifiedDate = datetime('now','localtime')
										WHERE ID = @OrderID;	
										"
					};

					// One pass per order. An empty list commits an empty transaction and returns
					// 0.
					foreach (var item in lstOrder)
					{
						cmdLineDelete.Bind("@OrderID", item.ID);
						// The line update's row count is not added, so the result counts orders,
						// not lines. The update matches every line of the order, soft-deleted ones
						// included, but only lines with a nonzero ConfirmQty move stock.
						cmdLineDelete.ExecuteNonQuery();

						cmdOrderDelete.Bind("@OrderID", item.ID);
						retVal += cmdOrderDelete.ExecuteNonQuery();
					}

					conn.Commit();	//Transaction 종료
				}

				return retVal;
			}
			catch (Exception)
			{
				return -1;
			}
		}

		/// <summary>
		/// Changes only one order's comment and ModifiedDate, leaving its lines and stock alone. A
		/// null comment is stored as an empty string. Returns the rows changed, 0 when no order has
		/// that ID; exceptions reach the caller.
		/// </summary>
		public async Task<int> UpdateOrderAsync(OrderDto order)
		{
			string sql = @"
							UPDATE [Order]
							SET
								Comment = ?
							,	ModifiedDate = datetime('now','localtime')
							WHERE ID = ? ;	
						";
			return await Database.ExecuteAsync(sql, order.Comment ?? string.Empty, order.ID);
		}

		/// <summary>
		/// Updates by primary key. Returns 1 per row changed, 0 when no row has the item's key
		/// (nothing is inserted then), and -1 after any exception. For an OrderLineModel,
		/// sqlite-net's update writes every column, so trg_upd_orderline's UPDATE OF ConfirmQty
		/// matches each call, and its WHEN clause decides whether stock moves.
		/// </summary>
		public async Task<int> UpdateAsync<T>(T item)
		{ 
			try
			{
				return await Database.UpdateAsync(item, typeof(T));
			}
			catch (Exception)
			{
				return -1;
			}
		}

		/// <summary>
		/// Upsert that returns the affected row count: 1 from the update when the key exists,
		/// otherwise the insert's count. Exceptions propagate. A new OrderLineModel saved this way
		/// fires trg_int_orderline, so a line with a ConfirmQty on a confirmed order moves stock at
		/// once.
		/// </summary>
		public async Task<int> SaveAsync<T>(T item)
		{
			int retVal = await Database.UpdateAsync(item, typeof(T));
			if (retVal == 0)
			{
				retVal = await Database.InsertAsync(item, typeof(T));
			}
			return retVal;
		}

		/// <summary>
		/// Returns the active partners of one type in ID order. Only ID and PartnerName are
		/// selected, so every other member of each PartnerModel keeps its default value.
		/// </summary>
		public async Task<List<PartnerModel>> GetPartnerListAsync(string partnerType)
		{
			string sql = @"
							SELECT
								ID,
								PartnerName
							FROM
								Partner
							WHERE PartnerType = ?
							AND	IsUsed = 'Y'
							ORDER BY ID;
							";

			return await Database.QueryAsync<PartnerModel>(sql, partnerType);
		}

		/// <summary>
		/// Unlike GetPartnerListAsync, this includes inactive partners and maps every column onto
		/// PartnerDto.
		/// </summary>
		public async Task<List<PartnerDto>> GetPartnersAsync(string PartnerType)
		{
			string sql = @"
							SELECT
								A.ID 
							,	A.PartnerType 
							,	A.PartnerName
							,	A.Phone
							,	A.Email
							,	A.IsUsed
							,	A.Comment
							,	A.CreatedDate
							,	A.ModifiedDate
							FROM
								[Partner] A
							WHERE A.PartnerType = ?
							ORDER BY A.ID
							;";

			return await Database.QueryAsync<PartnerDto>(sql, PartnerType);
		}

		/// <summary>
		/// Returns a list rather than one object, and the list is empty when no partner has this
		/// ID.
		/// </summary>
		public async Task<List<PartnerDto>> GetPartnerAsync(int partnerID)
		{
			string sql = $@"
							SELECT
								A.ID 
							,	A.PartnerType 
							,	A.PartnerName
							,	A.Phone
							,	A.Email
							,	A.IsUsed
							,	A.Comment
							,	A.CreatedDate
							,	A.ModifiedDate
							FROM
								[Partner] A
							WHERE A.ID = {partnerID} ;";

			return await Database.QueryAsync<PartnerDto>(sql);
		}

		/// <summary>
		/// Reads the live stock total that the InventoryDaily triggers keep.
		/// ExecuteScalarAsync&lt;int&gt; gives 0 when the product has no Inventory row yet, the
		/// same value as a product at zero stock.
		/// </summary>
		public async Task<int> GetInventoryAsync(int productID)
		{
			string sql = $@"
							SELECT
								InventoryQty								
							FROM
								[Inventory]
							WHERE ProductID = {productID};
							";

			return await Database.ExecuteScalarAsync<int>(sql);
		}
		/// <summary>
		/// Lists active orders whose OrderDate lies between dtFrom and dtTo, both ends included.
		/// The two values are compared with OrderDate as stored, so they must be in the same form
		/// for the range to hold. Any exception is written to the console and an empty list comes
		/// back.
		/// </summary>
		public async Task<List<OrderDto>> GetOrdersAsync(string dtFrom, string dtTo, string orderType)
		{
			List<OrderDto> list = new List<OrderDto>();
			// Each row carries a display label for its type. When PartnerID is 0 it gets the name
			// 'Stock Adjust' instead of a partner. IsChecked is 0, and ItemCount counts only
			// active lines. The LEFT JOIN keeps an order whose partner row is missing, with a null
			// PartnerName.
			string sql = @"
							SELECT
								A.ID 
							,	A.OrderDate 
							,	A.ConfirmDate
							,	A.OrderType
							,	CASE WHEN A.OrderType ='IB' THEN '입고' 
									 WHEN A.OrderType ='IR' THEN '입고반품' 
									 WHEN A.OrderType ='OB' THEN '출고' 
									 WHEN A.OrderType ='OR' THEN '출고반품' 
									 WHEN A.OrderType ='SA' THEN '재고조정' 
									 ELSE A.OrderType 
								END AS OrderTypeName
							,	A.PartnerID 
							,	CASE WHEN A.PartnerID == 0 THEN 'Stock Adjust' ELSE B.PartnerName END AS PartnerName
							,	A.IsInspection 
							,	A.Comment
							,	A.CreatedDate
							,	A.ModifiedDate
							,	strftime('%m-%d', A.OrderDate) AS OrderDateDisplay
							,	0 AS IsChecked
							,	(SELECT COUNT(ID) FROM [OrderLine] WHERE OrderID = A.ID AND IsUsed = 'Y') AS ItemCount
							FROM
								[Order] A LEFT OUTER JOIN Partner B ON (A.PartnerID = B.ID)
							WHERE A.OrderDate  BETWEEN ?1 AND  ?2
							AND A.IsUsed = 'Y'
							AND A.OrderType LIKE CASE WHEN ?3 = 'IA' THEN 'I%' 
													  WHEN ?3 = 'IB' THEN 'IB' 
													  WHEN ?3 = 'IR' THEN 'IR'
													  WHEN ?3 = 'OA' THEN 'O%' 
													  WHEN ?3 = 'OB' THEN 'OB' 
													  WHEN ?3 = 'OR' THEN 'OR' 
													  WHEN ?3 = 'SA' THEN 'SA' 
													  ELSE ?3 END
							ORDER BY A.OrderDate, A.ID
							;";
			// The LIKE pattern comes from ?3. 'IA' becomes 'I%' and returns IB and IR orders, 'OA'
			// becomes 'O%' for OB and OR, and the five single codes match only themselves. Any
			// other value is used as the pattern itself, so '%' returns every type.
			try
			{
				list = await Database.QueryAsync<OrderDto>(sql, dtFrom, dtTo, orderType);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}

			return list;
		}

		/// <summary>
		/// Same columns as GetOrdersAsync without ItemCount, for one order. The list is empty when
		/// the ID is unknown, when the order is soft-deleted, or after a logged exception.
		/// </summary>
		public async Task<List<OrderDto>> GetOrderAsync(int orderID)
		{
			List<OrderDto> list = new List<OrderDto>();
			string sql = $@"
							SELECT
								A.ID 
							,	A.OrderDate 
							,	A.ConfirmDate
							,	A.OrderType
							,	CASE WHEN A.OrderType ='IB' THEN '입고' 
									 WHEN A.OrderType ='IR' THEN '입고반품' 
									 WHEN A.OrderType ='OB' THEN '출고' 
									 WHEN A.OrderType ='OR' THEN '출고반품' 
									 WHEN A.OrderType ='SA' THEN '재고조정' 
									 ELSE A.OrderType 
								END AS OrderTypeName
							,	A.PartnerID 
							,	CASE WHEN A.PartnerID == 0 THEN 'Stock Adjust' ELSE B.PartnerName END AS PartnerName
							,	A.IsInspection 
							,	A.Comment
							,	A.CreatedDate
							,	A.ModifiedDate
							,	strftime('%m-%d', A.OrderDate) AS OrderDateDisplay
							,	0 AS IsChecked
							FROM
								[Order] A LEFT OUTER JOIN Partner B ON (A.PartnerID = B.ID)
							WHERE A.ID = {orderID} 
							AND A.IsUsed = 'Y'
							;";
			try
			{
				list = await Database.QueryAsync<OrderDto>(sql);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}

			return list;
		}

		/// <summary>
		/// Returns the active lines of an active order, highest line ID first. The INNER JOIN to
		/// Order drops every line once its order is soft-deleted. The LEFT JOINs keep a line whose
		/// product or Inventory row is missing, giving Location '' and InventoryQty 0 in that case.
		/// IsEnabled is always 1 and IsChecked always 0.
		/// </summary>
		public async Task<List<OrderLineDto>> GetOrderLineAsync(int orderID)
		{
			List<OrderLineDto> list = new List<OrderLineDto>();
			string sql = $@"
							SELECT
								B.OrderID
							,	B.ID AS OrderLineID
							,	B.ProductID
							,	C.ProductName
							,	C.Barcode
							,	IFNULL(C.Location, '') AS Location
							,	B.OrderQty
							,	B.ConfirmQty
							,   IFNULL(D.InventoryQty, 0) AS InventoryQty
							,	B.Cost
							,	B.Price
							,	B.CreateDate
							,	B.ModifiedDate 
							--,   CASE WHEN A.OrderType = 'SA' THEN 0 ELSE 1 END AS IsEnabled
							,   1 IsEnabled
							,	0 AS IsChecked
							FROM
								[Order] A INNER JOIN [OrderLine] B ON (A.ID = B.OrderID)
								LEFT OUTER JOIN Product C ON (C.ID = B.ProductID)
								LEFT OUTER JOIN [Inventory] D ON (D.ProductID = B.ProductID)
							WHERE A.ID = {orderID}
							AND A.IsUsed = 'Y'
							AND B.IsUsed = 'Y'
							ORDER BY B.ID DESC
							;";
			try
			{
				list = await Database.QueryAsync<OrderLineDto>(sql);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			return list;
		}


		/// <summary>
		/// Every product, active or not, in ID order. GetProduct4BarcodeAsync is the lookup that
		/// leaves inactive products out.
		/// </summary>
		public async Task<List<ProductDto>> GetProductsAsync()
		{ 
			string sql = $@"
							SELECT
								A.ID 
							,	A.ProductName 
							,	A.Barcode
							,	A.Location
							,	A.Category
							,	A.Cost
							,	A.Price
							,	A.Comment
							,	A.IsUsed
							,	A.CreatedDate
							,	A.ModifiedDate
							FROM
								[Product] A
							ORDER BY A.ID
							;";

			return await Database.QueryAsync<ProductDto>(sql);
		}

		/// <summary>
		/// Like GetProductsAsync but for one ID. The list is empty when no product has it.
		/// </summary>
		public async Task<List<ProductDto>> GetProductAsync(int productID)
		{ 
			string sql = $@"
							SELECT
								A.ID 
							,	A.ProductName 
							,	A.Barcode
							,	A.Location
							,   A.Category
							,	A.Cost
							,	A.Price
							,	A.Comment
							,	A.IsUsed
							,	A.CreatedDate
							,	A.ModifiedDate
							FROM
								[Product] A
							WHERE A.ID = {productID} ;
							";

			return await Database.QueryAsync<ProductDto>(sql);
		}
		
		/// <summary>
		/// Searches live stock. Because of the INNER JOIN, only products that already have an
		/// Inventory row appear. Each filter is trimmed, and an empty result turns that filter off.
		/// Barcode, location and category must match exactly, with a missing location or category
		/// read as ''. productName matches anywhere in the name. Example: ('', 'bolt', '', '')
		/// returns every stocked product whose name contains bolt. A null argument makes Trim
		/// throw, and that exception reaches the caller through the task.
		/// </summary>
		public async Task<List<InventoryDto>> GetInventorysAsync(string barcode, string productName, string location, string category)
		{
			string sql = @"
SELECT
	A.ProductID
,	B.Barcode
,	B.ProductName
,	B.Location
,	B.Category
,	A.InventoryQty
FROM [Inventory] A INNER JOIN [Product] B on (A.ProductID = B.ID)
WHERE B.Barcode = CASE WHEN ?1 = '' THEN B.Barcode ELSE ?1 END
AND B.ProductName LIKE CASE WHEN ?2 = '' THEN B.ProductName ELSE '%' || ?2 || '%' END
AND IFNULL(B.Location, '') = CASE WHEN ?3 = '' THEN IFNULL(B.Location, '') ELSE ?3 END
AND IFNULL(B.Category, '') = CASE WHEN ?4 = '' THEN IFNULL(B.Category, '') ELSE ?4 END
";
			return await Database.QueryAsync<InventoryDto>(sql, barcode.Trim(), productName.Trim(), location.Trim(), category.Trim());
		}

		public async Task<List<InventoryDailyDto>> GetInventoryDailyAsync(string inventoryDate, string barcode, string productName, string location, string category)
		{
			// Builds one row per product with columns Day1 to Day31. Each column holds that day's
			// closing stock for the month containing ?1, and ?1 may be any date in that month.
			// Closing stock is worked back from the live Inventory total: EndQty = live total −
			// sum of daily nets (ZZ rows) after the month − sum of daily nets from that day to the
			// month's last day + that day's own net. Example: live total 50, no movement after the
			// month, net +5 on the 10th and −3 on the 20th gives
			// 50 − (−3) + (−3) = 50 on the 20th, 50 − (−3) = 53 on the 15th, and 50 − 2 = 48 on
			// the 9th. Products come from movement rows since the first of the month, or from a
			// nonzero live total. Day columns past the month's end stay 0.
			string sql = @"
SELECT
	A.ProductID,
	IFNULL(B.Barcode, '') AS Barcode,
	IFNULL(B.ProductName, '') AS ProductName,
	IFNULL(B.Location, '') AS Location,
	IFNULL(B.Category, '') AS Category,
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=1),0) AS 'Day1',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=2),0) AS 'Day2',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=3),0) AS 'Day3',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=4),0) AS 'Day4',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=5),0) AS 'Day5',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=6),0) AS 'Day6',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=7),0) AS 'Day7',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=8),0) AS 'Day8',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=9),0) AS 'Day9',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=10),0) AS 'Day10',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=11),0) AS 'Day11',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=12),0) AS 'Day12',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=13),0) AS 'Day13',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=14),0) AS 'Day14',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=15),0) AS 'Day15',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=16),0) AS 'Day16',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=17),0) AS 'Day17',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=18),0) AS 'Day18',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=19),0) AS 'Day19',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=20),0) AS 'Day20',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=21),0) AS 'Day21',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=22),0) AS 'Day22',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=23),0) AS 'Day23',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=24),0) AS 'Day24',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=25),0) AS 'Day25',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=26),0) AS 'Day26',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=27),0) AS 'Day27',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=28),0) AS 'Day28',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=29),0) AS 'Day29',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=30),0) AS 'Day30',
	IFNULL(SUM(A.EndQty) FILTER (WHERE CAST(strftime('%d', A.InventoryDate) AS INT)=31),0) AS 'Day31'
FROM (
	WITH T1 AS (
	SELECT *
	FROM (
	  WITH RECURSIVE dates(InventoryDate) AS (
		VALUES(DATE(DATE(?1, 'START OF MONTH', '-1 MONTHS', '0 DAY'), '+1 MONTHS')) --Start Day
		UNION ALL
		SELECT date(InventoryDate, '+1 day')
		FROM dates
		WHERE InventoryDate < DATE(?1, 'START OF MONTH', '+1 MONTHS', '-1 DAY') --End Day
	  )
	  SELECT InventoryDate
	  FROM dates
	) A CROSS JOIN (
		SELECT DISTINCT A.ProductID FROM InventoryDaily A LEFT OUTER JOIN Product B ON (A.ProductID = B.ID)
		WHERE A.InventoryDate >= DATE(DATE(?1, 'START OF MONTH', '-1 MONTHS', '0 DAY'), '+1 MONTHS') --Start Day
		AND B.Barcode = CASE WHEN ?2 = '' THEN B.Barcode ELSE ?2 END
		AND B.ProductName LIKE CASE WHEN ?3 = '' THEN B.ProductName ELSE '%' || ?3 || '%' END
		AND IFNULL(B.Location, '') = CASE WHEN ?4 = '' THEN IFNULL(B.Location, '') ELSE ?4 END
		AND IFNULL(B.Category, '') = CASE WHEN ?5 = '' THEN IFNULL(B.Category, '') ELSE ?5 END

		UNION 
		SELECT DISTINCT A.ProductID FROM Inventory A LEFT OUTER JOIN Product B ON (A.ProductID = B.ID)
		WHERE A.InventoryQty <> 0
		AND B.Barcode = CASE WHEN ?2 = '' THEN B.Barcode ELSE ?2 END
		AND B.ProductName LIKE CASE WHEN ?3 = '' THEN B.ProductName ELSE '%' || ?3 || '%' END
		AND IFNULL(B.Location, '') = CASE WHEN ?4 = '' THEN IFNULL(B.Location, '') ELSE ?4 END
		AND IFNULL(B.Category, '') = CASE WHEN ?5 = '' THEN IFNULL(B.Category, '') ELSE ?5 END
	) B
	), T2 AS (--일자별 DESC 누적 합계계
	SELECT 
		A.ProductID, 
		A.InventoryDate, 
		A.InventoryQty 
	FROM InventoryDaily A LEFT OUTER JOIN Product B ON (A.ProductID = B.ID)
	WHERE A.InventoryType ='ZZ'
	AND A.InventoryDate BETWEEN DATE(DATE(?1, 'START OF MONTH', '-1 MONTHS', '0 DAY'), '+1 MONTHS') AND DATE(?1, 'START OF MONTH', '+1 MONTHS', '-1 DAY')
	AND B.Barcode = CASE WHEN ?2 = '' THEN B.Barcode ELSE ?2 END
	AND B.ProductName LIKE CASE WHEN ?3 = '' THEN B.ProductName ELSE '%' || ?3 || '%' END
	AND IFNULL(B.Location, '') = CASE WHEN ?4 = '' THEN IFNULL(B.Location, '') ELSE ?4 END
	AND IFNULL(B.Category, '') = CASE WHEN ?5 = '' THEN IFNULL(B.Category, '') ELSE ?5 END
	ORDER BY A.ProductID, A.InventoryDate 
	) 
	SELECT 
	A.InventoryDate,
	A.ProductID,
	--일자별 기말 재고 = 실시간재고 - 누적값(해당일자 ~ Today) + 일자별 기말재고 
	IFNULL(C.InventoryQty, 0) 
	- IFNULL((SELECT SUM(D.InventoryQty) FROM InventoryDaily D WHERE D.InventoryType = 'ZZ' AND D.ProductID = A.ProductID AND D.InventoryDate > DATE(?1, 'START OF MONTH', '+1 MONTHS', '-1 DAY')), 0) --after the month
	- IFNULL(SUM(B.InventoryQty) OVER(PARTITION BY A.ProductID ORDER BY A.InventoryDate DESC ROWS BETWEEN UNBOUNDED PRECEDING AND CURRENT ROW), 0) --누적값
	+ CASE WHEN B.InventoryQty IS NULL THEN 0 ELSE B.InventoryQty END AS EndQty
	FROM T1 A LEFT OUTER JOIN T2 B ON (A.InventoryDate = B.InventoryDate AND A.ProductID = B.ProductID)
	LEFT OUTER JOIN Inventory C ON (A.ProductID = C.ProductID)
) A LEFT OUTER JOIN Product B ON (A.ProductID = B.ID)
WHERE  1=1 
--AND B.Barcode = CASE WHEN ?2 = '' THEN B.Barcode ELSE ?2 END
--AND B.ProductName LIKE CASE WHEN ?3 = '' THEN B.ProductName ELSE '%' || ?3 || '%' END
--AND IFNULL(B.Location, '') = CASE WHEN ?4 = '' THEN IFNULL(B.Location, '') ELSE ?4 END
--AND IFNULL(B.Category, '') = CASE WHEN ?5 = '' THEN IFNULL(B.Category, '') ELSE ?5 END
GROUP BY A.ProductID;
";
			// The list is replaced only if the query succeeds. An exception, including the
			// NullReferenceException from trimming a null filter, is logged and leaves it empty.
			List<InventoryDailyDto> list = new List<InventoryDailyDto>();
			try
			{
				// inventoryDate is not trimmed and goes straight to SQLite's date functions, so it
				// needs a form they parse, such as YYYY-MM-DD. The four filters follow the same
				// empty-means-any rule as GetInventorysAsync.
				list = await Database.QueryAsync<InventoryDailyDto>(sql, inventoryDate, barcode.Trim(), productName.Trim(), location.Trim(), category.Trim());
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			return list;
		}

		public async Task<List<InventoryBookDto>> GetInventoryBookAsync(string dtFrom, string dtTo, string barcode, string productName, string location, string category)
		{
			// Ledger per product and day from ?1 to ?2. AA is the opening stock, IB to SA are the
			// day's movements, and ZZ is the closing stock. The date list starts one day before
			// ?1, so the LAG for ?1 has a prior closing to read; the outer WHERE then drops that
			// extra day. Closing stock is first worked back as in the daily report, with the nets
			// after ?2 taken off the live total, then
			// recomputed as AA + IB + OR + SA − IR − OB. For example, opening 20, IB 10 and OB 4
			// give 26. ?1 and ?2 are compared as text with date() output, so both need the
			// YYYY-MM-DD form.
			string sql = @"
SELECT 	
	strftime('%m-%d', A.InventoryDate) AS InventoryDateShort,
	A.InventoryDate,
	A.ProductID,
	A.Barcode,
	A.ProductName,
	A.Location,
	A.Category,
	A.AA,
	A.IB,
	A.IR,
	A.OB,
	A.[OR],
	A.SA,
	A.ZZ
FROM (
	SELECT 
		A.InventoryDate,
		A.ProductID,
		IFNULL(B.Barcode, '') AS Barcode,
		IFNULL(B.ProductName, '') AS ProductName,
		IFNULL(B.Location, '') AS Location,
		IFNULL(B.Category, '') AS Category,
		IFNULL(LAG(A.ZZ, 1, 0 ) OVER( PARTITION BY A.ProductID ORDER BY A.InventoryDate),0) AS 'AA',
		IFNULL(A.IB, 0) 	AS 'IB',
		IFNULL(A.IR, 0) 	AS 'IR',
		IFNULL(A.OB, 0) 	AS 'OB',
		IFNULL(A.[OR], 0) 	AS 'OR',
		IFNULL(A.SA, 0) 	AS 'SA',
		IFNULL(LAG(A.ZZ, 1, 0 ) OVER( PARTITION BY A.ProductID ORDER BY A.InventoryDate),0) + IFNULL(A.IB, 0) + IFNULL(A.[OR], 0) + IFNULL(A.SA, 0) - IFNULL(A.IR, 0) - IFNULL(A.OB, 0) AS 'ZZ'
	FROM (
		WITH T1 AS (
			SELECT *
			FROM (
			  WITH RECURSIVE dates(InventoryDate) AS (
				VALUES(date(?1, '-1 day')) --Start Day
				UNION ALL
				SELECT date(InventoryDate, '+1 day')
				FROM dates
				WHERE InventoryDate < ?2 --End Day
			  )
			  SELECT InventoryDate
			  FROM dates
			) A CROSS JOIN (
				SELECT DISTINCT A.ProductID FROM InventoryDaily A LEFT OUTER JOIN Product B ON (A.ProductID = B.ID)
				WHERE A.InventoryDate >= date(?1, '-1 day') --Start Day
				AND B.Barcode = CASE WHEN ?3 = '' THEN B.Barcode ELSE ?3 END
				AND B.ProductName LIKE CASE WHEN ?4 = '' THEN B.ProductName ELSE '%' || ?4 || '%' END
				AND IFNULL(B.Location, '') = CASE WHEN ?5 = '' THEN IFNULL(B.Location, '') ELSE ?5 END
				AND IFNULL(B.Category, '') = CASE WHEN ?6 = '' THEN IFNULL(B.Category, '') ELSE ?6 END

				UNION 
				SELECT DISTINCT A.ProductID FROM Inventory A LEFT OUTER JOIN Product B ON (A.ProductID = B.ID)
				WHERE A.InventoryQty <> 0
				AND B.Barcode = CASE WHEN ?3 = '' THEN B.Barcode ELSE ?3 END
				AND B.ProductName LIKE CASE WHEN ?4 = '' THEN B.ProductName ELSE '%' || ?4 || '%' END
				AND IFNULL(B.Location, '') = CASE WHEN ?5 = '' THEN IFNULL(B.Location, '') ELSE ?5 END
				AND IFNULL(B.Category, '') = CASE WHEN ?6 = '' THEN IFNULL(B.Category, '') ELSE ?6 END

			) B
			), T2 AS (--일자별 DESC 누적 합계계
						SELECT 
							A.InventoryDate,
							A.ProductID,
							SUM(CASE WHEN A.InventoryType = 'IB' THEN A.InventoryQty ELSE 0 END) AS 'IB',
							SUM(CASE WHEN A.InventoryType = 'IR' THEN A.InventoryQty ELSE 0 END) AS 'IR',
							SUM(CASE WHEN A.InventoryType = 'OB' THEN A.InventoryQty ELSE 0 END) AS 'OB',
							SUM(CASE WHEN A.InventoryType = 'OR' THEN A.InventoryQty ELSE 0 END) AS 'OR',
							SUM(CASE WHEN A.InventoryType = 'SA' THEN A.InventoryQty ELSE 0 END) AS 'SA',
							SUM(CASE WHEN A.InventoryType = 'ZZ' THEN A.InventoryQty ELSE 0 END) AS 'ZZ'
						FROM InventoryDaily A LEFT OUTER JOIN Product B ON (A.ProductID = B.ID)
						WHERE A.InventoryDate BETWEEN date(?1, '-1 day') AND ?2
						AND B.Barcode = CASE WHEN ?3 = '' THEN B.Barcode ELSE ?3 END
						AND B.ProductName LIKE CASE WHEN ?4 = '' THEN B.ProductName ELSE '%' || ?4 || '%' END
						AND IFNULL(B.Location, '') = CASE WHEN ?5 = '' THEN IFNULL(B.Location, '') ELSE ?5 END
						AND IFNULL(B.Category, '') = CASE WHEN ?6 = '' THEN IFNULL(B.Category, '') ELSE ?6 END
						GROUP BY 	
							A.InventoryDate,
							A.ProductID 
		) 
		SELECT 
			A.InventoryDate,
			A.ProductID,
			IFNULL(B.IB, 0) 	AS 'IB',
			IFNULL(B.IR, 0) 	AS 'IR',
			IFNULL(B.OB, 0) 	AS 'OB',
			IFNULL(B.[OR], 0) 	AS 'OR',
			IFNULL(B.SA, 0) 	AS 'SA',
			--일자별 기말 재고 = 실시간재고 - 누적값(해당일자 ~ Today) + 일자별 기말재고
			IFNULL(C.InventoryQty, 0) 
			- IFNULL((SELECT SUM(D.InventoryQty) FROM InventoryDaily D WHERE D.InventoryType = 'ZZ' AND D.ProductID = A.ProductID AND D.InventoryDate > ?2), 0) --after ?2
			- IFNULL(SUM(B.ZZ) OVER(PARTITION BY A.ProductID ORDER BY A.InventoryDate DESC ROWS BETWEEN UNBOUNDED PRECEDING AND CURRENT ROW), 0) --누적값
			+ CASE WHEN B.ZZ IS NULL THEN 0 ELSE B.ZZ END AS 'ZZ'
		FROM T1 A LEFT OUTER JOIN T2 B ON (A.InventoryDate = B.InventoryDate AND A.ProductID = B.ProductID)
		LEFT OUTER JOIN Inventory C ON (A.ProductID = C.ProductID)
	) A LEFT OUTER JOIN Product B ON (A.ProductID = B.ID)
	WHERE 1=1
	--AND B.Barcode = CASE WHEN ?3 = '' THEN B.Barcode ELSE ?3 END
	--AND B.ProductName LIKE CASE WHEN ?4 = '' THEN B.ProductName ELSE '%' || ?4 || '%' END
	--AND IFNULL(B.Location, '') = CASE WHEN ?5 = '' THEN IFNULL(B.Location, '') ELSE ?5 END
    --AND IFNULL(B.Category, '') = CASE WHEN ?6 = '' THEN IFNULL(B.Category, '') ELSE ?6 END
) A
WHERE A.InventoryDate BETWEEN ?1 AND ?2
";
			// Same error handling as the daily report: a failure, including a null filter that
			// cannot be trimmed, is logged and yields an empty list.
			List<InventoryBookDto> list = new List<InventoryBookDto>();
			try
			{
				// Binds ?1 to ?6 in this order: dtFrom, dtTo, then the four trimmed filters. When
				// dtFrom is after dtTo, the date list holds only the day before dtFrom, the outer
				// WHERE drops it, and the result is empty. When they are equal, exactly one day
				// per product is returned.
				list = await Database.QueryAsync<InventoryBookDto>(sql, dtFrom, dtTo, barcode.Trim(), productName.Trim(), location.Trim(), category.Trim());
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}

			return list;
		}

		/// <summary>
		/// Returns the active product with this barcode, or null when none matches. Category is not
		/// selected, so it keeps the DTO's default. There is no ORDER BY, so when several active
		/// products share a barcode, which one comes back is not fixed.
		/// </summary>
		public async Task<ProductDto> GetProduct4BarcodeAsync(string barcode)
		{ 
			string sql = $@"
							SELECT
								A.ID 
							,	A.ProductName 
							,	A.Barcode
							,	A.Location
							,	A.Cost
							,	A.Price
							,	A.Comment
							,	A.IsUsed
							,	A.CreatedDate
							,	A.ModifiedDate
							FROM
								[Product] A
							WHERE A.Barcode = ?
							AND A.IsUsed = 'Y'
							;";
			object[] args = { barcode };

			return await Database.FindWithQueryAsync<ProductDto>(sql, args);
		}

		/// <summary>
		/// Called from Instance's factory after the tables exist. sqlite-net's CreateIndexAsync and
		/// the IF NOT EXISTS triggers leave existing ones in place, so repeating this on an
		/// existing file changes nothing. It also means a changed trigger body here does not
		/// replace one already stored in the database.
		/// </summary>
		private async Task Init()
		{
			string sql = string.Empty;

			
			// Non-unique indexes for the order date and type filters, line lookups by order, and
			// the product and partner searches.
			await Database.CreateIndexAsync("Order", new string[] { "OrderDate", "OrderType" }, false);
			await Database.CreateIndexAsync("Order", new string[] { "ConfirmDate", "OrderType" }, false);
			await Database.CreateIndexAsync("OrderLine", new string[] { "OrderID", "ProductID" }, false);
			await Database.CreateIndexAsync("OrderLine", new string[] { "OrderID", "ID" }, false);
			await Database.CreateIndexAsync("Product", new string[] { "ProductName" }, false);
			await Database.CreateIndexAsync("Product", new string[] { "Location" }, false);
			await Database.CreateIndexAsync("Product", new string[] { "Category" }, false);
			await Database.CreateIndexAsync("Partner", new string[] { "PartnerName" }, false);
			// This unique index is the conflict target for every ON CONFLICT (InventoryDate,
			// InventoryType, ProductID) in the triggers below. SQLite accepts such a target only
			// when a unique index covers those columns, and the index keeps one row per date, type
			// and product. The Inventory upserts likewise need ProductID to be unique in
			// Inventory.
			await Database.CreateIndexAsync("InventoryDaily", new string[] { "InventoryDate", "ProductID", "InventoryType" }, true);

			
			// When a line is inserted, posts its ConfirmQty as a movement of the order's type,
			// dated by the order's ConfirmDate. It adds to that day's row if one exists. Nothing
			// is posted while the order has no ConfirmDate. Confirming the order later does not
			// post lines that already exist, because only line inserts and ConfirmQty changes fire
			// these triggers. Example: a line of 5 added to a confirmed OB order adds 5 to that
			// day's OB row.
			sql = @"
		CREATE TRIGGER  if not exists  trg_int_orderline
			AFTER INSERT
			ON OrderLine
		FOR EACH ROW
		BEGIN
		INSERT INTO InventoryDaily (
								InventoryDate,
								InventoryType,
								ProductID,
								InventoryQty
							)
							SELECT A.ConfirmDate,
									A.OrderType,
									B.ProductID,
									--CASE WHEN A.OrderType = 'SA' THEN new.ConfirmQty - new.OrderQty ELSE new.ConfirmQty END AS ConfirmQty
									new.ConfirmQty 
								FROM [Order] A
									INNER JOIN
									OrderLine B ON (A.ID = B.OrderId) 
							WHERE A.ID = new.OrderID 
							AND B.ID = new.ID 
							AND A.ConfirmDate IS NOT NULL 
							AND B.ProductID = new.ProductID ON CONFLICT (InventoryDate,InventoryType,ProductID)
							DO UPDATE SET InventoryQty = InventoryQty + excluded.InventoryQty;
		END;
					";

			await Database.ExecuteAsync(sql);
					

			// Posts only the change when a line's ConfirmQty differs from before. Going from 5 to
			// 8 adds 3, and a soft delete from 8 to 0 adds −8 to the same dated row. When that row
			// exists, the upsert's DO UPDATE fires trg_upd_inventorydaily; otherwise the insert
			// fires trg_int_Inventorydaily. Date and type are read from the order at the time of
			// the update.
			sql = @"
		CREATE TRIGGER if not exists trg_upd_orderline
			AFTER UPDATE OF ConfirmQty
			ON OrderLine
		FOR EACH ROW
			WHEN old.ConfirmQty <> new.ConfirmQty
		BEGIN
		INSERT INTO InventoryDaily (
								InventoryDate,
								InventoryType,
								ProductID,
								InventoryQty
							)
							SELECT A.ConfirmDate,
									A.OrderType,
									B.ProductID,
									new.ConfirmQty - old.ConfirmQty AS ConfirmQty
								FROM [Order] A
									INNER JOIN
									OrderLine B ON (A.ID = B.OrderId) 
							WHERE A.ID = new.OrderID 
							AND B.ID = new.ID 
							AND A.ConfirmDate IS NOT NULL
							--A.OrderType <> 'SA'
							AND B.ProductID = new.ProductID ON CONFLICT (InventoryDate,InventoryType,ProductID)
							DO UPDATE SET InventoryQty = InventoryQty + excluded.InventoryQty;
		END;
					";

			await Database.ExecuteAsync(sql);


			// For a new movement row, recomputes the day's ZZ net from scratch as IB + OR + SA −
			// IR − OB over all that day's movement rows, overwriting any earlier ZZ. It then adds
			// the row's signed quantity to the product's Inventory total, creating that row if
			// absent. Example: IB 10 and OB 4 on one day give ZZ 6, and the OB row moves Inventory
			// by −4. SA counts as positive, so a downward adjustment must carry a negative
			// quantity. ZZ rows are excluded by both WHEN clauses, so they never touch Inventory.
			sql = @"
		CREATE TRIGGER if not exists trg_int_Inventorydaily
			AFTER INSERT
			ON InventoryDaily
		FOR EACH ROW
			WHEN new.InventoryType IN ('IB', 'IR', 'OB', 'OR', 'SA') 
		BEGIN
		INSERT INTO InventoryDaily (
								InventoryDate,
								InventoryType,
								ProductID,
								InventoryQty
							)
							SELECT InventoryDate,
									'ZZ',
									ProductID,
									SUM(CASE WHEN InventoryType IN ('IB', 'OR', 'SA') THEN 1 WHEN InventoryType IN ('IR', 'OB') THEN -1 ELSE 1 END * InventoryQty) AS InventoryQty
								FROM InventoryDaily
							WHERE InventoryDate = new.InventoryDate AND 
									ProductID = new.ProductID AND 
									InventoryType IN ('IB', 'IR', 'OB', 'OR', 'SA') 
							GROUP BY InventoryDate, ProductID ON CONFLICT (InventoryDate,InventoryType,ProductID)
							DO UPDATE SET InventoryQty = excluded.InventoryQty;
		INSERT INTO Inventory (
							ProductID,
							InventoryQty
						)
						SELECT new.ProductID,
								(CASE WHEN new.InventoryType IN ('IB', 'OR', 'SA') THEN 1 WHEN new.InventoryType IN ('IR', 'OB') THEN -1 ELSE 1 END * new.InventoryQty) AS InventoryQty ON CONFLICT (ProductID)
						DO UPDATE SET InventoryQty = InventoryQty + excluded.InventoryQty;
		END;
					";
			await Database.ExecuteAsync(sql);

			// The update path for the same bookkeeping. ZZ is recomputed the same way, and
			// Inventory moves by the signed difference between the new and old quantity. Example:
			// an OB row going from 4 to 6 lowers both Inventory and the day's ZZ by 2. The WHEN
			// clause skips updates that leave InventoryQty unchanged.
			sql = @"
		CREATE TRIGGER if not exists trg_upd_inventorydaily
			AFTER UPDATE OF InventoryQty
			ON InventoryDaily
		FOR EACH ROW
			WHEN new.InventoryType IN ('IB', 'IR', 'OB', 'OR', 'SA') AND 
				old.InventoryQty <> new.InventoryQty
		BEGIN
		INSERT INTO InventoryDaily (
								InventoryDate,
								InventoryType,
								ProductID,
								InventoryQty
							)
							SELECT InventoryDate,
									'ZZ',
									ProductID,
									SUM(CASE WHEN InventoryType IN ('IB', 'OR', 'SA') THEN 1 WHEN InventoryType IN ('IR', 'OB') THEN -1 ELSE 1 END * InventoryQty) AS InventoryQty
								FROM InventoryDaily
							WHERE InventoryDate = new.InventoryDate AND 
									ProductID = new.ProductID AND 
									InventoryType IN ('IB', 'IR', 'OB', 'OR', 'SA') 
							GROUP BY InventoryDate, ProductID ON CONFLICT (InventoryDate, InventoryType,ProductID)
							DO UPDATE SET InventoryQty = excluded.InventoryQty;
		INSERT INTO Inventory (
							ProductID,
							InventoryQty
						)
						SELECT new.ProductID,
								(CASE WHEN new.InventoryType IN ('IB', 'OR', 'SA') THEN 1 WHEN new.InventoryType IN ('IR', 'OB') THEN -1 ELSE 1 END * (new.InventoryQty - old.InventoryQty) ) AS InventoryQty ON CONFLICT (ProductID)
						DO UPDATE SET InventoryQty = InventoryQty + excluded.InventoryQty;
		END;

					";
			await Database.ExecuteAsync(sql);
		}

		/// <summary>
		/// Writes a copy of the open database, schema and triggers included, to path through the
		/// shared connection. Database is set only once an InventoryDB has been constructed.
		/// </summary>
		public async Task BackupAsync(string path)
		{
			await Database.BackupAsync(path);
		}
	}
}
