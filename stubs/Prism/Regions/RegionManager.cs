// A small stand-in for Prism (Prism.Core, Prism.Wpf, Prism.Unity), which NuGet does not serve here, holding only the members this program uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Prism.Ioc;

namespace Prism.Regions
{
    /// <summary>
    /// The app-wide region manager. <c>prism:RegionManager.RegionName="X"</c> on a ContentControl
    /// declares region X there; a later declaration of the same name (a new instance of the view
    /// that holds it, or a kept view that is loaded again) replaces the earlier one. Navigation
    /// requests for a region not declared yet wait until it is.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        private static readonly DependencyProperty HostedRegionProperty = DependencyProperty.RegisterAttached(
            "HostedRegion", typeof(Region), typeof(RegionManager), new PropertyMetadata(null));

        /// <summary>The manager that region declarations go to: the last one created (the application creates one).</summary>
        private static RegionManager _current;

        private readonly IContainerExtension _container;
        private readonly object _sync = new object();
        private readonly Dictionary<string, Region> _regions = new Dictionary<string, Region>();
        private readonly Dictionary<string, List<string>> _pending = new Dictionary<string, List<string>>();

        public RegionManager(IContainerExtension container)
        {
            _container = container;
            Regions = new RegionCollection(this);
            _current = this;
        }

        public static string GetRegionName(DependencyObject obj) => (string)obj.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject obj, string value) => obj.SetValue(RegionNameProperty, value);

        public IRegionCollection Regions { get; }

        public void RequestNavigate(string regionName, string source)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => RequestNavigate(regionName, source)));
                return;
            }
            Region region;
            lock (_sync)
            {
                if (!_regions.TryGetValue(regionName, out region))
                {
                    if (!_pending.TryGetValue(regionName, out var queue)) _pending[regionName] = queue = new List<string>();
                    queue.Add(source);
                    return;
                }
            }
            region.RequestNavigate(source);
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var manager = _current;
            var name = e.NewValue as string;
            if (manager == null || string.IsNullOrEmpty(name)) return;
            if (!(d is ContentControl host))
                throw new InvalidOperationException($"RegionManager.RegionName \"{name}\" must be set on a ContentControl, not on a {d.GetType().Name}.");

            var region = new Region(name, host, manager);
            host.SetValue(HostedRegionProperty, region);
            host.Loaded += (s, args) =>
            {
                if (host.GetValue(HostedRegionProperty) == region) manager.Declare(region);
            };
            manager.Declare(region);
        }

        /// <summary>Makes the region the one under its name, then runs the requests that waited for it.</summary>
        private void Declare(Region region)
        {
            List<string> queue;
            lock (_sync)
            {
                if (_regions.TryGetValue(region.Name, out var existing) && existing == region) return;
                _regions[region.Name] = region;
                if (_pending.TryGetValue(region.Name, out queue)) _pending.Remove(region.Name);
            }
            if (queue != null)
                foreach (var source in queue) region.RequestNavigate(source);
        }

        /// <summary>Creates the view registered for navigation under the name, or null (traced) if it can't.</summary>
        internal object CreateView(string regionName, string source)
        {
            if (!_container.IsRegistered(typeof(object), source))
            {
                Trace.TraceError($"Prism: navigation of region \"{regionName}\" to \"{source}\" failed: no view is registered for navigation under that name.");
                return null;
            }
            try
            {
                return _container.Resolve(typeof(object), source);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Prism: navigation of region \"{regionName}\" to \"{source}\" failed: {ex}");
                return null;
            }
        }

        /// <summary>Forgets the regions declared inside a view that is dropped (and those inside their cached views).</summary>
        internal void RemoveRegionsInside(object view)
        {
            if (!(view is DependencyObject root)) return;
            List<Region> inside;
            lock (_sync)
            {
                inside = _regions.Values.Where(r => IsInside(r.Host, root)).ToList();
                foreach (var region in inside) _regions.Remove(region.Name);
            }
            foreach (var region in inside) region.Release();
        }

        private static bool IsInside(DependencyObject node, DependencyObject ancestor)
        {
            while (node != null)
            {
                if (node == ancestor) return true;
                node = LogicalTreeHelper.GetParent(node)
                       ?? (node is Visual || node is Visual3D ? VisualTreeHelper.GetParent(node) : null);
            }
            return false;
        }

        private sealed class RegionCollection : IRegionCollection
        {
            private readonly RegionManager _manager;

            public RegionCollection(RegionManager manager)
            {
                _manager = manager;
            }

            public IRegion this[string regionName]
            {
                get
                {
                    lock (_manager._sync)
                    {
                        if (_manager._regions.TryGetValue(regionName, out var region)) return region;
                    }
                    throw new KeyNotFoundException($"The region manager does not contain the region \"{regionName}\".");
                }
            }

            public bool ContainsRegionWithName(string regionName)
            {
                lock (_manager._sync) return _manager._regions.ContainsKey(regionName);
            }

            public IEnumerator<IRegion> GetEnumerator()
            {
                lock (_manager._sync) return _manager._regions.Values.Cast<IRegion>().ToList().GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
