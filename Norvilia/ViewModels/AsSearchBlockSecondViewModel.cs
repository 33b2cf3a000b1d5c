/*
 * Runs the second page of a search flow shown in the TabBlock region, mirroring shared model state
 * through two-way synchronized properties. Cancel returns the region to AsSearchBlockLaunch. Next
 * shows the processing indicator, stops polling and marks the polling state as a Next click. The
 * model's success and finish signals arrive through OnSuccessCgiPassword and OnFinishCgiPassword,
 * whose handlers reset per-row flags and share two lock-guarded flags, so that for a Next click
 * the handler that runs second detaches and navigates to AsSearchBlockThird. Loaded must run
 * before the processing, login-result and type properties exist.
 */
using System;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Norvilia.Models;
using Norvilia.Views;

namespace Norvilia.ViewModels
{
    /// <summary>
    /// Prism removes this view from the region when navigation leaves it rather than caching it, so
    /// each visit gets a new instance with new subscriptions.
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsSearchBlockSecondViewModel : BindableBase, IDisposable
    {
        private readonly IRegionManager _regionManager;
        private readonly SearchButtonSecondEnableModel _searchButtonSecondEnableModel;
        private readonly SearchGenThirdListModel _genThirdModel;
        private readonly SearchOverwriteCellModel _overwriteModel;
        private readonly SearchCgiPasswordPollingModel _cgiCryptokeyPollingModel;
        private readonly MainPageProcessingModel _processingModel;
        private readonly SearchListSecondModel _searchListSecondModel;
        private readonly CommonLayerZeroDetachModel _commonDetachModel;

        /// <summary>
        /// Set by SuccessProc when a Next-click success arrives before the finish; FinishProc reads
        /// it to learn that it is the second handler and must navigate.
        /// </summary>
        private bool _successProced;
        /// <summary>
        /// Counterpart of _successProced: set by FinishProc when a Next-click finish arrives first,
        /// read by SuccessProc.
        /// </summary>
        private bool _finishProced;

        private readonly DialogBrowserShowLoginModel _showLoginModel;

        /// <summary>
        /// Each flag has its own lock, and every read or write of a flag happens inside that flag's
        /// lock.
        /// </summary>
        private readonly object _lockSuccessProced = new object();
        private readonly object _lockFinishProced = new object();

        public ReactiveCommand Loaded { get; set; }

        public ReactiveCommand CancelClick { get; set; }
        public ReactiveCommand NextClick { get; set; }

        public ReactiveCommand OnSuccessCgiPassword { get; set; }
        public ReactiveCommand OnFinishCgiPassword { get; set; }

        /// <summary>
        /// IsEnableSearchButtonSecond, IsSuccessCgiPassword and IsFinishCgiPassword are built in
        /// the constructor; the two type properties and IsVisibleProcessing exist only after Loaded
        /// runs. Detaching sets all six back to null.
        /// </summary>
        public ReactiveProperty<bool> IsEnableSearchButtonSecond { get; set; }
        public ReactiveProperty<bool> IsSuccessCgiPassword { get; set; }
        public ReactiveProperty<bool> IsFinishCgiPassword { get; set; }
        public ReactiveProperty<SearchCgiPasswordAllComModel.TypeCgiPasswordAll> TypeSuccessCgiPassword { get; set; }
        public ReactiveProperty<SearchCgiPasswordAllComModel.TypeCgiPasswordAll> TypeFinishCgiPassword { get; set; }
        public ReactiveProperty<bool> IsVisibleProcessing { get; set; }


        /// <summary>
        /// Holds every command and synchronized property created here, including those added later
        /// in Loaded, so one Dispose releases them all.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public AsSearchBlockSecondViewModel(IRegionManager rm, SearchButtonSecondEnableModel searchButtonSecondEnableModel, SearchGenThirdListModel genThirdModel, SearchOverwriteCellModel overwriteModel, SearchCgiPasswordPollingModel cgiCryptokeyPollingModel, MainPageProcessingModel processingModel, SearchListSecondModel searchListSecondModel, DialogBrowserShowLoginModel showLoginModel, CommonLayerZeroDetachModel commonDetachModel)
        {
            this._regionManager = rm;

            this.CancelClick = new ReactiveCommand().AddTo(_disposables);
            // Polling stops before the detach sets this view model's properties to null, because
            // SuccessProc and FinishProc dereference those properties.
            this.CancelClick.Subscribe(() =>
            {
                this._cgiCryptokeyPollingModel.FinishPolling();

                this._commonDetachModel.Detach();

                _regionManager.RequestNavigate("TabBlock", nameof(AsSearchBlockLaunch));
            });

            this.NextClick = new ReactiveCommand().AddTo(_disposables);
            this.NextClick.Subscribe(() =>
            {
                // IsVisibleProcessing is null before Loaded and after detach, so it is checked
                // first.
                if (IsVisibleProcessing != null)
                {
                    IsVisibleProcessing.Value = true;
                }

                this._cgiCryptokeyPollingModel.FinishPolling();

                // SuccessProc and FinishProc only take their navigation paths when the type they
                // read equals KType_NextClick, the value passed here.
                this._cgiCryptokeyPollingModel.UpdateState(SearchCgiPasswordPollingModel.TypeCgiPasswordAll.KType_NextClick);
            });

            this._processingModel = processingModel;

            this.Loaded = new ReactiveCommand().AddTo(_disposables);
            this.Loaded.Subscribe(() =>
            {
                // Each property is synchronized two-way with its model property, so setting Value
                // to false here also writes false to the model's IsVisibleProcessing.
                this.IsVisibleProcessing = this._processingModel.IsVisibleProcessing
                                                                .ToReactivePropertyAsSynchronized(isVisible => isVisible.Value,
                                                                                                    ReactivePropertyMode.DistinctUntilChanged)
                                                                .AddTo(this._disposables);
                this.IsVisibleProcessing.Value = false;

                // The login dialog's result, user name and password mirror the shared login model,
                // so ShowLoginDlog's result reaches that model.
                this.DlogResult = this._showLoginModel.DlogResult
                                                        .ToReactivePropertyAsSynchronized(dlogResult => dlogResult.Value,
                                                                                            ReactivePropertyMode.DistinctUntilChanged)
                                                        .AddTo(this._disposables);

                this.Username = this._showLoginModel.Username
                                                    .ToReactivePropertyAsSynchronized(username => username.Value,
                                                                                        ReactivePropertyMode.DistinctUntilChanged)
                                                    .AddTo(this._disposables);

                this.Password = this._showLoginModel.Password
                                                    .ToReactivePropertyAsSynchronized(password => password.Value,
                                                                                        ReactivePropertyMode.DistinctUntilChanged)
                                                    .AddTo(this._disposables);

                // The two type properties tell SuccessProc and FinishProc what triggered the
                // latest callback; DistinctUntilChanged suppresses notifications when the same
                // value is assigned again.
                this.TypeSuccessCgiPassword = this._cgiCryptokeyPollingModel.TypeSuccessCgiPassword
                                                                            .ToReactivePropertyAsSynchronized(typeFinish => typeFinish.Value,
                                                                                                                ReactivePropertyMode.DistinctUntilChanged)
                                                                            .AddTo(this._disposables);

                this.TypeFinishCgiPassword = this._cgiCryptokeyPollingModel.TypeFinishCgiPassword
                                                                            .ToReactivePropertyAsSynchronized(typeFinish => typeFinish.Value,
                                                                                                                ReactivePropertyMode.DistinctUntilChanged)
                                                                            .AddTo(this._disposables);
            });


            this._searchButtonSecondEnableModel = searchButtonSecondEnableModel;
            this.IsEnableSearchButtonSecond = this._searchButtonSecondEnableModel.IsEnableButton
                                                                            .ToReactivePropertyAsSynchronized(isEnable => isEnable.Value,
                                                                                                                ReactivePropertyMode.DistinctUntilChanged)
                                                                            .AddTo(this._disposables);

            this._genThirdModel = genThirdModel;

            this._overwriteModel = overwriteModel;

            this._cgiCryptokeyPollingModel = cgiCryptokeyPollingModel;
            this.IsSuccessCgiPassword = this._cgiCryptokeyPollingModel.IsSuccessCgiPassword
                                                                    .ToReactivePropertyAsSynchronized(isFinish => isFinish.Value,
                                                                                                        ReactivePropertyMode.DistinctUntilChanged)
                                                                    .AddTo(this._disposables);
            // Because the property is synchronized two-way, assigning false here also clears the
            // shared model's flag; IsFinishCgiPassword below is cleared the same way.
            this.IsSuccessCgiPassword.Value = false;
            this.OnSuccessCgiPassword = new ReactiveCommand().AddTo(this._disposables);
            this.OnSuccessCgiPassword.Subscribe(() => this.SuccessProc());
            this.IsFinishCgiPassword = this._cgiCryptokeyPollingModel.IsFinishCgiPassword
                                                                    .ToReactivePropertyAsSynchronized(isFinish => isFinish.Value,
                                                                                                        ReactivePropertyMode.DistinctUntilChanged)
                                                                    .AddTo(this._disposables);
            this.IsFinishCgiPassword.Value = false;
            this.OnFinishCgiPassword = new ReactiveCommand().AddTo(this._disposables);
            this.OnFinishCgiPassword.Subscribe(() => this.FinishProc());

            this._cgiCryptokeyPollingModel = cgiCryptokeyPollingModel;

            this._searchListSecondModel = searchListSecondModel;

            this._showLoginModel = showLoginModel;
            this.IsShowLoginDlog = this._showLoginModel.IsShowLoginDlog
                                                        .ToReactivePropertyAsSynchronized(isShow => isShow.Value,
                                                                                            ReactivePropertyMode.DistinctUntilChanged)
                                                        .AddTo(this._disposables);
            this.OnShowLoginDlog = new ReactiveCommand().AddTo(this._disposables);
            this.OnShowLoginDlog.Subscribe(() => this.ShowLoginDlog());

            this._commonDetachModel = commonDetachModel;
            // Adds an entry whose Target is this view model to the shared DetachList;
            // SearchBlockSecondDetachModelInfo casts that target back to this type and nulls its
            // bindable members.
            var t = new SearchBlockSecondDetachModelInfo()
            {
                Target = this,
            };
            this._commonDetachModel.DetachList.Add(t);
        }

        void IDisposable.Dispose()
        {
            // Disposes everything added to _disposables. As an explicit interface implementation,
            // it can be called only through IDisposable.
            this._disposables.Dispose();
        }

        /// <summary>
        /// Clears each row's IsSuccess and the page flag, then consumes the type. Only a Next-click
        /// success prepares the third page and joins the handshake. Example: success arrives first,
        /// _finishProced is false, so it sets _successProced to true and stays; the later
        /// FinishProc sees true, detaches and navigates.
        /// </summary>
        private void SuccessProc()
        {
            foreach (var s in this._searchListSecondModel.SearchListSecondData())
            {
                s.IsSuccess.Value = false;
            }

            this.IsSuccessCgiPassword.Value = false;

            // The type is read and then reset to KType_Unknown, so a repeated callback without a
            // new type returns early.
            var preType = this.TypeSuccessCgiPassword.Value;
            this.TypeSuccessCgiPassword.Value = SearchCgiPasswordPollingModel.TypeCgiPasswordAll.KType_Unknown;

            if (preType != SearchCgiPasswordPollingModel.TypeCgiPasswordAll.KType_NextClick) return;

            // The third page's list and cells are prepared before _successProced can become true,
            // so they are ready whichever handler navigates.
            this._genThirdModel.SetSearchListThirdModel();

            this._overwriteModel.OverwriteCellForThirdPage();

            bool isFinish;

            lock (_lockFinishProced)
            {
                isFinish = this._finishProced;
            }

            // Finish already ran for this Next click, so this handler is second: it detaches,
            // navigates to the third page and clears the finish flag.
            if (isFinish)
            {
                _commonDetachModel.Detach();

                this._regionManager.RequestNavigate("TabBlock", nameof(AsSearchBlockThird));

                lock (this._lockFinishProced)
                {
                    this._finishProced = false;
                }
            }

            // On the navigating path the success flag is cleared; otherwise success is recorded
            // for the later FinishProc.
            lock (this._lockSuccessProced)
            {
                if (isFinish)
                {
                    this._successProced = false;
                    return;
                }
                else
                {
                    this._successProced = true;
                }
            }
        }

        /// <summary>
        /// Clears each row's IsFinish and the page flag and consumes the type. A polling finish
        /// only re-enables the search button. A Next-click finish re-enables it, restarts polling
        /// unless every selected row is OK, hides the processing indicator and then joins the
        /// handshake. Any other type does nothing beyond the resets.
        /// </summary>
        private void FinishProc()
        {
            foreach (var s in this._searchListSecondModel.SearchListSecondData())
            {
                s.IsFinish.Value = false;
            }

            this.IsFinishCgiPassword.Value = false;

            var preType = this.TypeFinishCgiPassword.Value;
            this.TypeFinishCgiPassword.Value = SearchCgiPasswordPollingModel.TypeCgiPasswordAll.KType_Unknown;

            switch (preType)
            {
                case SearchCgiPasswordPollingModel.TypeCgiPasswordAll.KType_Polling:
                    this._searchButtonSecondEnableModel.SetEnableSearchButton();
                    break;

                case SearchCgiPasswordPollingModel.TypeCgiPasswordAll.KType_NextClick:
                    this._searchButtonSecondEnableModel.SetEnableSearchButton();

                    // Example: rows A and B are selected and B's StatusIsOK is false, so
                    // IsSuccessAll returns false and polling restarts. With no row selected it
                    // also returns false.
                    if (!IsSuccessAll())
                    {
                        this._cgiCryptokeyPollingModel.StartPolling();
                    }

                    if (IsVisibleProcessing != null)
                    {
                        IsVisibleProcessing.Value = false;
                    }
                    break;
            }

            // Only a Next-click finish takes part in navigation.
            if (preType != SearchCgiPasswordPollingModel.TypeCgiPasswordAll.KType_NextClick) return;

            bool isSuccess;
            
            lock (this._lockSuccessProced)
            {
                isSuccess = this._successProced;
            }

            // Success already ran, so this handler is second: it detaches, navigates to
            // AsSearchBlockThird and clears the success flag.
            if (isSuccess)
            {
                this._commonDetachModel.Detach();

                this._regionManager.RequestNavigate("TabBlock", nameof(AsSearchBlockThird));

                lock (this._lockSuccessProced)
                {
                    this._successProced = false;
                }
            }

            // On the navigating path the finish flag is cleared; otherwise the finish is recorded
            // for SuccessProc to find.
            lock (this._lockFinishProced)
            {
                if (isSuccess)
                {
                    this._finishProced = false;
                    return;
                }
                else
                {
                    this._finishProced = true;
                }
            }
        }



        public ReactiveProperty<bool> IsShowLoginDlog { get; set; }
        public ReactiveProperty<bool?> DlogResult { get; set; }
        public ReactiveProperty<string> Username { get; set; }
        public ReactiveProperty<string> Password { get; set; }

        public ReactiveCommand OnShowLoginDlog { get; }

        /// <summary>
        /// Opens the login window modally, owned by the main window. ShowDialog blocks until the
        /// window closes and returns true, false or null, which DlogResult writes to the login
        /// model before IsShowLoginDlog is cleared.
        /// </summary>
        private void ShowLoginDlog()
        {
            var mainWindow = Application.Current.MainWindow;
            var showLoginDlog = new AsModalLoginBlock
            {
                Owner = mainWindow
            };
            this.DlogResult.Value = showLoginDlog.ShowDialog();

            this.IsShowLoginDlog.Value = false;
        }

        /// <summary>
        /// Returns true only when at least one row is selected and every selected row has
        /// StatusIsOK. Example: A selected and OK with B unselected gives true; A selected and OK
        /// with B selected and not OK gives false.
        /// </summary>
        private bool IsSuccessAll()
        {
            var iter = this._searchListSecondModel.SearchListSecondData();

            var hasSelected = false;

            foreach(var m in iter)
            {
                if (m.IsSelected.Value)
                {
                    hasSelected = true;
                    break;
                }
            }

            // hasSelected is false here, so nothing selected yields false.
            if (!hasSelected) return hasSelected;

            var success = true;

            foreach(var m in iter)
            {
                if (m.IsSelected.Value && !m.StatusIsOK.Value)
                {
                    success = false;
                    break;
                }
            }

            return success;
        }
    }
}
