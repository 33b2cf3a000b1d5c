/*
 * Ties the about pane to the main page dialog and to the shared detach model. The constructor
 * links IsVisibleDialog to the dialog model's flag and wires two commands: Click hides the dialog
 * and runs the detach model, and Loaded captures the pane from the event source and loads its rich
 * text. The constructor also adds an AboutPaneDetachModelInfo that targets this instance to
 * DetachList, so detaching calls DisposeProc and then nulls the public properties. Loaded must run
 * before DisposeProc, because DisposeProc uses the pane captured there.
 */
using Norvilia.Models;
using Norvilia.Views;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;

namespace Norvilia.ViewModels
{
	[RegionMemberLifetime(KeepAlive = false)]
	public class AsAboutPaneViewModel : Prism.Mvvm.BindableBase, IDisposable
	{
		// MainPageの可用性
		public ReactiveProperty<bool> IsVisibleDialog { get; set; }

		private readonly MainPageDialogModel _dialogModel;
		private readonly CommonDialogDetachModel _commonDetachModel;

		private readonly CompositeDisposable _disposables = new CompositeDisposable();

		private AsAboutPane _aboutPane;

		public ReactiveCommand Click { get; set; }

		public ReactiveCommand<RoutedEventArgs> Loaded { get; set; }

		public AsAboutPaneViewModel(MainPageDialogModel dialogModel, CommonDialogDetachModel commonDetachModel)
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();

			// メインページの可用性
			this._dialogModel = dialogModel;
			// The synchronized property writes back to the dialog model, so setting it false in
			// HideDialog also changes the model's flag.
			this.IsVisibleDialog = this._dialogModel.IsVisibleDialog.ToReactivePropertyAsSynchronized(isVisible => isVisible.Value).AddTo(this._disposables);

			// Dialogを閉じて、Detachモデルを呼び出す
			this.Click = new ReactiveCommand().AddTo(this._disposables);
			this.Click.Subscribe(() => {
				this.HideDialog();
			});

			// Detachモデルを設定する
			this._commonDetachModel = commonDetachModel;
			AboutPaneDetachModelInfo aboutPaneDetachModelInfo = new AboutPaneDetachModelInfo {
				Target = this
			};
			this._commonDetachModel.DetachList.Add(aboutPaneDetachModelInfo);

			// 画面起動通知
			this.Loaded = new ReactiveCommand<RoutedEventArgs>().AddTo(this._disposables);
			this.Loaded.Subscribe(e => {
				// The pane comes from the event source rather than from injection, so it is known
				// only after the view has loaded.
				this._aboutPane = e.Source as AsAboutPane;
				this._aboutPane.CommandLoadRtf();
			});
		}

		void IDisposable.Dispose()
		{
			this._disposables.Dispose();
		}

		// Windowを閉じる
		private void HideDialog()
		{
			if (this.IsVisibleDialog != null)
			{
				this.IsVisibleDialog.Value = false;
			}

			// Detach処理を呼び出す
			this._commonDetachModel.Detach();
		}

		// 後始末
		public void DisposeProc()
		{
			this._aboutPane.CommandUnloadRtf();
			this._disposables.Dispose();
		}
    }

	// デタッチ処理
	public class AboutPaneDetachModelInfo : CommonDetachModelInfo
	{
		public override void DetachProc(object target)
		{
			AsAboutPaneViewModel asAboutPaneViewModel = (AsAboutPaneViewModel)target;
			asAboutPaneViewModel.DisposeProc();

			asAboutPaneViewModel.IsVisibleDialog = null;
			asAboutPaneViewModel.Click = null;
			asAboutPaneViewModel.Loaded = null;
	  	}
    }
}
