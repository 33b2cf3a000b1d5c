/*
 * Backs a list whose rows each carry a selection flag, keeping a three-state "select all" value in
 * two-way sync with the rows and deciding whether a search button is enabled. The rows come from
 * the third list model at construction. IsAllSelected is recomputed from every row and, when set
 * to true or false, pushes that value back to all rows. The button state is bound only when Loaded
 * runs, so the two other commands do nothing before then. Flashing looks up credentials for an IP
 * address in the second list model and passes them to the flash model.
 */
using Norvilia.Models;
using System.Reactive.Disposables;
using System.Linq;
using Prism.Commands;
using Prism.Regions;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Reactive.Linq;
using System;

namespace Norvilia.ViewModels
{
    /// <summary>
    /// KeepAlive = false makes Prism remove this view model from the region when it is navigated
    /// away from, instead of reusing it.
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsSearchBlockListThirdViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Holds every subscription and reactive object created here, so the single Dispose call
        /// reached through the detach entry releases them all.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        //SearchBlock用宣言
        private readonly SearchListThirdModel _searchListThirdModel;
        private readonly SearchButtonThirdEnableModel _searchButtonThirdEnableModel;
        //Fetch用SearchBlock宣言
        private readonly SearchListSecondModel _searchListSecondModel;
        //Fetch用宣言
        private readonly CommonPasswordModel _commonCryptokeyModel;
        private readonly CommonFlashModel _commonFlashModel;
        //共通用宣言
        private readonly CommonLayerZeroDetachModel _commonDetachModel;

        public ReactiveCollection<Models.SearchListThirdInfo> SearchListThirdData { get; set; }
        public ReactiveProperty<bool?> IsAllSelected { get; set; }
        public ReactiveCommand Loaded { get; set; }
        public ReactiveCommand AllSelectedIsFalse { get; set; }
        public ReactiveCommand AllSelectedIsNotFalse { get; set; }
        public ReactiveProperty<bool> IsEnableSearchButtonThird { get; set; }

