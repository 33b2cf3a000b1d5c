/*
 * Drives the left tree pane by mirroring flags from several models and turning view commands into
 * tree work on those models. On Loaded it binds the processing and tab flags, then corrects the
 * tree off the UI thread; the model's callback raises IsFinishCorrectTree, and OnFinishCorrectTree
 * builds the tree, applies the default selection and enables tabs. A refresh runs in two steps:
 * RefreshClick marks a refresh in progress, shows processing and clears the selection list, then a
 * delayed task raises IsAfterRefreshClick so OnAfterRefreshClick can rebuild the tree around the
 * saved path. _doRefresh, guarded by _lockDoRefresh, blocks another refresh until the selection
 * callback clears it.
 */
using Norvilia.Models;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;
using Norvilia.ViewModels;
using System.Threading.Tasks;

namespace Norvilia.ViewModels
{
	/// <summary>
	/// Prism removes this view model with its view from the region instead of keeping it alive
	/// after navigating away.
	/// </summary>
	[RegionMemberLifetime(KeepAlive = false)]
	public class AsLeftPaneViewModel : BindableBase, IDisposable
	{
		private readonly MainPageTreeModel _treeModel;
		private readonly MainPageLoadedLeftPaneModel _loadedLeftPaneModel;
		private readonly MainPageTabGroupModel _tabGroupModel;
		private readonly MainPageRefreshModel _refreshModel;
		private readonly GroupGenTreeModel _groupGenTreeModel;
		private readonly GroupSelectModel _groupSelectModel;
		private readonly GroupDefaultSelectModel _groupDefaultSelectModel;
		private readonly MainPageTreeModel _mainPageTreeModel;
		/// <summary>
		/// True from the start of a refresh until the SelectedTree callback in AfterClickRefresh
		/// runs; read and written only under _lockDoRefresh.
		/// </summary>
		private bool _doRefresh = false;

		private readonly CompositeDisposable _disposables = new CompositeDisposable();

		public ReactiveProperty<bool> IsVisibleTree { get; set; }

		public ReactiveProperty<bool> IsFinishCorrectTree { get; set; }

		public ReactiveProperty<bool> IsEnabledTab { get; set; }

		public ReactiveProperty<bool> IsEnabledRefreshButton { get; set; }

		public ReactiveProperty<bool> IsAfterRefreshClick { get; set; }

		public ReactiveCommand Loaded { get; }

		public ReactiveCommand OnFinishCorrectTree { get; }

		public ReactiveCommand RefreshClick { get; }

		public ReactiveCommand OnAfterRefreshClick { get; }

		private readonly object _lockDoRefresh = new object();

		private readonly MainPageProcessingModel _processingModel;
		public ReactiveProperty<bool> IsVisibleProcessing { get; set; }

		public AsLeftPaneViewModel(MainPageTreeModel treeModel,
			 MainPageLoadedLeftPaneModel loadedLeftPaneModel,
			 MainPageRefreshModel refreshModel,
			 GroupGenTreeModel groupGenTreeModel,
			 GroupSelectModel groupSelectModel,
			 GroupDefaultSelectModel groupDefaultSelectModel,
			 MainPageTreeModel mainPageTreeModel,
			 MainPageProcessingModel processingModel,
			 MainPageTabGroupModel tabGroupModel)
		{
			_treeModel = treeModel;
			_loadedLeftPaneModel = loadedLeftPaneModel;
			_refreshModel = refreshModel;
			_groupGenTreeModel = groupGenTreeModel;
			_groupSelectModel = groupSelectModel;
			_groupDefaultSelectModel = groupDefaultSelectModel;
			_mainPageTreeModel = mainPageTreeModel;
			_processingModel = processingModel;
			_tabGroupModel = tabGroupModel;

			// Each ToReactivePropertyAsSynchronized binding is two-way: setting the local property
			// also writes the model's property, and model changes flow back here.
			IsVisibleTree = _treeModel.IsVisibleTree.ToReactivePropertyAsSynchronized(isVisible => isVisible.Value)
				.AddTo(_disposables);

			IsEnabledRefreshButton = _refreshModel.IsEnabledButton.ToReactivePropertyAsSynchronized(isEnabled => isEnabled.Value)
				.AddTo(_disposables);

			IsAfterRefreshClick = _refreshModel.IsAfterRefreshClick.ToReactivePropertyAsSynchronized(isAfter => isAfter.Value)
				.AddTo(_disposables);

			IsFinishCorrectTree = _loadedLeftPaneModel.IsFinishCorrectTree.ToReactivePropertyAsSynchronized(isFinish => isFinish.Value)
				.AddTo(_disposables);
			// Writes false through to the loaded-pane model at construction, so a true value can
			// only come from the CorrectTree callback.
			IsFinishCorrectTree.Value = false;
			OnFinishCorrectTree = new ReactiveCommand().AddTo(_disposables);
			OnFinishCorrectTree.Subscribe(() =>
			{
				FinishCorrectTree();
			});

			Loaded = new ReactiveCommand().AddTo(_disposables);
			Loaded.Subscribe(() =>
			{
				// IsVisibleProcessing and IsEnabledTab stay null until Loaded runs, which is why
				// ClickRefresh checks IsVisibleProcessing for null.
				IsVisibleProcessing = _processingModel.IsVisibleProcessing.ToReactivePropertyAsSynchronized(isVisible => isVisible.Value).AddTo(_disposables);
				IsVisibleProcessing.Value = false;

				IsEnabledTab = _tabGroupModel.IsEnabledTab.ToReactivePropertyAsSynchronized(isEnabled => isEnabled.Value)
				.AddTo(_disposables);

				CorrectTree();
			});

			RefreshClick = new ReactiveCommand().AddTo(_disposables);
			RefreshClick.Subscribe(() =>
			{
				ClickRefresh();
			});

			OnAfterRefreshClick = new ReactiveCommand().AddTo(_disposables);
			OnAfterRefreshClick.Subscribe(() =>
			{
				AfterClickRefresh();
			});
		}

