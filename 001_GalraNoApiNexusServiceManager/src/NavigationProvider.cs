/*
 * Keeps one cached page per page type, a history of page names, and a ViewChanged event that hands
 * the current page to listeners. Load pushes a page, Back pops to the previous one, and Back<T>
 * jumps to a page by cutting the history after it. Pages are built lazily from the container as
 * named IPage instances on the UI dispatcher. After each move, a view model that implements
 * IViewModelInitializer<> is initialized through reflection, and then ViewChanged is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Views;
using StructureMap;

namespace GalraNo.Api.Nexus.ServiceManager
{
    /// <summary>
    /// Carries the page that has just become current.
    /// </summary>
    public class ViewChangedEventArgs
    {
        public IPage View { get; set; }
    }

    public class NavigationProvider : INavigationProvider
    {
        public event ViewChangedEventHandler ViewChanged;
        private readonly IContainer _container;
        /// <summary>
        /// Page type names, oldest first; the last entry is the current page, and each name is a
        /// key into _pages.
        /// </summary>
        private readonly List<string> _history;
        /// <summary>
        /// One instance per page type name, created on first use and reused on later visits, so a
        /// page keeps its state between visits.
        /// </summary>
        private readonly Dictionary<string, IPage> _pages;

        public NavigationProvider(IContainer container)
        {
            _container = container;
            _pages = new Dictionary<string, IPage>();
            _history = new List<string>();
        }

        public void Back()
        {
            // With one page or none in the history there is nothing to go back to.
            if (_history.Count <= 1)
            {
                return;
            }

            _history.RemoveAt(_history.Count - 1);
            var pageName = _history.Last();
            // Every name in the history was added to _pages by Load or Back<T, TInput>, so this
            // lookup does not miss.
            if (_pages[pageName].DataContext != null)
            {
                var model = _pages[pageName].DataContext;
                var initializer = model.GetType().GetInterfaces().Where(it => it.IsGenericType && it.GetGenericTypeDefinition() == typeof(Views.Model.IViewModelInitializer<>)).FirstOrDefault();
                if (initializer != default)
                {
                    // Initialize receives an empty array of the initializer's type argument, e.g.
                    // string[0] for IViewModelInitializer<string>, rather than null.
                    initializer.GetMethod("Initialize")?.Invoke(model, new object[] { Array.CreateInstance(initializer.GetGenericArguments().First(), 0) });
                }
            }

            if (ViewChanged != null)
            {
                var args = new ViewChangedEventArgs { View = _pages[pageName] };
                ViewChanged(this, args);
            }
        }

        public void Back<T>() where T : class, IPage
        {
            // The null reaches Back<T, TInput> as a null params array, so Initialize receives null
            // rather than an empty array.
            Back<T, object>(null);
        }

        public void Back<T, TInput>(params TInput[] input) where T : class, IPage where TInput : class
        {
            var pageName = typeof(T).Name;
            if (!_pages.ContainsKey(pageName))
            {
                // A page not shown before (Operation, when the install provider returns to it after
                // a new environment's installation) is built as Load builds it.
                _pages.Add(pageName, Application.Current.Dispatcher.Invoke(() => _container.GetInstance<IPage>(pageName)));
            }

            // Returning to the page already shown neither reinitializes it nor raises ViewChanged.
            if (_history.LastOrDefault() == pageName)
            {
                return;
            }

            // Drops every entry after the first occurrence of the page, e.g. going back to B from
            // [A, B, C, D] leaves [A, B]. A page that is not in the history is added to it.
            var index = _history.IndexOf(pageName);
            if (index < 0)
            {
                _history.Add(pageName);
            }
            else
            {
                _history.RemoveRange(index + 1, (_history.Count - 1) - index);
            }

            var model = _pages[pageName].DataContext;
            if (model != null)
            {
                // Unlike Load, the first initializer interface is taken without matching its type
                // argument against TInput.
                var initializer = model.GetType().GetInterfaces().FirstOrDefault(it => it.IsGenericType && (it.GetGenericTypeDefinition() == typeof(Views.Model.IViewModelInitializer<>)));
                var initMethod = initializer?.GetMethod("Initialize");
                initMethod?.Invoke(model, new object[] { input });
            }

            if (ViewChanged != null)
            {
                var args = new ViewChangedEventArgs { View = _pages[pageName] };
                ViewChanged(this, args);
            }
        }

        public void Load<TPage, TInput>(params TInput[] input) where TPage : class, IPage where TInput : class
        {
            var pageName = typeof(TPage).Name;
            if (!_pages.ContainsKey(pageName))
            {
                // Built through the dispatcher, so a call from another thread still creates the
                // WPF page on the UI thread.
                var instance = Application.Current.Dispatcher.Invoke(() => _container.GetInstance<IPage>(pageName));

                if (instance == null)
                {
                    throw new InvalidOperationException($"The page '{pageName}' doesn't exist.");
                }

                _pages.Add(pageName, instance);
            }

            // Loading the current page again does nothing, which also keeps the history free of
            // adjacent duplicates.
            if (_history.LastOrDefault() == pageName)
            {
                return;
            }

            // The page is pushed before initialization, so an exception below leaves it in both
            // the history and the cache.
            _history.Add(pageName);

            // DataContext belongs to the UI object, so it is read through the dispatcher as well.
            var model = Application.Current.Dispatcher.Invoke(() => _pages[pageName].DataContext);
            if (model != null)
            {
                var initializers = model.GetType().GetInterfaces().Where(it => it.IsGenericType && it.GetGenericTypeDefinition() == typeof(Views.Model.IViewModelInitializer<>));
                if (input != null)
                {
                    // The initializer is picked by the runtime element type of the array; e.g.
                    // Load<P, string>("x") passes a string[] and matches
                    // IViewModelInitializer<string>.
                    var initializer = initializers.FirstOrDefault(it => it.GetGenericArguments().FirstOrDefault() == input.GetType().GetElementType());
                    if (initializer != default)
                    {
                        var initMethod = initializer.GetMethod("Initialize");
                        initMethod?.Invoke(model, new object[] { input });
                    }
                    else
                    {
                        throw new Exception($"Implementation of IViewModelInitializer<{input}> was not found.");
                    }
                }
                else
                {
                    var initializer = initializers.FirstOrDefault();
                    if (initializer != default)
                    {
                        // The no-input path initializes with an empty array of the first
                        // initializer's type argument.
                        initializer.GetMethod("Initialize")?.Invoke(model, new object[] { Array.CreateInstance(initializer.GetGenericArguments().First(), 0) });
                    }
                }
            }

            if (ViewChanged != null)
            {
                var args = new ViewChangedEventArgs { View = _pages[pageName] };
                ViewChanged(this, args);
            }
        }

        public void Load<T>() where T : class, IPage
        {
            // The null array takes the no-input branch, so the page's first initializer, if any,
            // gets an empty array.
            Load<T, object>(null);
        }
    }
}
