// A small stand-in for Microsoft.Xaml.Behaviors.Wpf, which NuGet does not serve here, holding only the members this program uses.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>Something that can be attached to one DependencyObject at a time.</summary>
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }
        void Attach(DependencyObject dependencyObject);
        void Detach();
    }

    /// <summary>
    /// A Freezable collection (so its items get the host element's inheritance context and their
    /// bindings see its DataContext) that attaches its items to the host element, including items
    /// added after the collection itself was attached, as the XAML parser does.
    /// </summary>
    public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject
        where T : DependencyObject, IAttachedObject
    {
        private readonly List<T> _attached = new List<T>();

        protected AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += (s, e) => Sync();
        }

        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject) return;
            if (AssociatedObject != null) throw new InvalidOperationException("The collection is already attached to another object.");
            AssociatedObject = dependencyObject;
            Sync();
        }

        public void Detach()
        {
            foreach (var item in _attached) item.Detach();
            _attached.Clear();
            AssociatedObject = null;
        }

        private void Sync()
        {
            if (AssociatedObject == null) return;
            var current = this.ToList();
            foreach (var gone in _attached.Where(i => !current.Contains(i)).ToList())
            {
                gone.Detach();
                _attached.Remove(gone);
            }
            foreach (var added in current.Where(i => !_attached.Contains(i)))
            {
                added.Attach(AssociatedObject);
                _attached.Add(added);
            }
        }

        protected override bool FreezeCore(bool isChecking) => false;
    }

    public sealed class BehaviorCollection : AttachableCollection<Behavior>
    {
        protected override Freezable CreateInstanceCore() => new BehaviorCollection();
    }

    public sealed class TriggerCollection : AttachableCollection<TriggerBase>
    {
        protected override Freezable CreateInstanceCore() => new TriggerCollection();
    }

    public sealed class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore() => new TriggerActionCollection();
    }
}
