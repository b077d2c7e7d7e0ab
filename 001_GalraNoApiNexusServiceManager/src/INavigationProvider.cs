using GalraNo.Api.Nexus.ServiceManager.Views;

namespace GalraNo.Api.Nexus.ServiceManager
{
    /// <summary>
    /// Provides actions for navigating user through application views
    /// </summary>
    public interface INavigationProvider
    {
        /// <summary>
        /// Back pops to the previous page; Load pushes a new page. The TInput overloads pass
        /// arguments to the target page.
        /// </summary>
        void Back();
        void Back<T, TInput>(params TInput[] input) where T : class, IPage where TInput : class;
        void Load<T>() where T : class, IPage;
        void Load<TPage, TInput>(params TInput[] input) where TPage : class, IPage where TInput : class;

        /// <summary>
        /// Event triggered when page is changed
        /// </summary>
        event ViewChangedEventHandler ViewChanged;

        void Back<T>() where T : class, IPage;
    }
}
