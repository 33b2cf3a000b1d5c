// A small stand-in for Prism (Prism.Core, Prism.Wpf, Prism.Unity), which NuGet does not serve here, holding only the members this program uses.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Prism.Regions.Behaviors;

namespace Prism.Regions
{
    /// <summary>
    /// A region shown by one ContentControl. Navigating replaces the control's Content; the view
    /// that leaves is cached by name when <see cref="RegionMemberLifetimeBehavior.ShouldKeepAlive"/>
    /// says so, else dropped together with the regions declared inside it.
    /// </summary>
    internal sealed class Region : IRegion
    {
        private readonly RegionManager _manager;
        private readonly Dictionary<string, object> _keptViews = new Dictionary<string, object>();
        private string _activeName;

        public Region(string name, ContentControl host, RegionManager manager)
        {
            Name = name;
            Host = host;
            _manager = manager;
        }

        public string Name { get; }

        public ContentControl Host { get; }

        public IRegionManager RegionManager => _manager;

        public object ActiveView { get; private set; }

        public void RequestNavigate(string source)
        {
            if (!Host.Dispatcher.CheckAccess())
            {
                Host.Dispatcher.BeginInvoke(new Action(() => RequestNavigate(source)));
                return;
            }
            if (ActiveView != null && _activeName == source) return;

            // The leaving view goes first, so regions declared inside a dropped view are gone
            // before the new view (and its view model) is created.
            var leaving = ActiveView;
            var leavingName = _activeName;
            ActiveView = null;
            _activeName = null;
            if (leaving != null)
            {
                if (RegionMemberLifetimeBehavior.ShouldKeepAlive(leaving)) _keptViews[leavingName] = leaving;
                else _manager.RemoveRegionsInside(leaving);
            }

            if (_keptViews.TryGetValue(source, out var view)) _keptViews.Remove(source);
            else view = _manager.CreateView(Name, source);

            if (view != null)
            {
                ActiveView = view;
                _activeName = source;
            }
            Host.Content = view;
        }

        public void RemoveAll()
        {
            if (!Host.Dispatcher.CheckAccess())
            {
                Host.Dispatcher.BeginInvoke(new Action(RemoveAll));
                return;
            }
            var leaving = ActiveView;
            ActiveView = null;
            _activeName = null;
            Host.Content = null;
            if (leaving != null) _manager.RemoveRegionsInside(leaving);
            Release();
        }

        /// <summary>Drops the cached views and the regions declared inside them.</summary>
        internal void Release()
        {
            var kept = new List<object>(_keptViews.Values);
            _keptViews.Clear();
            foreach (var view in kept) _manager.RemoveRegionsInside(view);
        }
    }
}
