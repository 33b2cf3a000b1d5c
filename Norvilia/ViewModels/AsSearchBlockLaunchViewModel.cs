/*
 * Sets up the launch page for a search and moves to the first result page once the search
 * finishes. On Loaded, it binds the tree, titlebar-option, processing and tab flags two-way to
 * shared models, sets their starting values and empties five shared lists. Click clears the error
 * text, shows the processing indicator and starts the query model's search. When the view raises
 * OnFinishRmipQuery, FinishProc either navigates the TabBlock region to AsSearchBlockFirst or
 * shows the no-microphone message. The constructor registers a detach entry that later nulls the
 * bindable members.
 */
using System;
using Norvilia.Models;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Reactive.Disposables;

namespace Norvilia.ViewModels
{
	/// <summary>
	/// KeepAlive = false makes Prism drop this view from its region on navigation away, so each
	/// visit builds a new instance.
	/// </summary>
	[RegionMemberLifetime(KeepAlive = false)]
	public class AsSearchBlockLaunchViewModel : BindableBase, IDisposable
	{
		private readonly IRegionManager _regionManager;
		private readonly MainPageTreeModel _treeModel;
		private readonly MainPageTitlebarModel _titlebarModel;
		private readonly MainPageProcessingModel _processingModel;
		private readonly SearchRmipQueryModel _rmipQueryModel;
		private readonly MainPageTabGroupModel _tabGroupModel;
		private readonly GroupSelectModel _groupSelectModel;
		private readonly MonitorGenListModel _monitorGenListModel;
		private readonly CalibrationFirstGenListModel _calibrationFirstGenListModel;
		private readonly CalibrationSecondGenListModel _calibrationSecondGenListModel;
		private readonly FirmwareGenListModel _firmwareGenListModel;
		private readonly SettingNameGenListModel _settingNameGenListModel;
		private readonly CommonLayerZeroDetachModel _commonDetachModel;

		/// <summary>
		/// These stay null until Loaded fires, except IsFinishRmipQuery and ErrorMessage, which the
		/// constructor creates; the detach entry sets all of them back to null.
		/// </summary>
		public ReactiveProperty<bool> IsVisibleTree { get; set; }
		public ReactiveProperty<bool> IsEnabledItemOptions { get; set; }
		public ReactiveProperty<bool> IsVisibleProcessing { get; set; }
		public ReactiveProperty<bool> IsFinishRmipQuery { get; set; }
		public ReactiveProperty<bool> IsEnabledTab { get; set; }
		public ReactiveCommand Loaded { get; set; }
		public ReactiveCommand Click { get; set; }
		public ReactiveCommand OnFinishRmipQuery { get; set; }
		public ReactivePropertySlim<string> ErrorMessage { get; set; }

		/// <summary>
		/// Shown when the search leaves the first result list empty.
		/// </summary>
		private readonly string KMessage_NoMic = "No microphone is found.";


		/// <summary>
		/// Holds every command and synchronized property, so one Dispose releases all two-way
		/// bindings to the shared models.
		/// </summary>
		private readonly System.Reactive.Disposables.CompositeDisposable _disposables = new System.Reactive.Disposables.CompositeDisposable();

