/*
 * Hosts the main page's overlay regions and title-bar state, mirroring visibility and enable flags
 * from models two-way. The constructor binds dialog, processing and message-box visibility; Loaded
 * binds the menu flags and dialog type, enables both menu flags and empties the DialogBlock and
 * ProcessingBlock regions. The Show commands navigate a named region to its view and the Hide
 * commands remove every view from it, so each overlay is present only between its Show and Hide.
 */
using Norvilia.Models;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;

namespace Norvilia.ViewModels
{
	[RegionMemberLifetime(KeepAlive = false)]
	public class AsMainPageViewModel : BindableBase, IDisposable
	{
		private readonly IRegionManager _regionManager;
		private readonly MainPageDialogModel _dialogModel;
		private readonly MainPageProcessingModel _processingModel;
		private readonly MainPageMessageBoxModel _messageBoxModel;
		private readonly MainPageTitlebarModel _titlebarModel;

		public ReactiveProperty<bool> IsVisibleDialog { get; set; }

		public ReactiveProperty<string> DialogType { get; set; }

		public ReactiveProperty<bool> IsVisibleProcessing { get; set; }

		public ReactiveProperty<bool> IsVisibleMessageBox { get; set; }

		public ReactiveProperty<bool> IsEnabledMenu { get; set; }

		public ReactiveProperty<bool> IsEnabledItemOptions { get; set; }

		public ReactiveCommand Loaded { get; }

		public ReactiveCommand TitlebarMenuEnabled { get; }

		public ReactiveCommand TitlebarMenuDisabled { get; }

		public ReactiveCommand ShowDialog { get; }

		public ReactiveCommand HideDialog { get; }

		public ReactiveCommand ShowProcessing { get; }

		public ReactiveCommand HideProcessing { get; }

		public ReactiveCommand ShowMessageBox { get; }

		public ReactiveCommand HideMessageBox { get; }

		private readonly CompositeDisposable _disposables = new CompositeDisposable();

		public AsMainPageViewModel(IRegionManager rm, 
			MainPageDialogModel dialogModel, 
			MainPageProcessingModel processingModel, 
			MainPageTitlebarModel titlebarModel, 
			MainPageMessageBoxModel messageBoxModel)
		{
			_regionManager = rm;
			_dialogModel = dialogModel;
			_processingModel = processingModel;
			_titlebarModel = titlebarModel;
			_messageBoxModel = messageBoxModel;

			// These three are bound at construction, unlike the menu and dialog-type properties,
			// which wait for Loaded.
			IsVisibleDialog = _dialogModel.IsVisibleDialog
				.ToReactivePropertyAsSynchronized(isVisible => isVisible.Value)
				.AddTo(_disposables);

			IsVisibleProcessing = _processingModel.IsVisibleProcessing
				.ToReactivePropertyAsSynchronized(isVisible => isVisible.Value)
				.AddTo(_disposables);

			IsVisibleMessageBox = _messageBoxModel.IsVisibleMessageBox
				.ToReactivePropertyAsSynchronized(isVisible => isVisible.Value)
				.AddTo(_disposables);

			Loaded = new ReactiveCommand().AddTo(_disposables);
			Loaded.Subscribe(() =>
			{
				// Setting true writes through to the titlebar model, so the menu starts enabled
				// whatever the model held before.
				IsEnabledMenu = _titlebarModel.IsEnabledMenu.ToReactivePropertyAsSynchronized(isEnabled => isEnabled.Value)
					.AddTo(_disposables);
				IsEnabledMenu.Value = true;

				IsEnabledItemOptions = _titlebarModel.IsEnabledItemOptions.ToReactivePropertyAsSynchronized(isEnabled => isEnabled.Value)
					.AddTo(_disposables);
				IsEnabledItemOptions.Value = true;

				// DialogType stays null until this point, so ShowDialog expects Loaded to have run
				// first.
				DialogType = _dialogModel.Type.ToReactivePropertyAsSynchronized(type => type.Value).AddTo(_disposables);

				// Clears leftover views so no dialog or processing overlay shows when the page
				// loads.
				_regionManager.Regions["DialogBlock"].RemoveAll();

				_regionManager.Regions["ProcessingBlock"].RemoveAll();
			});

			TitlebarMenuEnabled = new ReactiveCommand().AddTo(_disposables);
			TitlebarMenuEnabled.Subscribe(() =>
			{
				// Before Loaded, IsEnabledMenu is null and both title-bar commands do nothing.
				if (IsEnabledMenu != null) IsEnabledMenu.Value = true;
			});
			TitlebarMenuDisabled = new ReactiveCommand().AddTo(_disposables);
			TitlebarMenuDisabled.Subscribe(() =>
			{
				if (IsEnabledMenu != null) IsEnabledMenu.Value = false;
			});

			ShowDialog = new ReactiveCommand().AddTo(_disposables);
			ShowDialog.Subscribe(() =>
			{
				// Example: a type of "browser" navigates to AsDialogBlockOutClose; any other value
				// gets AsDialogBlock.
				if (DialogType.Value == "browser")
				{
					_regionManager.RequestNavigate("DialogBlock", "AsDialogBlockOutClose");
				}
				else
				{
					_regionManager.RequestNavigate("DialogBlock", "AsDialogBlock");
				}
			});

			HideDialog = new ReactiveCommand().AddTo(_disposables);
			HideDialog.Subscribe(() =>
			{
				// Removing all views hides the overlay; a later ShowDialog navigates the region
				// afresh.
				_regionManager.Regions["DialogBlock"].RemoveAll();
			});

			ShowProcessing = new ReactiveCommand().AddTo(_disposables);
			ShowProcessing.Subscribe(() =>
			{
				_regionManager.RequestNavigate("ProcessingBlock", "AsProcessingBlock");
			});

			HideProcessing = new ReactiveCommand().AddTo(_disposables);
			HideProcessing.Subscribe(() =>
			{
				_regionManager.Regions["ProcessingBlock"].RemoveAll();
			});

			// Unlike the dialog and processing regions, the message-box region is not cleared in
			// Loaded, only by HideMessageBox.
			ShowMessageBox = new ReactiveCommand().AddTo(_disposables);
			ShowMessageBox.Subscribe(() => 
			{
				_regionManager.RequestNavigate("MessageBoxBlock", "AsMessageBoxBlock");
			});

			HideMessageBox = new ReactiveCommand().AddTo(_disposables);
			HideMessageBox.Subscribe(() => 
			{
				_regionManager.Regions["MessageBoxBlock"].RemoveAll();
			});
		}

		/// <summary>
		/// Reachable only through IDisposable; releases every command and two-way binding created
		/// above, including those added in Loaded.
		/// </summary>
		void IDisposable.Dispose()
		{
			_disposables.Dispose();
		}
	}
}
