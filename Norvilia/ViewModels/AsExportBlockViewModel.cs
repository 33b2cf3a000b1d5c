/*
 * View model of the export page. The rows come from ExportModel, and the export button's enable
 * flag mirrors ExportButtonEnableModel. Each Loaded binds the tree-visibility and item-options
 * flags to their shared models, sets both true and asks GroupSelectModel to refill the rows.
 * ExportClick asks for a target path and passes it to ExportModel.Export. Every subscription goes
 * into _disposables and is released in Dispose.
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
    /// <summary>
    /// The export page: the selected tree node's devices, and Export to write the ticked ones'
    /// config entries to a file the user chooses.
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsExportBlockViewModel : BindableBase, IDisposable
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        private readonly MainPageTreeModel _treeModel;
        private readonly MainPageTitlebarModel _titlebarModel;
        private readonly ExportModel _exportModel;
        private readonly ExportButtonEnableModel _exportButtonEnableModel;
        private readonly GroupSelectModel _groupSelectModel;

        public ReactiveCollection<ExportInfo> ExportData { get; set; }

        public ReactiveProperty<bool> IsVisibleTree { get; set; }

        public ReactiveProperty<bool> IsEnabledItemOptions { get; set; }

        public ReactiveProperty<bool> IsEnableExportButton { get; set; }

        public ReactiveCommand Loaded { get; }

        public ReactiveCommand ExportClick { get; }

        public AsExportBlockViewModel(MainPageTreeModel treeModel, MainPageTitlebarModel titlebarModel,
            ExportModel exportModel, ExportButtonEnableModel exportButtonEnableModel, GroupSelectModel groupSelectModel)
        {
            _treeModel = treeModel;
            _titlebarModel = titlebarModel;
            _exportModel = exportModel;
            _exportButtonEnableModel = exportButtonEnableModel;
            _groupSelectModel = groupSelectModel;

            ExportData = _exportModel.ExportData();

            // Kept in step both ways, so the button follows the shared flag as soon as the view
            // model exists, before Loaded.
            IsEnableExportButton = _exportButtonEnableModel.IsEnableButton
                .ToReactivePropertyAsSynchronized(isEnable => isEnable.Value).AddTo(_disposables);

            Loaded = new ReactiveCommand().AddTo(_disposables);
            // Until Loaded first runs, IsVisibleTree and IsEnabledItemOptions are null. Each run
            // binds fresh synchronized properties and adds them to _disposables. Writing true
            // through them sets the shared models' flags, which shows the tree and enables the
            // item options outside this page too.
            Loaded.Subscribe(() =>
            {
                IsVisibleTree = _treeModel.IsVisibleTree
                    .ToReactivePropertyAsSynchronized(isVisible => isVisible.Value).AddTo(_disposables);
                IsVisibleTree.Value = true;

                IsEnabledItemOptions = _titlebarModel.IsEnabledItemOptions
                    .ToReactivePropertyAsSynchronized(isEnabled => isEnabled.Value).AddTo(_disposables);
                IsEnabledItemOptions.Value = true;

                // Replaces the rows with the selected node's devices (CurrentPage is Export).
                _groupSelectModel.SelectedTree(null);
            });

            ExportClick = new ReactiveCommand().AddTo(_disposables);
            ExportClick.Subscribe(() =>
            {
                // The WinForms dialog is modal. Only OK starts the export; cancelling leaves
                // everything unchanged.
                var dialogSave = new System.Windows.Forms.SaveFileDialog();
                if (dialogSave.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    _exportModel.Export(dialogSave.FileName);
                }
            });
        }

        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }
    }
}
