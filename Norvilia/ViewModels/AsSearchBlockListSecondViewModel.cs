/*
 * Drives the second search-result list, with its rows, a tri-state select-all box and per-row
 * controls. The view calls the Action properties with a row object when a checkbox is clicked or a
 * text box loses focus. User and password changes go to the password row model together with
 * CallbackFinishRow. Every path ends by asking the button model to re-evaluate the search button.
 * The setup button opens the row's address in Chrome. Loaded starts password polling, and the
 * detach entry disposes the subscriptions before nulling members.
 */
using System;
using System.Linq;
using Norvilia.Models;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Prism.Regions;
using System.Diagnostics;
using System.Reactive.Disposables;

namespace Norvilia.ViewModels
{
	/// <summary>
	/// KeepAlive = false removes the view from its region on navigation away.
	/// </summary>
	[RegionMemberLifetime(KeepAlive = false)]
	public class AsSearchBlockListSecondViewModel : BindableBase, IDisposable
	{
		private readonly SearchListSecondModel _searchListSecondModel;
		private readonly SearchCgiPasswordRowModel _searchCgiCryptokeyRowModel;
		private readonly SearchCgiPasswordPollingModel _searchCgiPasswordPollingModel;
		private readonly SearchButtonSecondEnableModel _searchButtonSecondEnableModel;
		private readonly CommonLayerZeroDetachModel _commonDetachModel;

		/// <summary>
		/// This is the model's row collection as returned; IsAllSelected watches each row's
		/// IsSelected.
		/// </summary>
		public ReactiveCollection<SearchListSecondInfo> SearchListSecondData { get; set; }
		public ReactiveProperty<bool?> IsAllSelected { get; set; }

		public ReactiveCommand Loaded { get; set; }
		public ReactiveCommand SelAllClick { get; set; }

		private readonly System.Reactive.Disposables.CompositeDisposable _disposables = new System.Reactive.Disposables.CompositeDisposable();

		private readonly string KMessage_LaunchChromeError = "Cannot launch Google Chrome.";

		public AsSearchBlockListSecondViewModel(SearchListSecondModel searchListSecondModel, SearchCgiPasswordRowModel searchCgiCryptokeyRowModel,
				SearchCgiPasswordPollingModel searchCgiPasswordPollingModel, SearchButtonSecondEnableModel searchButtonSecondEnableModel, CommonLayerZeroDetachModel commonDetachModel)
		{
			// Forces a full collection and runs pending finalizers before this instance builds its
			// bindings.
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
			System.GC.Collect();

			this._searchListSecondModel = searchListSecondModel;
			this._searchCgiCryptokeyRowModel = searchCgiCryptokeyRowModel;
			this._searchCgiPasswordPollingModel = searchCgiPasswordPollingModel;
			this._searchButtonSecondEnableModel = searchButtonSecondEnableModel;

			// ConstructIsSelected reads SearchListSecondData, so the collection must be fetched
			// first.
			ConstructSearchListSecondModel();
			LoadedProc();

			this._commonDetachModel = commonDetachModel;
			var info = new SearchBlockListSecondDetachModelInfo
			{
				Target = this
			};
			_commonDetachModel.DetachList.Add(info);
		}

		void IDisposable.Dispose()
		{
			_disposables.Dispose();
		}

		private void ConstructSearchListSecondModel()
		{
			SearchListSecondData = _searchListSecondModel.SearchListSecondData();
			ConstructIsSelected();

			SelAllClick = new ReactiveCommand().AddTo(_disposables);
			SelAllClick.Subscribe(() =>
			{
				SelAllClickProc();
			});
		}

		private void ConstructIsSelected()
		{
			// Any row's IsSelected change emits, and each emission recomputes the aggregate over
			// all rows.
			IsAllSelected = SearchListSecondData
				.ObserveElementObservableProperty(x => x.IsSelected)
				.Select(x => IsSelected_OneToAll())
				.ToReactiveProperty()
				.AddTo(_disposables);

			// This pushes the aggregate back down to the rows. Setting every row to the same value
			// yields the same aggregate, so the default distinct mode stops it from feeding back.
			IsAllSelected.Subscribe(x =>
			{
				IsSelected_AllToOne(x);
			}).AddTo(_disposables);
		}

		/// <summary>
		/// Rows true,true give true; false,false give false; true,false give null. With no rows,
		/// the first All holds vacuously, giving true.
		/// </summary>
		private bool? IsSelected_OneToAll()
		{
			if (SearchListSecondData.All(y => y.IsSelected.Value) == true)
				return true;
			if (SearchListSecondData.All(y => !y.IsSelected.Value) == true)
				return false;
			return null;
		}

		/// <summary>
		/// A null value, the mixed state, changes no row.
		/// </summary>
		private void IsSelected_AllToOne(bool? isAllSelected)
		{
			if (isAllSelected == true)
			{
				// ToList supplies List.ForEach over the current rows.
				SearchListSecondData.ToList().ForEach(r => r.IsSelected.Value = true);
				return;
			}
			if (isAllSelected == false)
			{
				SearchListSecondData.ToList().ForEach(r => r.IsSelected.Value = false);
				return;
			}
		}

