using System;
using System.Buffers.Text;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace priteTec
{
    /// <summary>
    /// Utilities class for common helper methods used across the application.
    /// </summary>
    internal class Utils
    {
        /// <summary>
        /// Converts a Base64-encoded string into a BitmapImage.
        /// </summary>
        /// <param name="base64String">The Base64 string representing an image.</param>
        /// <returns>A BitmapImage created from the Base64 string.</returns>
        public static BitmapImage Base64ToBitmapImage(string base64String)
        {
            // Throws FormatException if the text is not valid Base64.
            byte[] bytes = Convert.FromBase64String(base64String);
            using (var stream = new MemoryStream(bytes))
            {
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.StreamSource = stream;
                // OnLoad decodes the stream during EndInit, so disposing the stream when the using
                // block ends does not affect the image.
                bmp.CacheOption = BitmapCacheOption.OnLoad; // Ensure the image is fully loaded.
                bmp.EndInit();
                bmp.Freeze(); // Optimizes for cross-thread access.
                return bmp;
            }
        }

        /// <summary>
        /// Executes an action on the UI thread.
        /// </summary>
        /// <param name="action">The action to execute on the UI thread.</param>
        /// <exception cref="InvalidOperationException">Thrown if the current application context is unavailable.</exception>
        public static void RunOnUIThread(Action action)
        {
            // Throws once Application.Current is null, for example during shutdown.
            var dispatcher = Application.Current?.Dispatcher ??
                             throw new InvalidOperationException("No current application.");

            // Off the UI thread the action is only queued. The method returns before it runs, and
            // any exception it throws surfaces on the dispatcher, not to the caller.
            if (dispatcher.CheckAccess())
            {
                // Already running on the UI thread
                action.Invoke();
            }
            else
            {
                // Direct dispatch to the UI thread
                dispatcher.BeginInvoke(action); // Asynchronous execution
            }
        }
    }
}
