// Stand-in for WPF's PresentationFramework, which Mono does not have: only the MessageBox members
// that Regfun calls. A message goes to standard error as "caption: text".
using System;

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK
    }

    public enum MessageBoxImage
    {
        Error
    }

    public static class MessageBox
    {
        public static void Show(string messageBoxText, string caption)
        {
            Console.Error.WriteLine(caption + ": " + messageBoxText);
        }

        public static void Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Show(messageBoxText, caption);
        }
    }
}
