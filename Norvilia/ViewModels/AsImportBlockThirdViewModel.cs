using System;
using System.Reactive.Disposables;
using Norvilia.Models;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.ViewModels
{
    /// <summary>
    /// This view model is rebuilt on every navigation to this step. Its subscriptions end when it
    /// is disposed.
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsImportBlockThirdViewModel : BindableBase, IDisposable
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        private readonly IRegionManager _regionManager;


        public ReactiveCommand CancelClick { get; }

        public ReactiveCommand BackClick { get; }

        public ReactiveCommand DoneClick { get; }


        private readonly ImportButtonThirdEnableModel _importButtonThirdEnableModel;

        public ReactiveProperty<bool> IsEnableImportButtonThird { get; set; }

        private readonly ImportListThirdModel _importListThirdModel;
        private readonly GroupGenTreeModel _groupGenTreeModel;
        private readonly GroupDefaultSelectModel _groupDefaultSelectModel;

        public ReactiveProperty<bool> IsFinishImport { get; set; }

        public ReactiveCommand OnFinishImport { get; }

        public AsImportBlockThirdViewModel(IRegionManager rm, ImportButtonThirdEnableModel importButtonThirdEnableModel,
            ImportListThirdModel importListThirdModel, GroupGenTreeModel groupGenTreeModel, GroupDefaultSelectModel groupDefaultSelectModel)
        {
            _groupDefaultSelectModel = groupDefaultSelectModel;
            _regionManager = rm;
            _importListThirdModel = importListThirdModel;
            _groupGenTreeModel = groupGenTreeModel;

            CancelClick = new ReactiveCommand().AddTo(_disposables);
            // Cancel and a successful Done return to the first step in "TabBlock". Back goes to the
            // second step.
            CancelClick.Subscribe(() => _regionManager.RequestNavigate("TabBlock", "AsImportBlockFirst"));

            BackClick = new ReactiveCommand().AddTo(_disposables);
            BackClick.Subscribe(() => _regionManager.RequestNavigate("TabBlock", "AsImportBlockSecond"));

            DoneClick = new ReactiveCommand().AddTo(_disposables);
            // Done sets the selected devices; the rest follows in OnFinishImport once they answered.
            DoneClick.Subscribe(() => _importListThirdModel.SetList());

            IsFinishImport = _importListThirdModel.IsFinishImport
                .ToReactivePropertyAsSynchronized(isFinish => isFinish.Value).AddTo(_disposables);
            IsFinishImport.Value = false;
            // When every selected device took its settings, they are merged into the config, the
            // tree is rebuilt with a node selected, as the search's Done does, and the first step
            // opens; otherwise the statuses stay shown.
            OnFinishImport = new ReactiveCommand().AddTo(_disposables);
            OnFinishImport.Subscribe(() =>
            {
                IsFinishImport.Value = false;
                if (!_importListThirdModel.IsSuccess()) return;
                _importListThirdModel.UpdateConfigFile();
                _groupGenTreeModel.GenTree(null);
                _groupDefaultSelectModel.Select();
                _regionManager.RequestNavigate("TabBlock", "AsImportBlockFirst");
            });


            _importButtonThirdEnableModel = importButtonThirdEnableModel;

            // This is kept two-way with the same model's IsEnableButton that the list view model
            // writes. That is how the list selection enables this step's import button.
            IsEnableImportButtonThird = _importButtonThirdEnableModel
                .IsEnableButton.ToReactivePropertyAsSynchronized(isEnable => isEnable.Value).AddTo(_disposables);
        }

        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }
    }
}
