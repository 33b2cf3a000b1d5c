// A small stand-in for Prism (Prism.Core, Prism.Wpf, Prism.Unity), which NuGet does not serve here, holding only the members this program uses.
using System;
using System.Collections.Generic;
using Prism.Ioc;

namespace Prism.Modularity
{
    /// <summary>A module: registers its types, then initializes once every module has registered.</summary>
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
        void OnInitialized(IContainerProvider containerProvider);
    }

    /// <summary>The module types the application loads, in the order they were added.</summary>
    public interface IModuleCatalog
    {
        IEnumerable<Type> Modules { get; }
        IModuleCatalog AddModule(Type moduleType);
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<Type> _modules = new List<Type>();

        public IEnumerable<Type> Modules => _modules;

        public IModuleCatalog AddModule(Type moduleType)
        {
            if (!typeof(IModule).IsAssignableFrom(moduleType))
                throw new ArgumentException($"{moduleType} does not implement IModule.", nameof(moduleType));
            if (!_modules.Contains(moduleType)) _modules.Add(moduleType);
            return this;
        }
    }

    public static class ModuleCatalogExtensions
    {
        public static IModuleCatalog AddModule<T>(this IModuleCatalog catalog) where T : IModule =>
            catalog.AddModule(typeof(T));
    }
}
