/*
 * Rebuilds the second calibration list from the first. It clears the second list, then adds a new
 * row, in the same order, for each first-list row that is both selected and enabled. Each new row
 * copies the signal, name, IP, description, output level, limiter and page-two result, and starts
 * with a gain of 0. ClearList empties the second list without touching the first.
 */
namespace Norvilia.Models
{
    public class CalibrationSecondGenListModel
    {
        private readonly CalibrationListFirstModel _calibrationFirstModel;
        private readonly CalibrationListSecondModel _calibrationSecondModel;

        public CalibrationSecondGenListModel(
            CalibrationListFirstModel calibrationFirstModel,
            CalibrationListSecondModel calibrationSecondModel
        )
        {
            _calibrationFirstModel = calibrationFirstModel;
            _calibrationSecondModel = calibrationSecondModel;
        }

        public void SetCalibrationListSecondModel()
        {
            var calibrationFirstCollection = _calibrationFirstModel.CalibrationListFirstData();

            var calibrationSecondCollection = _calibrationSecondModel.CalibrationListSecondData();
            // Rows from any earlier build are dropped, so rows deselected since then disappear.
            calibrationSecondCollection.Clear();

            foreach (var calibrationFirstInfo in calibrationFirstCollection)
            {
                // 選択状態かつ有効化のみ処理
                if (calibrationFirstInfo.IsSelected.Value &&
                    calibrationFirstInfo.IsEnabled.Value)
                {
                    // The initialiser lambda captures its own calibrationFirstInfo, because
                    // foreach declares a fresh variable on each iteration.
                    var calibrationSecondInfo = new CalibrationListSecondInfo((CalibrationListSecondInfo dst) =>
                    {
                        dst.Name.Signal.Value = calibrationFirstInfo.Name.Signal.Value;
                        dst.Name.Name.Value = calibrationFirstInfo.Name.Name.Value;
                        dst.Name.IpAddress.Value = calibrationFirstInfo.Name.IpAddress.Value;
                        dst.Description.Value = calibrationFirstInfo.Description.Value;
                        dst.OutputLevel.Value = calibrationFirstInfo.OutputLevel.Value;
                        dst.Limiter.Value = calibrationFirstInfo.Limiter.Value;
                        dst.GainSetting.Value = 0;
                        // ResultForPageTwo holds "Failed" for rows whose all-mute request failed.
                        dst.Result.Value = calibrationFirstInfo.ResultForPageTwo.Value;
                        return;
                    });

                    calibrationSecondCollection.Add(calibrationSecondInfo);
                }
            }
        }

        public void ClearList()
        {
            var collection = _calibrationSecondModel.CalibrationListSecondData();

            collection.Clear();
        }
    }
}