		private void CorrectTree()
		{
			IsFinishCorrectTree.Value = false;
			// Runs on a thread-pool thread after a 100 ms pause; the model's callback sets
			// IsFinishCorrectTree, which also updates the loaded-pane model.
			Task.Run(() =>
			{
				System.Threading.Thread.Sleep(100);
				_groupGenTreeModel.CorrectTree(() => { IsFinishCorrectTree.Value = true; });
			});
		}

		private void FinishCorrectTree()
		{
			ExecGenTree();
		}

		/// <summary>
		/// Builds the tree with no selected path, applies the default selection, then enables tabs;
		/// IsEnabledTab must already have been bound by Loaded.
		/// </summary>
		private void ExecGenTree()
		{
			_groupGenTreeModel.GenTreeMain(null);

			_groupDefaultSelectModel.Select();

			IsEnabledTab.Value = true;
		}

		private void ClickRefresh()
		{
			bool doRefresh;
			// A click while _doRefresh is true returns at once, so only one refresh proceeds until
			// the SelectedTree callback resets the flag.
			lock (_lockDoRefresh)
			{
				doRefresh = _doRefresh;
			}
			if (doRefresh)
			{
				//二重で更新を行おうとしたので処理をしない
				return;
			}
			lock (_lockDoRefresh)
			{
				_doRefresh = true;
			}
			if (IsVisibleProcessing != null) IsVisibleProcessing.Value = true;
			_groupSelectModel.ClearList();
			// The 100 ms delay lets ClickRefresh return first; raising IsAfterRefreshClick is the
			// signal for the second half, handled by OnAfterRefreshClick.
			Task.Run(() =>
			{
				System.Threading.Thread.Sleep(100);
				IsAfterRefreshClick.Value = true;
			});
		}

		private void AfterClickRefresh()
		{
			// Lowering the flag means the next refresh's true is a real change and notifies again.
			IsAfterRefreshClick.Value = false;
			GroupGenTreeModel.SelectPathInfo selectPath = null;
			//現在選択されているパスを取得
			_groupSelectModel.GetPath(out bool isAny, out string pathOne, out string pathTwo, out string pathThree);
			// Example: with a selection, all three path parts go into SelectPathInfo; with none,
			// selectPath stays null and GenTree gets null.
			if (isAny)
			{
				//パスが取得できた場合はパスを作る
				selectPath = new GroupGenTreeModel.SelectPathInfo()
				{ pathOne = pathOne, pathTwo = pathTwo, pathThree = pathThree };
			}
			_groupGenTreeModel.GenTree(selectPath);
			// The processing indicator stays visible and _doRefresh stays true until the
			// SelectedTree callback runs.
			_mainPageTreeModel.SkipSelectedTree.Value = true;
			_groupSelectModel.SelectedTree(() =>
			{
				lock (_lockDoRefresh)
				{
					_doRefresh = false;
				}
				if (IsVisibleProcessing != null) IsVisibleProcessing.Value = false;
			});
		}

		/// <summary>
		/// Explicit implementation, reachable only through IDisposable; it disposes the commands
		/// and every synchronized property, detaching them from the models.
		/// </summary>
		void IDisposable.Dispose()
		{
			_disposables.Dispose();
		}
	}
}
