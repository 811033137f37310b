// Stand-in for XamEffects: the TouchEffect.Color attached property (the touch highlight colour).
using Xamarin.Forms;

namespace XamEffects
{
    public static class TouchEffect
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(TouchEffect), Color.Default);

        public static Color GetColor(BindableObject bindable) => (Color)bindable.GetValue(ColorProperty);

        public static void SetColor(BindableObject bindable, Color value) => bindable.SetValue(ColorProperty, value);
    }
}
