// Headless stand-in for Xamarin.Forms.Platform.Android: the activity that loads the application,
// the navigation a phone does (pages appear and disappear as they are pushed and popped, and are
// platform-enabled as they appear), renderers created for the elements of a shown page that have
// one exported, the rows a collection view shows (its item template made for each item, as its
// renderer does for the rows on screen), and the user's answer to alerts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Content;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.ViewGroup, IVisualElementRenderer
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }
    }

    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        /// <summary>
        /// How the user answers an alert that offers a cancel button: true taps accept.
        /// </summary>
        public static bool AcceptAlerts { get; set; } = true;

        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context);
            renderer.SetElement(element);
            renderers.AddOrUpdate(element, renderer);
            return renderer;
        }

        public static IVisualElementRenderer GetRenderer(VisualElement element) =>
            renderers.TryGetValue(element, out var renderer) ? renderer : null;

        internal static void Show(Page page, Context context)
        {
            foreach (var element in Descendants(page).OfType<VisualElement>().ToList())
            {
                element.IsPlatformEnabled = true;
                if (element is ItemsView itemsView)
                    ShowRows(itemsView);
                // Here only elements with an exported renderer get a renderer, so the built-in
                // controls get none. On Android, every visual element of a shown page is given a
                // renderer, and the built-in views get default renderers.
                if (GetRenderer(element) == null && Registrar.Registered.GetHandlerType(element.GetType()) != null)
                    CreateRendererWithContext(element, context);
            }
            page.SendAppearing();
        }

        internal static void Hide(Page page, bool removed)
        {
            page.SendDisappearing();
            if (!removed)
                return;
            foreach (var element in Descendants(page).OfType<VisualElement>())
            {
                if (GetRenderer(element) is IDisposable renderer)
                {
                    renderer.Dispose();
                    renderers.Remove(element);
                }
            }
        }

        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> rows = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        /// <summary>
        /// Keeps one row view per item of the items view, made from its item template and bound
        /// to the item, following the changes of its items.
        /// </summary>
        static void ShowRows(ItemsView itemsView)
        {
            if (rows.TryGetValue(itemsView, out _))
                return;
            var shown = new Dictionary<object, View>(ReferenceEqualityComparer.Instance);
            rows.Add(itemsView, shown);
            INotifyCollectionChanged source = null;
            NotifyCollectionChangedEventHandler changed = (sender, e) => SyncRows(itemsView, shown);
            void Attach()
            {
                if (source != null)
                    source.CollectionChanged -= changed;
                source = itemsView.ItemsSource as INotifyCollectionChanged;
                if (source != null)
                    source.CollectionChanged += changed;
                SyncRows(itemsView, shown);
            }
            itemsView.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == ItemsView.ItemsSourceProperty.PropertyName || e.PropertyName == ItemsView.ItemTemplateProperty.PropertyName)
                    Attach();
            };
            Attach();
        }

        static void SyncRows(ItemsView itemsView, Dictionary<object, View> shown)
        {
            var items = itemsView.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            foreach (var gone in shown.Keys.Except(items, ReferenceEqualityComparer.Instance).ToList())
            {
                itemsView.RemoveLogicalChild(shown[gone]);
                shown.Remove(gone);
            }
            if (itemsView.ItemTemplate == null)
                return;
            // A row is made for every item, not only for the items on screen, and rows are never
            // recycled. The Android collection view renderer binds templated rows only for the
            // items its list shows, and it reuses them as the list scrolls.
            foreach (var item in items.Where(i => !shown.ContainsKey(i)))
            {
                var template = itemsView.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, itemsView) : itemsView.ItemTemplate;
                var view = (View)template.CreateContent();
                view.BindingContext = item;
                shown[item] = view;
                itemsView.AddLogicalChild(view);
            }
        }

        static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application)
        {
            Application.SetCurrentApplication(application);
            if (application.MainPage is NavigationPage navigationPage)
            {
                var controller = (INavigationPageController)navigationPage;
                controller.PushRequested += (sender, e) =>
                {
                    var stack = navigationPage.Navigation.NavigationStack;
                    if (stack.Count > 1)
                        Platform.Hide(stack[stack.Count - 2], false);
                    Platform.Show(e.Page, this);
                };
                controller.PopRequested += (sender, e) =>
                {
                    var stack = navigationPage.Navigation.NavigationStack;
                    Platform.Hide(e.Page, true);
                    if (stack.Count > 1)
                        Platform.Show(stack[stack.Count - 2], this);
                };
            }
            application.MainPage.IsPlatformEnabled = true;
            Platform.Show(application.MainPage, this);
            application.SendStart();
        }
    }
}
