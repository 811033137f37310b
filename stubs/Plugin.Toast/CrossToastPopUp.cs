// Stand-in for Toast.Plugin: a toast is written to the console, as the device shows it, and the
// last ones are kept in CrossToastPopUp.Shown for tests to read.
using System;
using System.Collections.Generic;
using Plugin.Toast.Abstractions;

namespace Plugin.Toast.Abstractions
{
    public enum ToastLength { Short, Long }

    public interface IToastPopUp
    {
        void ShowToastMessage(string message, ToastLength toastLength = ToastLength.Short);
    }
}

namespace Plugin.Toast
{
    public static class CrossToastPopUp
    {
        public static IToastPopUp Current { get; } = new ToastPopUp();

        public static List<string> Shown { get; } = new List<string>();
    }

    class ToastPopUp : IToastPopUp
    {
        public void ShowToastMessage(string message, ToastLength toastLength = ToastLength.Short)
        {
            Console.WriteLine($"[toast] {message}");
            lock (CrossToastPopUp.Shown)
            {
                CrossToastPopUp.Shown.Add(message);
                if (CrossToastPopUp.Shown.Count > 50)
                    CrossToastPopUp.Shown.RemoveAt(0);
            }
        }
    }
}
