/*
 * Holds three observable states for the first calibration page: a nullable all-selected flag and
 * two enable flags. All three start false. They are collected in _disposables and released
 * together by the explicit IDisposable.Dispose.
 */
using System;
using System.Reactive.Disposables;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    /// <summary>
    /// [モデル]キャリブレーションのコントロールの状態（第1画面）
    /// </summary>
    public class CalibrationControlFirstEnableModel : IDisposable
    {
        #region コンストラクタ

        /// <summary>
        /// [コンストラクタ]
        /// </summary>
        public CalibrationControlFirstEnableModel()
        {
            // Nullable, so unlike the two flags below it can also hold null as a third state. It
            // starts at false, not null.
            IsAllSelected = new ReactiveProperty<bool?>(false).AddTo(_disposables);
            // Both enable flags start false, so whatever binds to them stays disabled until other
            // code sets them true.
            IsEnableCalButton = new ReactiveProperty<bool>(false).AddTo(_disposables);
            IsEnableSelectAll = new ReactiveProperty<bool>(false).AddTo(_disposables);
        }

        #endregion
        
        #region プロパティ

        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool?> IsAllSelected { get; set; }
        
        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsEnableCalButton { get; set; }

        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsEnableSelectAll { get; set; }        
        
        #endregion
        #region 非UIロジック

        /// <summary>
        /// [非UIロジック]
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        #endregion
        
        #region 実装 IDisposable

        /// <summary>
        /// [実装 IDisposable]
        /// </summary>
        void IDisposable.Dispose() => _disposables.Dispose();

        #endregion



    }
}
