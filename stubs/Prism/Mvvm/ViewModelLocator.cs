// A small stand-in for Prism (Prism.Core, Prism.Wpf, Prism.Unity), which NuGet does not serve here, holding only the members this program uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Prism.Mvvm
{
    /// <summary>
    /// <c>ViewModelLocator.AutoWireViewModel="True"</c> on a view sets its DataContext to its view
    /// model, resolved from the application's container.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), new PropertyMetadata(false, OnAutoWireViewModelChanged));

        public static bool GetAutoWireViewModel(DependencyObject obj) => (bool)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue || DesignerProperties.GetIsInDesignMode(d)) return;
            ViewModelLocationProvider.AutoWireViewModelChanged(d, (view, viewModel) =>
            {
                if (view is FrameworkElement element) element.DataContext = viewModel;
                else if (view is FrameworkContentElement contentElement) contentElement.DataContext = viewModel;
            });
        }
    }

    /// <summary>
    /// Finds and creates a view's view model. By default the view model of <c>N.Views.X</c> is
    /// <c>N.ViewModels.XViewModel</c> (<c>XViewModel</c> for a view named <c>XView</c>) in the
    /// view's assembly, created by the factory that the application sets (its container).
    /// </summary>
    public static class ViewModelLocationProvider
    {
        private static readonly Dictionary<string, Type> Registered = new Dictionary<string, Type>();
        private static Func<Type, object> _factory = Activator.CreateInstance;
        private static Func<Type, Type> _resolver = DefaultViewTypeToViewModelType;

        public static void SetDefaultViewModelFactory(Func<Type, object> factory) => _factory = factory;

        public static void SetDefaultViewTypeToViewModelTypeResolver(Func<Type, Type> resolver) => _resolver = resolver;

        public static void Register(string viewTypeName, Type viewModelType)
        {
            lock (Registered) Registered[viewTypeName] = viewModelType;
        }

        public static void Register<TView, TViewModel>() => Register(typeof(TView).ToString(), typeof(TViewModel));

        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContextCallback)
        {
            var viewType = view.GetType();
            Type viewModelType;
            lock (Registered) Registered.TryGetValue(viewType.ToString(), out viewModelType);
            viewModelType ??= _resolver(viewType);
            if (viewModelType == null)
            {
                System.Diagnostics.Trace.TraceWarning($"Prism: no view model found for the view {viewType}; its DataContext is left as it is.");
                return;
            }
            setDataContextCallback(view, _factory(viewModelType));
        }

        private static Type DefaultViewTypeToViewModelType(Type viewType)
        {
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View", StringComparison.Ordinal) ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(name);
        }
    }
}
