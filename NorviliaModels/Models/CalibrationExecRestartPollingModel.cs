/*
 * Restarts row polling on request: other models raise RequestRestartPolling, and Exec clears it
 * and starts CalibrationFirstPollingModel with the given path strings.
 */
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;

namespace Norvilia.Models
{
    public class CalibrationExecRestartPollingModel : IDisposable
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        //
        // Public functions.
        //
        public CalibrationExecRestartPollingModel(CalibrationFirstPollingModel calibrationFirstPollingModel)
        {
            _calibrationFirstPollingModel = calibrationFirstPollingModel;

            RequestRestartPolling = new ReactiveProperty<bool>(mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe).AddTo(_disposables);
            RequestRestartPolling.Value = false;
        }
        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        public ReactiveProperty<bool> RequestRestartPolling { get; set; }

        public void Exec(string pathOne, string pathTwo, string pathThree)
        {
            // Cleared first because the property only pushes changes, so a later true would go
            // unseen if the flag were still true.
            RequestRestartPolling.Value = false;
            _calibrationFirstPollingModel.StartPolling(pathOne, pathTwo, pathThree);
        }

        private readonly CalibrationFirstPollingModel _calibrationFirstPollingModel;
    }
}