        //Fetch用プロパティ
        private DelegateCommand<object> _flashing;
        public DelegateCommand<object> Flashing
        {
            get
            {
                // Built on first read and cached, so later reads return the same command;
                // CanExecuteFlashing allows every call.
                return _flashing ?? (_flashing = new DelegateCommand<object>(ExecuteFlashing, CanExecuteFlashing));
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AsSearchBlockListThirdViewModel(SearchListThirdModel searchListThirdModel, SearchButtonThirdEnableModel searchButtonThirdEnableModel, SearchListSecondModel searchListSecondModel, CommonPasswordModel commonCryptokeyModel, CommonFlashModel commonFlashModel, CommonLayerZeroDetachModel commonDetachModel)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            //Fetchモジュール
            _searchListSecondModel = searchListSecondModel;
            _commonCryptokeyModel = commonCryptokeyModel;
            _commonFlashModel = commonFlashModel;

            //SearchBlockモジュール
            _searchListThirdModel = searchListThirdModel;
            // Must follow the assignment above, because it reads the row collection from
            // _searchListThirdModel.
            ConstructSearchListThirdModel();

            _searchButtonThirdEnableModel = searchButtonThirdEnableModel;
            ConstructSearchButtonThirdEnableModel();

            //共通モジュール
            _commonDetachModel = commonDetachModel;

            SearchBlockListThirdDetachModelInfo searchBlockListThirdDetachModelInfo = new SearchBlockListThirdDetachModelInfo(){
                Target = this,
            };

            // Gives the detach model a reference to this instance; its DetachProc later disposes
            // the instance and clears its reactive members.
            _commonDetachModel.DetachList.Add(searchBlockListThirdDetachModelInfo);
        }

        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        /// <summary>
        /// SearchListThirdモジュールを作成
        /// </summary>
        private void ConstructSearchListThirdModel()
        {
            SearchListThirdData = _searchListThirdModel.SearchListThirdData();

            ConstructIsSelected();
        }

        /// <summary>
        /// IsSelectedを作成
        /// </summary>
        private void ConstructIsSelected()
        {
            // Any row's IsSelected change triggers a full recount over the collection. With rows
            // [true, false, true] the result is null; ticking the second row makes all three true,
            // so the result is true.
            IsAllSelected = SearchListThirdData
                .ObserveElementObservableProperty(x => x.IsSelected)
                .Select(x => IsSelected_OneToAll())
                .ToReactiveProperty(mode: ReactivePropertyMode.RaiseLatestValueOnSubscribe)
                .AddTo(_disposables);

            // IsSelected_AllToOne ignores null, so a mixed state leaves the rows untouched and
            // only a definite true or false is copied to every row.
            IsAllSelected
                .Subscribe(x => IsSelected_AllToOne(x))
                .AddTo(_disposables);
        }

        /// <summary>
        /// SearchListThirdDataはすべてtrueの場合は、true、すべてがfalseの場合は、falseに設定
        /// trueとfalseが混在している場合は、nullに設定
        /// </summary>
        private bool? IsSelected_OneToAll()
        {
            // All returns true for an empty sequence, so an empty list yields true and never false
            // or null.
            if (SearchListThirdData.All(y => y.IsSelected.Value == true))
            {
                return true;
            }
            if (SearchListThirdData.All(y => y.IsSelected.Value == false))
            {
                return false;
            }
            return null;
        }

        /// <summary>
        /// IsSelectedがtrueの場合は、SearchListThirdDataはすべてtrue、IsSelectedがfalseの場合は、SearchListThirdDataはすべてfalseに設定
        /// </summary>
        private void IsSelected_AllToOne(bool? isAllSelected)
        {
            if (isAllSelected == true)
            {
                // ToList supplies the List needed for ForEach and iterates a snapshot of the rows.
                SearchListThirdData.ToList().ForEach(r => r.IsSelected.Value = true);
                return;
            }
            if (isAllSelected == false)
            {
                SearchListThirdData.ToList().ForEach(r => r.IsSelected.Value = false);
                return;
            }
        }

        /// <summary>
        /// SearchButtonThirdEnableモジュールを作成
        /// </summary>
        private void ConstructSearchButtonThirdEnableModel()
        {
            Loaded = new ReactiveCommand().AddTo(_disposables);
            Loaded.Subscribe(() =>
            {
                // Created each time Loaded runs, and kept in two-way sync with the model's
                // IsEnableButton.Value, so the value written below reaches the model. Enabled
                // unless nothing is selected: a mixed selection (null) enables the button, an
                // empty selection (false) disables it.
                IsEnableSearchButtonThird = _searchButtonThirdEnableModel.IsEnableButton
                    .ToReactivePropertyAsSynchronized(isEnable => isEnable.Value, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe).AddTo(_disposables);

                if (IsAllSelected.Value != false)
                {
                    IsEnableSearchButtonThird.Value = true;
                    return;
                }
                IsEnableSearchButtonThird.Value = false;
            });

            AllSelectedIsFalse = new ReactiveCommand().AddTo(_disposables);
            AllSelectedIsFalse.Subscribe(() =>
            {
                // Before Loaded has run, or after detach, the property is null and the command
                // does nothing.
                if (IsEnableSearchButtonThird == null)
                {
                    return;
                }
                IsEnableSearchButtonThird.Value = false;
            });

            AllSelectedIsNotFalse = new ReactiveCommand().AddTo(_disposables);
            AllSelectedIsNotFalse.Subscribe(() =>
            {
                if (IsEnableSearchButtonThird == null)
                {
                    return;
                }
                IsEnableSearchButtonThird.Value = true;
            });
        }

        /// <summary>
        /// FetchBlockの処理を実行
        /// </summary>
        private void ExecuteFlashing(object parameter)
        {
            // A parameter that is not a string becomes null, which then matches only a row whose
            // IpAddress value is null; with no match both credentials are null.
            string _ipAddress = parameter as string;

            // Each getter reloads the list and searches it separately, so both resolve to the same
            // first matching row.
            string username = GetUsername(_ipAddress);
            string password = GetPassword(_ipAddress);

            _commonFlashModel.Flashing(_ipAddress, username, password);
        }

        /// <summary>
        /// FetchBlockの処理実行の許可状態を返す
        /// </summary>
        private bool CanExecuteFlashing(object parameter)
        {
            return true;
        }

        /// <summary>
        /// 引数で指定したIPAddressと同じIPAddressが存在する場合はUsernameを返す
        /// コモン暗号の設定がTrueの場合はコモン暗号を返す
        /// 存在しない場合はnullを返す
        /// </summary>
        private string GetUsername(string ipAddress)
        {
            var secondList = _searchListSecondModel.SearchListSecondData();

            if (!GetSecondInfo(secondList, ipAddress, out var secondInfo)) return null;

            // When the row's username flag is set, the shared value from the password model
            // replaces the row's own entry.
            if (secondInfo.Username.IsSelected.Value)
            {
                return _commonCryptokeyModel.Username();
            }
            else
            {
                return secondInfo.Username.Raw.Value;
            }
        }

        /// <summary>
        /// 引数で指定したIPAddressと同じIPAddressが存在する場合はPasswordを返す
        /// コモン暗号の設定がTrueの場合はコモン暗号を返す
        /// 存在しない場合はnullを返す
        /// </summary>
        private string GetPassword(string ipAddress)
        {
            var secondList = _searchListSecondModel.SearchListSecondData();

            if (!GetSecondInfo(secondList, ipAddress, out var secondInfo)) return null;

            // Same rule as the username: a set flag substitutes the shared key for the row's own
            // password.
            if (secondInfo.Password.IsSelected.Value)
            {
                return _commonCryptokeyModel.Cryptokey();
            }
            else
            {
                return secondInfo.Password.Raw.Value;
            }
        }

        /// <summary>
        /// 引数で指定したIPAddressと同じIPAddressが存在する場合は、
        /// SearchListSecondInfoと処理結果のTrue/Falseを返す
        /// </summary>
        private bool GetSecondInfo(ReactiveCollection<SearchListSecondInfo> secondList, string ipAddress, out SearchListSecondInfo secondInfo)
        {
            secondInfo = null;
            // Linear scan using string equality on the address; the first match wins, so later
            // rows with a duplicate address are never used.
            foreach (var _secondInfo in secondList)
            {
                if (_secondInfo.IpAddress.Value == ipAddress)
                {
                    secondInfo = _secondInfo;
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Detach entry that ties this view model's teardown to the shared detach list.
    /// </summary>
    public class SearchBlockListThirdDetachModelInfo : CommonDetachModelInfo
    {
        public override void DetachProc(object target)
        {
            // The cast throws if target is not this view model type; Dispose is implemented
            // explicitly, so it is reached through the IDisposable cast.
            var vm = (AsSearchBlockListThirdViewModel)target;
            ((IDisposable)vm).Dispose();

            // Nulling after disposal drops the view model's references to the disposed objects,
            // and the null checks in the two selection commands make them no-ops from here on.
            vm.IsAllSelected = null;
            vm.IsEnableSearchButtonThird = null;
            vm.Loaded = null;
            vm.AllSelectedIsFalse = null;
            vm.AllSelectedIsNotFalse = null;
        }
    }
}
