// A small stand-in for Prism (Prism.Core, Prism.Wpf, Prism.Unity), which NuGet does not serve here, holding only the members this program uses.
using System;

namespace Prism.Ioc
{
    /// <summary>Resolves types from the application's container.</summary>
    public interface IContainerProvider
    {
        object Resolve(Type type);
        object Resolve(Type type, string name);
    }

    /// <summary>Registers types in the application's container.</summary>
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry Register(Type from, Type to);
        IContainerRegistry Register(Type from, Type to, string name);
        bool IsRegistered(Type type);
        bool IsRegistered(Type type, string name);
    }

    /// <summary>Both sides of the container, as the application holds it.</summary>
    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }

    public static class IContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));

        public static T Resolve<T>(this IContainerProvider provider, string name) => (T)provider.Resolve(typeof(T), name);
    }

    public static class IContainerRegistryExtensions
    {
        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance) =>
            registry.RegisterInstance(typeof(T), instance);

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry) =>
            registry.RegisterSingleton(typeof(T), typeof(T));

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom =>
            registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry Register<T>(this IContainerRegistry registry) =>
            registry.Register(typeof(T), typeof(T));

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom =>
            registry.Register(typeof(TFrom), typeof(TTo));

        public static bool IsRegistered<T>(this IContainerRegistry registry) => registry.IsRegistered(typeof(T));

        /// <summary>
        /// Makes the view navigable: <c>RequestNavigate(region, name)</c> then creates a new
        /// <typeparamref name="TView"/> (name defaults to the view's class name).
        /// </summary>
        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null) =>
            registry.RegisterForNavigation(typeof(TView), name ?? typeof(TView).Name);

        /// <summary>As <see cref="RegisterForNavigation{TView}"/>, with the view model the view is auto-wired to.</summary>
        public static IContainerRegistry RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry, string name = null)
        {
            Prism.Mvvm.ViewModelLocationProvider.Register(typeof(TView).ToString(), typeof(TViewModel));
            return registry.RegisterForNavigation(typeof(TView), name ?? typeof(TView).Name);
        }

        public static IContainerRegistry RegisterForNavigation(this IContainerRegistry registry, Type viewType, string name) =>
            registry.Register(typeof(object), viewType, name);
    }
}
