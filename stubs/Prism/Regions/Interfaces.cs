// A small stand-in for Prism (Prism.Core, Prism.Wpf, Prism.Unity), which NuGet does not serve here, holding only the members this program uses.
using System;
using System.Collections.Generic;

namespace Prism.Regions
{
    /// <summary>The app-wide set of named regions and navigation between the views shown in them.</summary>
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        /// <summary>
        /// Shows the view registered for navigation under <paramref name="source"/> in the region;
        /// queued until the region is declared, marshalled to the UI thread.
        /// </summary>
        void RequestNavigate(string regionName, string source);
    }

    public interface IRegionCollection : IEnumerable<IRegion>
    {
        /// <summary>The region declared under the name; throws KeyNotFoundException if none is.</summary>
        IRegion this[string regionName] { get; }

        bool ContainsRegionWithName(string regionName);
    }

    /// <summary>A named place (a ContentControl) that shows one view at a time.</summary>
    public interface IRegion
    {
        string Name { get; }

        IRegionManager RegionManager { get; }

        /// <summary>The view shown now, or null.</summary>
        object ActiveView { get; }

        void RequestNavigate(string source);

        /// <summary>Empties the region: nothing is shown and no view is kept for reuse.</summary>
        void RemoveAll();
    }

    /// <summary>
    /// On a view or its view model: whether a view, once navigated away from, is kept and reused on
    /// the next navigation to its name (KeepAlive = true, the default) or dropped.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class RegionMemberLifetimeAttribute : Attribute
    {
        public bool KeepAlive { get; set; } = true;
    }
}