		public AsSearchBlockLaunchViewModel(IRegionManager rm, MainPageTreeModel treeModel, MainPageProcessingModel processingModel,
			SearchRmipQueryModel rmipQueryModel, GroupSelectModel groupSelectModel, MainPageTitlebarModel titlebarModel,
			MonitorGenListModel monitorGenListModel, CalibrationFirstGenListModel calibrationFirstGenListModel, CalibrationSecondGenListModel calibrationSecondGenListModel,
			FirmwareGenListModel firmwareGenListModel, SettingNameGenListModel settingNameGenListModel, MainPageTabGroupModel tabGroupModel,
			CommonLayerZeroDetachModel commonDetachModel) 
		{
			// Forces a full collection and runs pending finalizers before this instance builds its
			// bindings.
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
			System.GC.Collect();

			this._treeModel = treeModel;
			this._processingModel = processingModel;
			this._rmipQueryModel = rmipQueryModel;
			this._groupSelectModel = groupSelectModel;
			this._titlebarModel = titlebarModel;
			this._monitorGenListModel = monitorGenListModel;
			this._calibrationFirstGenListModel = calibrationFirstGenListModel;
			this._calibrationSecondGenListModel = calibrationSecondGenListModel;
			this._firmwareGenListModel = firmwareGenListModel;
			this._settingNameGenListModel = settingNameGenListModel;
			this._tabGroupModel = tabGroupModel;

			Loaded = new ReactiveCommand().AddTo(_disposables);
			Loaded.Subscribe(() =>
			{
				// A synchronized property writes through to the model, so setting Value to false
				// hides the tree for every view bound to the model.
				IsVisibleTree = _treeModel.IsVisibleTree
				.ToReactivePropertyAsSynchronized(isVisible => isVisible.Value, ReactivePropertyMode.Default).AddTo(_disposables);
				IsVisibleTree.Value = false;

				IsEnabledItemOptions = _titlebarModel.IsEnabledItemOptions
				.ToReactivePropertyAsSynchronized(isEnabled => isEnabled.Value, ReactivePropertyMode.Default).AddTo(_disposables);
				IsEnabledItemOptions.Value = false;

				IsVisibleProcessing = _processingModel.IsVisibleProcessing
					.ToReactivePropertyAsSynchronized(isVisible => isVisible.Value, ReactivePropertyMode.Default).AddTo(_disposables);

				// The lists are emptied on every load, before any new search can fill them.
				_monitorGenListModel.ClearList();
				_calibrationFirstGenListModel.ClearList();
				_calibrationSecondGenListModel.ClearList();
				_firmwareGenListModel.ClearList();
				_settingNameGenListModel.ClearList();

				IsEnabledTab = _tabGroupModel.IsEnabledTab
					.ToReactivePropertyAsSynchronized(isEnabled => isEnabled.Value, ReactivePropertyMode.Default).AddTo(_disposables);
				IsEnabledTab.Value = true;

				IsVisibleProcessing.Value = false;
			});

			this._regionManager = rm;

			Click = new ReactiveCommand().AddTo(_disposables);
			Click.Subscribe(() =>
			{
				// Clears any earlier no-microphone message before the next search.
				ErrorMessage.Value = "";
				// IsVisibleProcessing exists only after Loaded has run and is nulled by the detach
				// entry, hence the check.
				if(IsVisibleProcessing != null)
				{
					IsVisibleProcessing.Value = true;
				}
				_rmipQueryModel.Search();
			});

			// Unlike the Loaded bindings, this is synchronized in the constructor; setting it to
			// false also clears the model's flag.
			IsFinishRmipQuery = _rmipQueryModel.IsFinishRmipQuery
				.ToReactivePropertyAsSynchronized(isFinish => isFinish.Value , ReactivePropertyMode.Default).AddTo(_disposables);
			IsFinishRmipQuery.Value = false;
			OnFinishRmipQuery = new ReactiveCommand().AddTo(_disposables);
			OnFinishRmipQuery.Subscribe(() =>
			{
				FinishProc();
			});

			ErrorMessage = new ReactivePropertySlim<string>("").AddTo(_disposables);

			this._commonDetachModel = commonDetachModel;
			// Registers this instance with the shared detach model so that its DetachProc can
			// clear this view model's members.
			var info = new SearchBlockLaunchDetachModelInfo
			{
				Target = this
			};
			_commonDetachModel.DetachList.Add(info);
		}

		void IDisposable.Dispose()
		{
			_disposables.Dispose();
		}

		private void FinishProc()
		{
			if(IsVisibleProcessing != null)
			{
				IsVisibleProcessing.Value = false;
			}
			_rmipQueryModel.FinishProc();
			// A non-empty first list detaches and navigates on. An empty one shows the message and
			// sets IsFinishRmipQuery back to false, which also resets the model's flag.
			if (_rmipQueryModel.ModelSearchListFirst.SearchListFirstData().Count > 0)
			{
				_commonDetachModel.Detach();
				_regionManager.RequestNavigate("TabBlock", "AsSearchBlockFirst");
			}
			else
			{
				ErrorMessage.Value = KMessage_NoMic;
				IsFinishRmipQuery.Value = false;
			}
		}
	}

	/// <summary>
	/// The detach entry for the launch view model casts the target back and nulls each property and
	/// command; it leaves the subscriptions to IDisposable.Dispose.
	/// </summary>
	public class SearchBlockLaunchDetachModelInfo : CommonDetachModelInfo
	{
		public override void DetachProc(object target)
		{
			var cv = (AsSearchBlockLaunchViewModel)target;

			cv.IsVisibleTree = null;
			cv.IsEnabledItemOptions = null;
			cv.IsVisibleProcessing = null;
			cv.IsFinishRmipQuery = null;
			cv.IsEnabledTab = null;
			cv.ErrorMessage = null;

			cv.Loaded = null;
			cv.Click = null;
			cv.OnFinishRmipQuery = null;
		}
	}
}
