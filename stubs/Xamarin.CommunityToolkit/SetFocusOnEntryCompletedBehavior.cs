// Stand-in for Xamarin.CommunityToolkit's SetFocusOnEntryCompletedBehavior: when an entry is
// completed, focus moves to the element set as its NextElement.
using System;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors
{
    public static class SetFocusOnEntryCompletedBehavior
    {
        public static readonly BindableProperty NextElementProperty =
            BindableProperty.CreateAttached("NextElement", typeof(VisualElement), typeof(SetFocusOnEntryCompletedBehavior), null,
                propertyChanged: OnNextElementChanged);

        public static VisualElement GetNextElement(BindableObject view) => (VisualElement)view.GetValue(NextElementProperty);

        public static void SetNextElement(BindableObject view, VisualElement value) => view.SetValue(NextElementProperty, value);

        static void OnNextElementChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is Entry entry)
            {
                entry.Completed -= OnCompleted;
                if (newValue != null)
                    entry.Completed += OnCompleted;
            }
        }

        static void OnCompleted(object sender, EventArgs e) => GetNextElement((BindableObject)sender)?.Focus();
    }
}
