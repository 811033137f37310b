/*
 * Renders every CustomEntry on Android as a borderless field. Once the native control exists, its
 * default background is replaced by a transparent drawable, its hint text turns white and its
 * padding drops to zero.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Vallaza.Controls.CustomEntry), typeof(Vallaza.Droid.CustomEntryRenderer))]

namespace Vallaza.Droid
{
    class CustomEntryRenderer : EntryRenderer
    {
        public CustomEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // The native view is styled only after the base call has had the chance to create it.
            if (Control != null)
            {
                GradientDrawable gd = new GradientDrawable();
                gd.SetColor((int)Android.Graphics.Color.Transparent);
                Control.SetBackgroundDrawable(gd);
                Control.SetHintTextColor(ColorStateList.ValueOf(Android.Graphics.Color.White));
                Control.SetPadding(0, 0, 0, 0);
            }
        }
    }
}
