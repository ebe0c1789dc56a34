using Xamarin.Forms;

namespace VisionInventory.Controls
{
    /// <summary>
    /// A column header. A tap runs its binding context's SortedCommand with the header itself,
    /// which carries the field to sort by and the order it was last sorted in.
    /// </summary>
    public class DataGridHeader : Label
    {
        public static readonly BindableProperty SortingEnabledProperty =
            BindableProperty.Create(nameof(SortingEnabled), typeof(bool), typeof(DataGridHeader), false);

        public string FieldName { get; set; }

        public bool SortingEnabled
        {
            get { return (bool)GetValue(SortingEnabledProperty); }
            set { SetValue(SortingEnabledProperty, value); }
        }

        public SortingOrder SortFlag { get; set; } = SortingOrder.None;

        public DataGridHeader()
        {
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1, CommandParameter = this };
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "SortedCommand");
            GestureRecognizers.Add(tap);
        }
    }
}
