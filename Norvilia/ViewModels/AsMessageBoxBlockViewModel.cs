/*
 * Drives the message box host view. It mirrors the shared model's visibility flag both ways, fills
 * the "MessageBoxContentArea" region with the simple message view once the view loads, and offers
 * a command that hides the box by clearing that flag. Disposing it ends the model link and
 * completes both commands, since all three are collected in one CompositeDisposable.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using Norvilia.Models;
using Norvilia.ViewModels;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Clipboard = System.Windows.Clipboard;

namespace Norvilia.ViewModels {
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsMessageBoxBlockViewModel : BindableBase, IDisposable {
        readonly IRegionManager _regionManager;

        readonly MainPageMessageBoxModel _messageBoxModel;

        readonly CompositeDisposable _disposables = new CompositeDisposable();

        public AsMessageBoxBlockViewModel(IRegionManager rm, MainPageMessageBoxModel messageBoxModel) {
            _regionManager = rm;
            _messageBoxModel = messageBoxModel;

            IsVisibleMessageBox = _messageBoxModel.IsVisibleMessageBox
                .ToReactivePropertyAsSynchronized(isVisible => isVisible.Value)
                .AddTo(_disposables);

            Loaded = new ReactiveCommand<RoutedEventArgs>().AddTo(_disposables);
            Loaded
                .Subscribe(e => {
                    // Runs on every Loaded event, and the target name must match the view the
                    // module registers for navigation.
                    _regionManager.RequestNavigate("MessageBoxContentArea", "AsMessageBoxBlockSimple");
                });

            HideMessageBox = new ReactiveCommand().AddTo(_disposables);
            HideMessageBox.Subscribe(() => {
                if (IsVisibleMessageBox != null) {
                    // Setting false here flows back to the model's IsVisibleMessageBox through the
                    // two-way link.
                    IsVisibleMessageBox.Value = false;
                }
            });
        }

        void IDisposable.Dispose() {
            _disposables.Dispose();
        }

        public ReactiveProperty<bool> IsVisibleMessageBox { get; set; }
        public ReactiveCommand<RoutedEventArgs> Loaded { get; }

        public ReactiveCommand HideMessageBox { get; }
    }
}
