// Stand-in for Xamarin.FFImageLoading.Forms (the shared part): CachedImage is a plain Forms Image
// with the cache and placeholder properties and the load events the app wires; the device side
// (the renderer that downloads) is not rebuilt.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Cache
{
    public enum CacheType { Memory, Disk, All, None }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty CacheTypeProperty =
            BindableProperty.Create(nameof(CacheType), typeof(Cache.CacheType?), typeof(CachedImage));

        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));

        public Cache.CacheType? CacheType
        {
            get => (Cache.CacheType?)GetValue(CacheTypeProperty);
            set => SetValue(CacheTypeProperty, value);
        }

        public ImageSource LoadingPlaceholder
        {
            get => (ImageSource)GetValue(LoadingPlaceholderProperty);
            set => SetValue(LoadingPlaceholderProperty, value);
        }

        public event EventHandler<CachedImageEvents.FinishEventArgs> Finish;

        public event EventHandler<CachedImageEvents.DownloadStartedEventArgs> DownloadStarted;
    }

    public static class CachedImageEvents
    {
        public class FinishEventArgs : EventArgs
        {
        }

        public class DownloadStartedEventArgs : EventArgs
        {
        }
    }
}
