using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    /// <summary>
    /// [モデル]Exportボタンの状態
    /// </summary>
    public class ExportButtonEnableModel : IDisposable
    {
        #region プロパティ

        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsEnableButton { get; set; }
        
        #endregion
        
        #region コンストラクタ

        /// <summary>
        /// [コンストラクタ]
        /// </summary>
        public ExportButtonEnableModel(ExportModel exportModel)
        {
            // This starts as false, so the Export button begins disabled. It is disposed through
            // _disposables, and Dispose is only reachable through an IDisposable reference.
            IsEnableButton = new ReactiveProperty<bool>().AddTo(_disposables);

            // Enabled while at least one export row is selected, re-checked on every tick and
            // whenever the rows are replaced.
            var rows = exportModel.ExportData();
            rows.ObserveElementObservableProperty(x => x.IsSelected).Select(_ => Unit.Default)
                .Merge(rows.CollectionChangedAsObservable().Select(_ => Unit.Default))
                .Subscribe(_ => IsEnableButton.Value = rows.Any(x => x.IsSelected.Value))
                .AddTo(_disposables);
        }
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
