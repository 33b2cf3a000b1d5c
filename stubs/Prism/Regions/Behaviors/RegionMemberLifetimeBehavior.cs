// A small stand-in for Prism (Prism.Core, Prism.Wpf, Prism.Unity), which NuGet does not serve here, holding only the members this program uses.
using System.Reflection;
using System.Windows;

namespace Prism.Regions.Behaviors
{
    /// <summary>Reads <see cref="RegionMemberLifetimeAttribute"/> from a view or its DataContext.</summary>
    public static class RegionMemberLifetimeBehavior
    {
        public static bool ShouldKeepAlive(object view)
        {
            var attribute = view?.GetType().GetCustomAttribute<RegionMemberLifetimeAttribute>(true);
            if (attribute == null && view is FrameworkElement element && element.DataContext != null)
                attribute = element.DataContext.GetType().GetCustomAttribute<RegionMemberLifetimeAttribute>(true);
            return attribute?.KeepAlive ?? true;
        }
    }
}
