/*
 * An Entry subtype that adds no members of its own.
 */
using Xamarin.Forms;

namespace VisionInventory.Controls
{
    public class ExtendedEntry : Entry
    {
    }
}
