/*
 * Backs a list of network-setting rows and a LaunchBrowser command that opens a URL, passed as the
 * command parameter, in a browser at a fixed path. The rows come from SettingListNetworkModel at
 * construction. The instance also registers in the shared detach list, whose DetachProc clears
 * only IsAllSelected.
 */
using Norvilia.Models;
using Norvilia.Services;
using Prism.Commands;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Diagnostics;
using System.Reactive.Disposables;

namespace Norvilia.ViewModels
{
    [Prism.Regions.RegionMemberLifetime(KeepAlive = false)]
    public class AsSettingBlockListNetworkViewModel :
        BindableBase, IDisposable
    {
        public ReactiveCollection<SettingListNetworkInfo>
            SettingListNetworkData
        { get; set; }
        public ReactiveProperty<Nullable<bool>> IsAllSelected
        { get; set; }

        readonly private SettingListNetworkModel _settingListNetworkModel = null;
        readonly private CompositeDisposable _disposables =
            new CompositeDisposable();
        //----------------------------------------------------------------------
        // Commands
        // 
        private DelegateCommand<object> _launchBrowser;
        /// <summary>
        /// Created on first read and reused afterwards. CanExecuteLaunchBrowser always returns
        /// true, so the command is never disabled.
        /// </summary>
        public DelegateCommand<object> LaunchBrowser
        {
            get
            {
                return _launchBrowser ??
                    (_launchBrowser = new DelegateCommand<object>(
                        ExecuteLaunchBrowser, CanExecuteLaunchBrowser));
            }
        }

        readonly CommonLayerOneDetachModel _commonDetachModel = null;
        //======================================================================

        //----------------------------------------------------------------------
        //
        // Confstractor
        //
        public AsSettingBlockListNetworkViewModel(
            SettingListNetworkModel settingListNetworkModel,
            CommonLayerOneDetachModel commonDetachModel)
        {
            // A full collection, then a wait for finalizers, then a second collection, the same
            // sequence that runs again on each launch.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            _settingListNetworkModel = settingListNetworkModel;
            ConstructSettingListNetworkModel();
            //
            _commonDetachModel = commonDetachModel;
            var detach = new SettingBlockListNetworkDetachModelInfo()
            {
                Target = this
            };
            _commonDetachModel.DetachList.Add(detach);
        }
        //----------------------------------------------------------------------
        //
        // Desstractor
        //
        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        private void ConstructSettingListNetworkModel()
        {
            // Create ObservableCollection n dive Model.
            SettingListNetworkData =
                _settingListNetworkModel.SettingListNetworkData();
        }

        private void ExecuteLaunchBrowser(object parameter)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // A parameter that is not a string becomes null, which starts the browser with no
            // arguments.
            var url = parameter as string;
            string chromePath =
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) +
                @"\Google\Chrome\Application\chrome.exe";
            LaunchChrome(chromePath, url);
        }

        private bool CanExecuteLaunchBrowser(object parameter)
        {
            return true;
        }

        private void LaunchChrome(string chromePath, string url)
        {
            // Errors from Process.Start, such as a missing executable, are not caught here and
            // reach the command's caller. The URL is stripped of quotes and wrapped in quotes as a
            // single argument.
            Process.Start(new ProcessStartInfo()
            {
                FileName = chromePath,
                Arguments = url == null
                    ? null
                    : "\"" + url.Replace("\"", string.Empty) + "\""
            });
        }
    }

    public class SettingBlockListNetworkDetachModelInfo :
        CommonDetachModelInfo
    {
        /// <summary>
        /// Clears only IsAllSelected on the target, leaving the row collection and the command set.
        /// </summary>
        public override void DetachProc(object target)
        {
            ((AsSettingBlockListNetworkViewModel)target).IsAllSelected
                = null;
        }
    }
}
