/*
 * Keeps a tri-state "select all" value and the third step's list rows in sync in both directions,
 * and sets whether the third step's import button is enabled. Any row's IsSelected change
 * recomputes IsAllSelected. Setting IsAllSelected to true or false pushes that value to every row.
 * The button property is bound only when Loaded fires, so the two AllSelected commands do nothing
 * before then.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Norvilia.Models;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.ViewModels
{
    /// <summary>
    /// The view is dropped from its region when navigated away, so each visit builds a new instance
    /// and reads the list again.
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsImportBlockListThirdViewModel : BindableBase, IDisposable
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        private readonly ImportListThirdModel _importListThirdModel;

        public ReactiveCollection<ImportListThirdInfo> ImportListThirdData { get; set; }

        public ReactiveProperty<bool?> IsAllSelected { get; private set; }

        public ReactiveCommand Loaded { get; private set; }

        public ReactiveCommand AllSelectedIsFalse { get; private set; }
        
        public ReactiveCommand AllSelectedIsNotFalse { get; private set; }

        private readonly ImportButtonThirdEnableModel _importButtonThirdEnableModel;

        public ReactiveProperty<bool> IsEnableImportButtonThird { get; set; }

        public AsImportBlockListThirdViewModel(ImportListThirdModel importListThirdModel,
            ImportButtonThirdEnableModel importButtonThirdEnableModel)
        {
            _importListThirdModel = importListThirdModel;
            ConstructImportListThirdModel();

            _importButtonThirdEnableModel = importButtonThirdEnableModel;
            ConstructImportButtonThirdEnableModel();
        }

        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }


        private void ConstructImportListThirdModel()
        {
            // This list is the one the second step's Next has just generated.
            ImportListThirdData = _importListThirdModel.ImportListThirdData();

            ConstructIsSelected();
        }

        private void ConstructIsSelected()
        {
            // Three rows with two selected give null. An empty list gives true, because All is
            // true on no elements.
            IsAllSelected = ImportListThirdData
                .ObserveElementObservableProperty(x => x.IsSelected)
                .Select(x => IsSelected_OneToAll()) //Each to All
                .ToReactiveProperty();
            // A null value leaves the rows alone. So while AllToOne sets rows one by one, the
            // mixed in-between states undo nothing; only the final true or false is pushed again.
            IsAllSelected.Subscribe(x => IsSelected_AllToOne(x));
        }

        private bool? IsSelected_OneToAll()
        {
            if (ImportListThirdData.All(y => y.IsSelected.Value))
                return true;
            else if (ImportListThirdData.All(y => !y.IsSelected.Value))
                return false;
            else return null;
        }

        private void IsSelected_AllToOne(bool? isAllSelected)
        {
            if (isAllSelected == true)
                ImportListThirdData.ToList().ForEach(r => r.IsSelected.Value = true);
            else if (isAllSelected == false)
                ImportListThirdData.ToList().ForEach(r => r.IsSelected.Value = false);
        }


        private void ConstructImportButtonThirdEnableModel()
        {
            Loaded = new ReactiveCommand().AddTo(_disposables);
            Loaded.Subscribe(() => 
            {
                // Two-way binding to the shared model, so writes here reach the other step's view
                // model. A new binding is made each time Loaded fires.
                IsEnableImportButtonThird = _importButtonThirdEnableModel
                    .IsEnableButton.ToReactivePropertyAsSynchronized(isEnable => isEnable.Value).AddTo(_disposables);

                // Only a fully deselected list disables the button; a mixed (null) list enables
                // it.
                if (IsAllSelected.Value != false)
                    IsEnableImportButtonThird.Value = true;
                else
                    IsEnableImportButtonThird.Value = false;
            });


            AllSelectedIsFalse = new ReactiveCommand().AddTo(_disposables);
            AllSelectedIsFalse.Subscribe(() =>
            {
                // Before Loaded the property is still null.
                if (IsEnableImportButtonThird != null)
                    IsEnableImportButtonThird.Value = false;
            });

            AllSelectedIsNotFalse = new ReactiveCommand().AddTo(_disposables);
            AllSelectedIsNotFalse.Subscribe(() =>
            {
                if (IsEnableImportButtonThird != null)
                    IsEnableImportButtonThird.Value = true;
            });
        }
    }
}
