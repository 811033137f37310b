// Stands in for the renderer classes of Xamarin.Forms.Platform.Android that the head's renderers
// derive from: a renderer is given its element (SetElement runs OnElementChanged), and the entry
// and picker renderers make their native control (an edit box) when they first get an element.
using System;
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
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

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }

        void SetElement(VisualElement element);
    }

    /// <summary>
    /// A plain class here; in Xamarin.Forms the renderer is an Android view group that holds its
    /// native control.
    /// </summary>
    public abstract class VisualElementRenderer<TElement> : IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context)
        {
            Context = context;
        }

        protected Context Context { get; }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        /// <summary>
        /// A wrong element type throws InvalidCastException here; the library checks first and
        /// throws ArgumentException.
        /// </summary>
        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected virtual TNativeView CreateNativeControl() => null;

        /// <summary>
        /// Only stores the control; the library also adds it as the renderer's child view.
        /// </summary>
        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    public class FormsEditText : EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());
        }
    }

    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(Context context) : base(context)
        {
        }

        protected override EditText CreateNativeControl() => new EditText(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());
        }
    }
}
