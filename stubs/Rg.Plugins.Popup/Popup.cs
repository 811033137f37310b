// Stand-in for Rg.Plugins.Popup (the shared part): PopupPage and the popup stack that
// Navigation.PushPopupAsync / PopPopupAsync act on. The Android stand-in shows what is on the stack.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation : Contracts.IPopupNavigation
    {
        readonly List<PopupPage> _stack = new List<PopupPage>();

        public static Contracts.IPopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack => _stack;

        /// <summary>
        /// Ignores animate and allows a page already on the stack, which the library rejects.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            _stack.Add(page);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Popping an empty stack does nothing; the library throws.
        /// </summary>
        public Task PopAsync(bool animate = true)
        {
            if (_stack.Count > 0)
                _stack.RemoveAt(_stack.Count - 1);
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true)
            => PopupNavigation.Instance.PushAsync(page, animate);

        public static Task PopPopupAsync(this INavigation sender, bool animate = true)
            => PopupNavigation.Instance.PopAsync(animate);
    }
}
