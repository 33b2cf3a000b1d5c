/*
 * Owns the first list as one ReactiveCollection created once; CalibrationListFirstData returns
 * that same instance, so every caller reads and changes the same rows.
 */
using Reactive.Bindings;

namespace Norvilia.Models
{
    public class CalibrationListFirstModel
    {

        private readonly ReactiveCollection<CalibrationListFirstInfo> _calibrationFirstData;

        public CalibrationListFirstModel()
        {
            _calibrationFirstData = new ReactiveCollection<CalibrationListFirstInfo>();
        }

        public ReactiveCollection<CalibrationListFirstInfo> CalibrationListFirstData()
        {
            return _calibrationFirstData;
        }

    }
}
