/*
 * Owns the second list as one ReactiveCollection created once; CalibrationListSecondData returns
 * that same instance, so all callers share the same rows.
 */
using Reactive.Bindings;

namespace Norvilia.Models
{
    public class CalibrationListSecondModel
    {

        private readonly ReactiveCollection<CalibrationListSecondInfo> _calibrationSecondData;

        public CalibrationListSecondModel()
        {
            _calibrationSecondData = new ReactiveCollection<CalibrationListSecondInfo>();
        }

        public ReactiveCollection<CalibrationListSecondInfo> CalibrationListSecondData()
        {
            return _calibrationSecondData;
        }

    }
}
