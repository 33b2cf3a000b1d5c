/*
 * Code-behind for the tree control. It forwards TreeViewItem selection and expansion, with the
 * item's GroupInfo data context, to one callback each, which the view model registers through
 * RegSelectedEvent and RegExpandedEvent.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Norvilia.Models;

namespace Norvilia.Views
{
    /// <summary>
    /// AsTreeBlock.xaml の相互作用ロジック
    /// </summary>
    public partial class AsTreeBlock : UserControl
    {
        /// <summary>
        /// Holds a single selection callback; registering again replaces it, and without one,
        /// selections are ignored.
        /// </summary>
        private Action<GroupInfo> _selected;

        private Action<GroupInfo> _expanded;

        /////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// AsTreeBlock を初期化
        /// </summary>
        public AsTreeBlock() => InitializeComponent();
        /// <summary>
        /// 選択されたイベントを登録
        /// </summary>
        /// <param name="selected">イベント</param>
        public void RegSelectedEvent(Action<GroupInfo> selected) => _selected = selected;

        /// <summary>
        /// 展開したイベントを登録
        /// </summary>
        /// <param name="expanded">イベント</param>
        public void RegExpandedEvent(Action<GroupInfo> expanded) => _expanded = expanded;

        /// <summary>
        /// ツリーが選択された時の処理
        /// </summary>
        /// <param name="sender">イベント送信先</param>
        /// <param name="e">イベント内容</param>
        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            // These routed events bubble through ancestor TreeViewItems, so only the item that
            // raised the event passes it on.
            if (sender != e.OriginalSource) return;
            // Assumes each item's DataContext is a GroupInfo; any other type makes this cast
            // throw.
            var selected = (GroupInfo)((TreeViewItem)sender).DataContext;
            _selected?.Invoke(selected);
        }
        /// <summary>
        /// ツリーが展開された時の処理
        /// </summary>
        /// <param name="sender">イベント送信先</param>
        /// <param name="e">イベント内容</param>
        private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            // Same filtering as for selection, so expanding a nested item does not also report its
            // ancestors.
            if (sender != e.OriginalSource) return;
            var expanded = (GroupInfo)((TreeViewItem)sender).DataContext;
            _expanded?.Invoke(expanded);
        }
    }
}
