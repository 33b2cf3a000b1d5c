/*
 * Exposes the shared message box model's message to a view as a bound property, and ends that link
 * when the view model is disposed.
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

namespace Norvilia.ViewModels {
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsMessageBoxBlockSimpleViewModel : BindableBase, IDisposable {
        readonly MainPageMessageBoxModel _messageBoxModel;

        readonly CompositeDisposable _disposables = new CompositeDisposable();

        public AsMessageBoxBlockSimpleViewModel(MainPageMessageBoxModel messageBoxModel) {
            _messageBoxModel = messageBoxModel;
            
            // The link runs both ways: edits here write to the model's Message.Value, and model
            // changes update this property.
            Message = _messageBoxModel.Message.ToReactivePropertyAsSynchronized(message => message.Value)
                .AddTo(_disposables);
        }

        /// <summary>
        /// Explicit implementation, so disposal only runs through an IDisposable reference.
        /// </summary>
        void IDisposable.Dispose() {
            _disposables.Dispose();
        }

        public ReactiveProperty<string> Message { get; set; }
    }
}
