/*
 * Runs the second step of the import flow in the "TabBlock" region. Cancel returns to the first
 * step. Next has the shared third-step list model generate its list, then opens the third step.
 * The import button's enabled state is bound two-way to a shared model.
 */
using System;
using System.Reactive.Disposables;
using Norvilia.Models;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.ViewModels
{
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsImportBlockSecondViewModel : BindableBase, IDisposable
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        private readonly IRegionManager _regionManager;


        public ReactiveCommand CancelClick { get; }

        public ReactiveCommand NextClick { get; }


        private readonly ImportButtonSecondEnableModel _importButtonSecondEnableModel;

        public ReactiveProperty<bool> IsEnableImportButtonSecond { get; set; }

        private readonly ImportListThirdModel _importListThirdModel;

        public AsImportBlockSecondViewModel(IRegionManager rm, ImportButtonSecondEnableModel importButtonSecondEnableModel, ImportListThirdModel importListThirdModel)
        {
            _regionManager = rm;
            _importListThirdModel = importListThirdModel;

            CancelClick = new ReactiveCommand().AddTo(_disposables);
            CancelClick.Subscribe(() => _regionManager.RequestNavigate("TabBlock", "AsImportBlockFirst"));

            NextClick = new ReactiveCommand().AddTo(_disposables);
            // The third step lists the rows selected here.
            NextClick.Subscribe(() =>
            {
                // This must run before navigating, because the third step's view model reads the
                // list in its constructor.
                _importListThirdModel.GenList();
                _regionManager.RequestNavigate("TabBlock", "AsImportBlockThird");
            });


            _importButtonSecondEnableModel = importButtonSecondEnableModel;

            // Two-way sync: changes from the shared model enable or disable the button here, and
            // writes here flow back to the model.
            IsEnableImportButtonSecond = _importButtonSecondEnableModel
                .IsEnableButton.ToReactivePropertyAsSynchronized(isEnable => isEnable.Value).AddTo(_disposables);
        }

        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }
    }
}
