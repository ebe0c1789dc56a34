/*
 * Defines the data shapes the app stores and shows. Classes tagged with SQLite table attributes
 * map one-to-one to database tables and inherit an auto-increment ID from BaseModel, while the Dto
 * classes carry joined or reshaped rows for display and reports. Several DTOs derive from
 * BindableObject, and only chosen properties raise PropertyChanged, each doing so only when the
 * new value differs from the stored one. Order line quantities also keep string status flags that
 * record whether a value counts as updated, for other code to read after a change.
 */
using VisionInventory.Helpers;
using VisionInventory.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace VisionInventory.Models
{
    /// <summary>
    /// Pairs a barcode format with a flag saying whether it is supported.
    /// </summary>
    public class BarcodeTypesModel
    {
        public BarcodeFormat BarcodeType { get; set; }
        public bool IsSupport { get; set; }
    }
    /// <summary>
    /// Base for every table class here; sqlite-net assigns ID on insert, so new rows leave it at 0
    /// until saved.
    /// </summary>
    public class BaseModel
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int ID { get; set; }
    }
    /// <summary>
    /// A plain code and display-name pair with no behavior.
    /// </summary>
    public class CodeModel
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }
    /// <summary>
    /// One ledger row: a product's opening stock (AA), the day's movements and its closing stock
    /// (ZZ) on one day.
    /// </summary>
    public class InventoryBookDto
    {
        public string InventoryDateShort { get; set; }
        public string InventoryDate { get; set; }
        public int ProductID { get; set; }
        public string Barcode { get; set; }
        public string ProductName { get; set; }
        public string Location { get; set; }
        public string Category { get; set; }
        public double AA { get; set; }
        /// <summary>
        /// IB, IR, OB, OR and SA are the day's movement columns between AA and ZZ; they are plain
        /// doubles with no rule tying them together in this class.
        /// </summary>
        public double IB { get; set; }
        public double IR { get; set; }
        public double OB { get; set; }
        public double OR { get; set; }
        public double SA { get; set; }
        public double ZZ { get; set; }
    }
    /// <summary>
    /// One product's closing stock on each day of a month; days past the month's end stay 0.
    /// </summary>
    public class InventoryDailyDto
    {
        public int ProductID { get; set; }
        public string Barcode { get; set; }
        public string ProductName { get; set; }
        public string Location { get; set; }
        public string Category { get; set; }
        public double Day1 { get; set; }
        public double Day2 { get; set; }
        public double Day3 { get; set; }
        public double Day4 { get; set; }
        public double Day5 { get; set; }
        public double Day6 { get; set; }
        public double Day7 { get; set; }
        public double Day8 { get; set; }
        public double Day9 { get; set; }
        public double Day10 { get; set; }
        public double Day11 { get; set; }
        public double Day12 { get; set; }
        public double Day13 { get; set; }
        public double Day14 { get; set; }
        public double Day15 { get; set; }
        public double Day16 { get; set; }
        public double Day17 { get; set; }
        public double Day18 { get; set; }
        public double Day19 { get; set; }
        public double Day20 { get; set; }
        public double Day21 { get; set; }
        public double Day22 { get; set; }
        public double Day23 { get; set; }
        public double Day24 { get; set; }
        public double Day25 { get; set; }
        public double Day26 { get; set; }
        public double Day27 { get; set; }
        public double Day28 { get; set; }
        public double Day29 { get; set; }
        public double Day30 { get; set; }
        public double Day31 { get; set; }
    }
    /// <summary>
    /// One row per product, date and InventoryType; nothing in this class makes that combination
    /// unique, so repeated inserts for the same key add rows.
    /// </summary>
    [SQLite.Table("InventoryDaily")]
    public class InventoryDailyModel : BaseModel
    {
        [SQLite.NotNull]
        public string InventoryDate { get; set; }
        [SQLite.NotNull]
        public int ProductID { get; set; }
        [SQLite.NotNull]
        public string InventoryType { get; set; }
        /// <summary>
        /// Defaults to 0 so a row created without a quantity still holds a number.
        /// </summary>
        public double InventoryQty { get; set; } = 0;

    }
    /// <summary>
    /// Flattened view of a product joined with its current stock.
    /// </summary>
    public class InventoryDto
    {
        public int ProductID { get; set; }
        public string Barcode { get; set; }
        public string ProductName { get; set; }
        public string Location { get; set; }
        public string Category { get; set; }
        public double InventoryQty { get; set; }
    }
    /// <summary>
    /// Current stock per product: the unique index on ProductID allows one row per product, so
    /// inserting a second row for the same product fails with a constraint error instead of adding
    /// a row.
    /// </summary>
    [SQLite.Table("Inventory")]
    public class InventoryModel : BaseModel
    {
        [SQLite.Indexed("uidx_inventory_productid", 1, Unique = true)]
        [SQLite.NotNull]
        public int ProductID { get; set; }
        [SQLite.NotNull]
        public double InventoryQty { get; set; } = 0;
    }
    /// <summary>
    /// A language choice with a name to show and a short code.
    /// </summary>
    public class LanguageModel
    {
        public string DisplayName { get; set; }

        public string ShortName { get; set; }
    }
    /// <summary>
    /// Order header for lists; only Comment and ItemCount notify bound views when they change.
    /// </summary>
    public class OrderDto : BindableObject
    {
        public int ID { get; set; }
        public string OrderDate { get; set; }
        public string ConfirmDate { get; set; }
        public string OrderType { get; set; }

        public int PartnerID { get; set; }
        /// <summary>
        /// Backing store for Comment, declared as a private auto-property instead of a field.
        /// </summary>
        private string _comment { get; set; }

        public string Comment
        {
            get
            {
                return _comment;
            }
            set
            {
                // Skipping equal values keeps PropertyChanged from firing when a binding writes
                // back the same text.
                if (_comment == value)
                {
                    return;
                }
                _comment = value;
                OnPropertyChanged();
            }
        }
        public string CreatedDate { get; set; }
        public string ModifiedDate { get; set; }
        public string OrderDateDisplay { get; set; }
        public string PartnerName { get; set; }
        public string OrderTypeName { get; set; }
        private int _itemCount { get; set; }
        public int ItemCount
        {
            get
            {
                return _itemCount;
            }
            set
            {
                if (_itemCount == value)
                {
                    return;
                }
                _itemCount = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Computed on each read, e.g. ItemCount 3 and PartnerName "North" give "(3)North"; a null
        /// PartnerName gives "(3)".
        /// </summary>
        public string DisplayName
        {
            get
            {
                return $"({ItemCount.ToString()}){PartnerName}";
            }
        }
        /// <summary>
        /// Flags are "Y"/"N" strings matching OrderModel's stored columns, not booleans.
        /// </summary>
        public string IsUsed { get; set; } = "Y";

        public string IsInspection { get; set; } = "N";

        public bool IsChecked { get; set; }

    }
    /// <summary>
    /// Order line shown in an editable list; the plus and minus commands change ConfirmQty, and
    /// QtyStatus and ButtonStatus record how the last change happened.
    /// </summary>
    public class OrderLineDto : BindableObject
    {

        #region Commands
        public System.Windows.Input.ICommand PlusButtonCommand { get; private set; }
        public System.Windows.Input.ICommand MinusButtonCommand { get; private set; }
        #endregion Commands
        /// <summary>
        /// Commands are built once per instance so each row's buttons act on that row only.
        /// </summary>
        public OrderLineDto()
        {
            PlusButtonCommand = new Command(PlusButton);
            MinusButtonCommand = new Command(MinusButton);
        }
        /// <summary>
        /// ButtonStatus is "UPDATE" only while ConfirmQty is being set; because OnPropertyChanged
        /// runs handlers synchronously, a handler can tell a button change from any other. Nothing
        /// here stops at zero, so 0 becomes -1.
        /// </summary>
        private void MinusButton()
        {
            ButtonStatus = "UPDATE";
            ConfirmQty = ConfirmQty - 1;
            ButtonStatus = string.Empty;
        }
        private void PlusButton()
        {
            ButtonStatus = "UPDATE";
            ConfirmQty = ConfirmQty + 1;
            ButtonStatus = string.Empty;
        }
        /// <summary>
        /// None of these three status strings raise PropertyChanged themselves; they are read by
        /// code reacting to OrderQty or ConfirmQty changes.
        /// </summary>
        public string QtyStatus { get; set; } = string.Empty;
        public string ButtonStatus { get; set; } = string.Empty;
        public string ScanStatus { get; set; } = string.Empty;
        public bool IsEnabled { get; set; } = true;

        public int OrderLineID { get; set; }

        public int OrderID { get; set; }

        public int ProductID { get; set; }

        public string ProductName { get; set; }
        public string Barcode { get; set; }
        public string Location { get; set; }
        public double Cost { get; set; }

        public double Price { get; set; }

        public string CreateDate { get; set; }

        public string ModifiedDate { get; set; }

        private int orderQty;

        /// <summary>
        /// Setting OrderQty always rewrites QtyStatus: e.g. 5 to 6 gives "UPDATE" and raises
        /// PropertyChanged, 5 to 5 clears it to empty with no event, and 0 to 0 gives "UPDATE" with
        /// no event.
        /// </summary>
        public int OrderQty
        {
            get
            {
                return orderQty;
            }
            set
            {
                if (orderQty == value)
                {
                    QtyStatus = string.Empty;
                    // An unchanged zero still counts as an update, so a line left at 0 keeps its
                    // "UPDATE" status.
                    if (orderQty == 0)
                        QtyStatus = "UPDATE";
                    return;
                }
                orderQty = value;
                QtyStatus = "UPDATE";

                OnPropertyChanged();
            }
        }

        private int confirmQty;
        /// <summary>
        /// Same rule as OrderQty: a real change marks "UPDATE" and notifies, an unchanged non-zero
        /// value clears QtyStatus, an unchanged 0 marks "UPDATE".
        /// </summary>
        public int ConfirmQty
        {
            get
            {
                return confirmQty;
            }
            set
            {
                if (confirmQty == value)
                {
                    QtyStatus = string.Empty;
                    if (confirmQty == 0)
                        QtyStatus = "UPDATE";
                    return;
                }
                confirmQty = value;
                QtyStatus = "UPDATE";
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Plain property without notification; views bound to it see only its value at binding
        /// time or on a full refresh.
        /// </summary>
        public int InventoryQty { get; set; } = 0;
        public bool IsChecked { get; set; }
    }

    /// <summary>
    /// Stored line of an order, linked to OrderModel and ProductModel through OrderID and
    /// ProductID.
    /// </summary>
    [SQLite.Table("OrderLine")]
    public class OrderLineModel : BaseModel
    {
        [SQLite.NotNull]
        public int OrderID { get; set; }
        [SQLite.NotNull]
        public int ProductID { get; set; }
        /// <summary>
        /// Quantities are whole numbers here while stock tables use doubles.
        /// </summary>
        [SQLite.NotNull]
        public int OrderQty { get; set; } = 0;
        [SQLite.NotNull]
        public int ConfirmQty { get; set; } = 0;
        [SQLite.NotNull]
        public double Cost { get; set; }
        [SQLite.NotNull]
        public double Price { get; set; }

        public string CreateDate { get; set; }

        public string ModifiedDate { get; set; }

        /// <summary>
        /// "Y"/"N" text flag; NotNull with a default, so an insert without it still stores "Y".
        /// </summary>
        [SQLite.NotNull]
        public string IsUsed { get; set; } = "Y";

    }
    /// <summary>
    /// Order header row; OrderDate, OrderType and PartnerID are required, ConfirmDate may stay
    /// null.
    /// </summary>
    [SQLite.Table("Order")]
    public class OrderModel : BaseModel
    {
        [SQLite.NotNull]
        public string OrderDate { get; set; }
        public string ConfirmDate { get; set; }
        [SQLite.NotNull]
        public string OrderType { get; set; }
        [SQLite.NotNull]
        public int PartnerID { get; set; }
        public string Comment { get; set; }
        public string CreatedDate { get; set; }
        public string ModifiedDate { get; set; }
        [SQLite.NotNull]
        public string IsUsed { get; set; } = "Y";
        /// <summary>
        /// Defaults to "N" so a new order is stored with that flag unless set.
        /// </summary>
        [SQLite.NotNull]
        public string IsInspection { get; set; } = "N";
    }
    /// <summary>
    /// Partner row for display; only PartnerName notifies, so edits to other fields reach bound
    /// views only on a full refresh.
    /// </summary>
    public class PartnerDto : BindableObject
    {
        public int ID { get; set; }
        public string PartnerType { get; set; }
        private string _partnerName { get; set; }
        public string PartnerTypeName { get; set; }
        public string PartnerName
        {
            get
            {
                return _partnerName;
            }
            set
            {
                if (_partnerName == value)
                {
                    return;
                }
                _partnerName = value;
                OnPropertyChanged();
            }
        }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Comment { get; set; }
        public string CreatedDate { get; set; }
        public string ModifiedDate { get; set; }
        public string IsUsed { get; set; } = "Y";
    }
    /// <summary>
    /// Partner table row.
    /// </summary>
    [SQLite.Table("Partner")]
    public class PartnerModel : BaseModel
    {
        /// <summary>
        /// "S" for a supplier, "C" for a customer.
        /// </summary>
        [SQLite.NotNull]
        public string PartnerType { get; set; }
        [SQLite.NotNull]
        public string PartnerName { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        [SQLite.NotNull]
        public string IsUsed { get; set; } = "Y";
        public string Comment { get; set; }
        public string CreatedDate { get; set; }
        public string ModifiedDate { get; set; }
    }
    /// <summary>
    /// Carries the Product table columns. Barcode raises PropertyChanged because a scan sets it
    /// while the product page shows it; ProductName, Location and Category raise it because the
    /// edit page saves them on the list's own row, which shows them.
    /// </summary>
    public class ProductDto : BindableObject
    {
        public int ID { get; set; }
        private string _productName;
        public string ProductName
        {
            get
            {
                return _productName;
            }
            set
            {
                if (_productName == value)
                {
                    return;
                }
                _productName = value;
                OnPropertyChanged();
            }
        }
        private string _barcode;
        public string Barcode
        {
            get
            {
                return _barcode;
            }
            set
            {
                if (_barcode == value)
                {
                    return;
                }
                _barcode = value;
                OnPropertyChanged();
            }
        }
        private string _location;
        public string Location
        {
            get
            {
                return _location;
            }
            set
            {
                if (_location == value)
                {
                    return;
                }
                _location = value;
                OnPropertyChanged();
            }
        }
        private string _category;
        public string Category
        {
            get
            {
                return _category;
            }
            set
            {
                if (_category == value)
                {
                    return;
                }
                _category = value;
                OnPropertyChanged();
            }
        }
        public double Cost { get; set; }
        public double Price { get; set; }
        public string Comment { get; set; }
        public string IsUsed { get; set; } = "Y";
        public string CreatedDate { get; set; }
        public string ModifiedDate { get; set; }
    }
    [SQLite.Table("Product")]
    public class ProductModel : BaseModel
    {
        [SQLite.NotNull]
        public string ProductName { get; set; }
        /// <summary>
        /// The unique index allows one product per barcode, so inserting or updating to a barcode
        /// already held by another row fails with a constraint error.
        /// </summary>
        [SQLite.NotNull]
        [SQLite.Indexed("uidx_product_barcode", 1, Unique = true)]
        public string Barcode { get; set; }
        /// <summary>
        /// NotNull with an empty-string default, so a product saved without a location still passes
        /// the constraint.
        /// </summary>
        [SQLite.NotNull]
        public string Location { get; set; } = "";
        public double Cost { get; set; } = 0;
        public double Price { get; set; } = 0;
        /// <summary>
        /// Same empty-string default as Location for the NotNull constraint.
        /// </summary>
        [SQLite.NotNull]
        public string Category { get; set; } = "";
        public string Comment { get; set; }
        public string CreatedDate { get; set; }
        public string ModifiedDate { get; set; }
        [SQLite.NotNull]
        public string IsUsed { get; set; } = "Y";
    }
    /// <summary>
    /// Scanner state for the UI: a status text and whether the camera view should be hidden.
    /// </summary>
    public class ScannerStatusModel
    {
        public string Status { get; set; }
        public bool IsCameraViewHide { get; set; }
    }
    /// <summary>
    /// Connection state of an external scanner.
    /// </summary>
    public enum ScannerStatus
    {
        Connected,
        Disconnected
    }
    /// <summary>
    /// In the settings page's resolution picker order.
    /// </summary>
    public enum VideoResolution
    {
        /// <summary>
        /// Members keep default numbering from 0, so reordering them changes which value each
        /// picker position gives.
        /// </summary>
        Default,
        Res480p,
        Res720p,
        Resp1080
    }
}
