using System.Collections.Generic;
using System.Linq;

namespace VisionInventory.Controls
{
    public enum SortingOrder
    {
        None,
        Ascendant,
        Descendant
    }

    public static class SortData
    {
        /// <summary>
        /// Sorts the list by the value of the property named fieldName. None leaves it as it is.
        /// </summary>
        public static void SortList<T>(ref List<T> list, SortingOrder sortingOrder, string fieldName)
        {
            var property = typeof(T).GetProperty(fieldName);
            if (property == null || sortingOrder == SortingOrder.None)
                return;

            list = sortingOrder == SortingOrder.Ascendant
                ? list.OrderBy(i => property.GetValue(i)).ToList()
                : list.OrderByDescending(i => property.GetValue(i)).ToList();
        }
    }
}
