using GalraNo.Api.Nexus.ServiceManager.Views;
using System.Windows;

namespace GalraNo.Api.Nexus.ServiceManager.Common
{
    /// <summary>
    /// Wrapper for abstracting dispatching actions to main executing thread
    /// </summary>
    public interface IApplicationDispatcherWrapper
    {
        /// <summary>
        /// Load a new window
        /// </summary>
        /// <typeparam name="T">Window type</typeparam>
        void Load<T>() where T : class, IPage;

        /// <summary>
        /// Handle going back a window
        /// </summary>
        /// <typeparam name="T">Window type</typeparam>
        void Back<T>() where T : class, IPage;

        /// <summary>
        /// Handle going back a window with parameter input
        /// </summary>
        /// <typeparam name="T">Window type</typeparam>
        /// <typeparam name="TInput">Window parameter type</typeparam>
        /// <param name="input">Window parameter</param>
        void Back<T, TInput>(params TInput[] input) where T : class, IPage where TInput : class;
    }
}
