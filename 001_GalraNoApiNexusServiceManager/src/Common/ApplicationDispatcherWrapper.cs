/*
 * Sends each navigation call through the WPF application's dispatcher to the wrapped navigation
 * provider, unchanged. Dispatcher.Invoke is synchronous, so the calling thread waits until the
 * page change has run on the UI thread.
 */
using GalraNo.Api.Nexus.ServiceManager.Views;
using System.Windows;

namespace GalraNo.Api.Nexus.ServiceManager.Common
{
    /// <summary>
    /// Runs navigation on the application's UI thread, for callers on background tasks such as the
    /// install provider.
    /// </summary>
    public class ApplicationDispatcherWrapper : IApplicationDispatcherWrapper
    {
        private readonly INavigationProvider _navigationProvider;

        public ApplicationDispatcherWrapper(INavigationProvider navigationProvider)
        {
            _navigationProvider = navigationProvider;
        }

        public void Load<T>() where T : class, IPage
        {
            Application.Current.Dispatcher.Invoke(() => _navigationProvider.Load<T>());
        }

        public void Back<T>() where T : class, IPage
        {
            Application.Current.Dispatcher.Invoke(() => _navigationProvider.Back<T>());
        }

        /// <summary>
        /// The lambda captures the input array and passes that same params array on to the
        /// provider.
        /// </summary>
        public void Back<T, TInput>(params TInput[] input) where T : class, IPage where TInput : class
        {
            Application.Current.Dispatcher.Invoke(() => _navigationProvider.Back<T, TInput>(input));
        }
    }
}
