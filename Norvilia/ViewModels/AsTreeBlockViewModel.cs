/*
 * View model for the tree view. It exposes the group tree from GroupModel, and once the view's
 * Loaded command fires it links the control's selection and expansion callbacks to its own
 * handlers and two-way binds the current group and the processing indicator to shared models.
 * Selecting a node sets the current group, shows the indicator and hands the work to
 * GroupSelectModel, which hides the indicator through a completion callback. Expanding a node
 * reselects the current group or its parent. Subscriptions are collected in _disposables and
 * released on Dispose.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;

using Prism.Mvvm;
using Prism.Regions;

using Norvilia.Models;

using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.ViewModels
{
    /// <summary>
    /// KeepAlive false makes Prism remove the view from its region on navigation instead of keeping
    /// it cached.
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsTreeBlockViewModel : BindableBase, IDisposable
    {
        private readonly IRegionManager _regionManager;
        private readonly GroupModel _groupModel;
        private Views.AsTreeBlock _treeBlock;
        private readonly MainPageTreeModel _mainPageTreeModel;
        private readonly MainPageProcessingModel _processingModel;
        private readonly GroupSelectModel _groupSelectModel;
        public ReactiveCollection<GroupInfo> Root { get; set; }

        public ReactiveCommand<RoutedEventArgs> Loaded { get; }

        public ReactiveProperty<bool> IsVisibleProcessing { get; set; }

        /// <summary>
        /// Holds the command and the synchronized properties so that Dispose detaches them from the
        /// shared models.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public AsTreeBlockViewModel
        (
            IRegionManager rm,
            GroupModel groupModel,
            GroupSelectModel groupSelectModel,
            MainPageTreeModel mainPageTreeModel,
            MainPageProcessingModel processingModel
        )
        {
            // Runs a full collection, waits for finalizers, then collects again so objects
            // released by those finalizers are also reclaimed before this view model is built.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            _regionManager = rm;
            _groupModel = groupModel;
            _groupSelectModel = groupSelectModel;
            _mainPageTreeModel = mainPageTreeModel;
            _processingModel = processingModel;

            Root = _groupModel.Root();
            Loaded = new ReactiveCommand<RoutedEventArgs>().AddTo(_disposables);

            // CurrentGroupInfo and IsVisibleProcessing stay null until this runs, which is why
            // later handlers check IsVisibleProcessing for null.
            Loaded.Subscribe(e =>
            {
                // Source is expected to be the AsTreeBlock control, whose two callbacks are
                // registered next.
                _treeBlock = e.Source as Views.AsTreeBlock;

                _treeBlock.RegSelectedEvent(groupInfo =>
                {
                    SelectedTree(groupInfo);
                });
                _treeBlock.RegExpandedEvent(groupInfo =>
                {
                    ExpandedTree(groupInfo);
                });

                // Two-way synchronized, so assigning CurrentGroupInfo.Value writes through to
                // GroupSelectModel and model changes flow back here.
                CurrentGroupInfo =
                    _groupSelectModel
                        .CurrentGroupInfo
                        .ToReactivePropertyAsSynchronized(
                            groupInfo => groupInfo.Value)
                        .AddTo(_disposables);
                IsVisibleProcessing =
                    _processingModel
                        .IsVisibleProcessing
                        .ToReactivePropertyAsSynchronized(
                            isVisible => isVisible.Value)
                        .AddTo(_disposables);

                // Writes through to MainPageProcessingModel, so the shared indicator is hidden
                // once the view loads.
                IsVisibleProcessing.Value = false;
            });
        }

        void IDisposable.Dispose() => _disposables.Dispose();

        public ReactiveProperty<GroupInfo> CurrentGroupInfo { get; set; }
        /// <summary>
        /// ツリーごとの選択処理
        /// </summary>
        /// <param name="groupInfo">ルートデータ</param>
        private void SelectedTree(GroupInfo groupInfo)
        {
            // One-shot flag: a selection raised while it is set is ignored and the flag is
            // cleared, so only that one selection is skipped.
            if (_mainPageTreeModel.SkipSelectedTree.Value)
            {
                _mainPageTreeModel.SkipSelectedTree.Value = false;
                return;
            }
            // On the second calibration page the indicator is not shown; SelectedTreeMain then
            // switches to the first calibration page.
            if (_groupSelectModel.CurrentPage != GroupSelectModel.PageType.KPage_CalibrationSecond && IsVisibleProcessing != null)
                IsVisibleProcessing.Value = true;
            CurrentGroupInfo.Value = groupInfo;
            SelectedTreeMain();
        }

        private void SelectedTreeMain()
        {
            // A selection made on the second calibration page sends the TabBlock region back to
            // the first calibration view before the selection work runs.
            if (_groupSelectModel.CurrentPage == GroupSelectModel.PageType.KPage_CalibrationSecond)
            {
                _groupSelectModel.CurrentPage = GroupSelectModel.PageType.KPage_CalibrationFirst;
                _regionManager.RequestNavigate("TabBlock", "AsCalibrationBlockFirst");
            }
            // The callback hides the indicator when GroupSelectModel finishes; the null check
            // covers a call before the view has loaded.
            _groupSelectModel.SelectedTree(() =>
            {
                if (IsVisibleProcessing != null)
                    IsVisibleProcessing.Value = false;
            });
        }

        private void ExpandedTree(GroupInfo groupInfo)
        {
            // Nothing is reselected while no group is current.
            if (CurrentGroupInfo.Value == null) return;

            // When the current group has no third index, it is reselected only if it has a second
            // index and the expanded node shares its first index.
            if (CurrentGroupInfo.Value.IndexThree.Value == null)
            {
                if (CurrentGroupInfo.Value.IndexTwo.Value != null &&
                    CurrentGroupInfo.Value.IndexOne.Value == groupInfo.IndexOne.Value)
                {
                    CurrentGroupInfo.Value.IsSelected.Value = true;
                }
            }
            else if (groupInfo.IndexTwo.Value != null)
            {
                // When the current group has a third index and the expanded node a second, both
                // first and second indexes must match.
                if (CurrentGroupInfo.Value.IndexOne.Value == groupInfo.IndexOne.Value &&
                    CurrentGroupInfo.Value.IndexTwo.Value == groupInfo.IndexTwo.Value)
                {
                    CurrentGroupInfo.Value.IsSelected.Value = true;
                }
            }
            else if (CurrentGroupInfo.Value.IndexOne.Value == groupInfo.IndexOne.Value)
            {
                // When the expanded node matches only on the first index, the selection goes to
                // the current group if its parent is expanded, and otherwise to that parent.
                var parent = CurrentGroupInfo.Value.Parent.Value;
                if (parent.IsExpanded.Value)
                {
                    CurrentGroupInfo.Value.IsSelected.Value = true;
                }
                else
                {
                    parent.IsSelected.Value = true;
                }
            }
        }
    }
}