		private void LoadedProc()
		{
			// Each Loaded raised by the view starts the polling model's polling.
			Loaded = new ReactiveCommand().AddTo(_disposables);
			Loaded.Subscribe(() => 
			{
				_searchCgiPasswordPollingModel.StartPolling();
			});
		}

		/// <summary>
		/// Each getter returns a new delegate bound to this instance, which the view invokes with
		/// the clicked row.
		/// </summary>
		public Action<object> CallbackSelCheckBoxClick
		{
			get
			{
				return new Action<object>(SelCheckBoxClickCallback);
			}
		}

		private void SelCheckBoxClickCallback(object modelInfo)
		{
			_searchButtonSecondEnableModel.SetEnableSearchButton();
		}

		public Action<object> CallbackUserCheckBoxClick
		{
			get
			{
				return new Action<object>(UserCheckBoxClickCallback);
			}
		}

		private void UserCheckBoxClickCallback(object modelInfo)
		{
			// The as cast yields null for any argument that is not a SearchListSecondInfo, and
			// that null is passed on to UpdateState.
			SearchListSecondInfo info = modelInfo as SearchListSecondInfo;

			// Hands the model CallbackFinishRow, which re-evaluates the search button whenever the
			// model invokes it.
			_searchCgiCryptokeyRowModel.UpdateState(info, CallbackFinishRow);
		}

		public Action<object> CallbackUserTextBoxLostFocus
		{
			get
			{
				return new Action<object>(UserTextBoxLostFocusCallback);
			}
		}

		private void UserTextBoxLostFocusCallback(object modelInfo)
		{
			SearchListSecondInfo info = modelInfo as SearchListSecondInfo;

			_searchCgiCryptokeyRowModel.UpdateState(info, CallbackFinishRow);
		}

		public Action<object> CallbackPassCheckBoxClick
		{
			get
			{
				return new Action<object>(PassCheckBoxClickCallback);
			}
		}

		private void PassCheckBoxClickCallback(object modelInfo)
		{
			SearchListSecondInfo info = modelInfo as SearchListSecondInfo;

			_searchCgiCryptokeyRowModel.UpdateState(info, CallbackFinishRow);
		}

		public Action<object> CallbackPassTextBoxLostFocus
		{
			get
			{
				return new Action<object>(PassTextBoxLostFocusCallback);
			}
		}

		private void PassTextBoxLostFocusCallback(object modelInfo)
		{
			SearchListSecondInfo info = modelInfo as SearchListSecondInfo;

			_searchCgiCryptokeyRowModel.UpdateState(info, CallbackFinishRow);
		}

		public Action CallbackFinishRow
		{
			get
			{
				return new Action(FinishRowCallback);
			}
		}

		private void FinishRowCallback()
		{
			_searchButtonSecondEnableModel.SetEnableSearchButton();
		}

		/// <summary>
		/// Row selection is already handled through IsAllSelected, so the command only re-evaluates
		/// the search button.
		/// </summary>
		private void SelAllClickProc()
		{
			_searchButtonSecondEnableModel.SetEnableSearchButton();
		}

		public Action<object> CallbackSetupClick
		{
			get
			{
				return new Action<object>(SetupClickCallback);
			}
		}

		private void SetupClickCallback(object modelInfo)
		{
			// Forces a collection and runs finalizers before starting the browser process.
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
			System.GC.Collect();

			SearchListSecondInfo info = modelInfo as SearchListSecondInfo;
			string address = info.IpAddress.Value;

			ExecuteLaunchBrowser("http://" + address + "/", info);
		}

		private void ExecuteLaunchBrowser(string url, SearchListSecondInfo searchListSecondInfo)
		{
			// Looks for Chrome only under the 32-bit Program Files folder.
			string chromePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86) + "\\Google\\Chrome\\Application\\chrome.exe";
			LaunchChrome(chromePath, url, searchListSecondInfo);
		}

		private void LaunchChrome(string chromePath, string url, SearchListSecondInfo searchListSecondInfo)
		{
			ProcessStartInfo info = new ProcessStartInfo();
			info.FileName = chromePath;
			// Double quotes are stripped from the URL, then it is wrapped in quotes so Chrome
			// receives it as one argument.
			info.Arguments = "\"" + url.Replace("\"", "") + "\"";
			try
			{
				// Any exception from starting the process is caught, and the error text goes into
				// the row's Status instead.
				System.Diagnostics.Process.Start(info);
			}
			catch(Exception)
			{
				searchListSecondInfo.Status.Value = KMessage_LaunchChromeError;
				return;
			}
		}
	}

	/// <summary>
	/// The detach entry disposes first, ending every subscription, then nulls the select-all flag
	/// and both commands; SearchListSecondData is left as it is.
	/// </summary>
	public class SearchBlockListSecondDetachModelInfo : CommonDetachModelInfo
	{
		public override void DetachProc(object target)
		{
			var cv = (AsSearchBlockListSecondViewModel)target;
			((IDisposable)cv).Dispose();

			cv.IsAllSelected = null;
			cv.Loaded = null;
			cv.SelAllClick = null;
		}
	}
}
