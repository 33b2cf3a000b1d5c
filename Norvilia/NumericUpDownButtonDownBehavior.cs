/*
 * Lets outside code learn when the mouse is released over a RepeatDownNumericUpDown. On attach,
 * the behavior subscribes to the button's PreviewMouseUp, and on detach it removes that handler.
 * On each release it passes ModelInfo to the CallbackPreviewMouseUp delegate. Both are ordinary
 * dependency properties on the behavior, so they can be bound, and a release is ignored until both
 * are set.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Norvilia
{
    public class NumericUpDownButtonDownBehavior : Behavior<RepeatDownNumericUpDown>
    {
        /// <summary>
        /// 表示依附屬性
        /// </summary>
        /// <returns></returns>
        public static readonly DependencyProperty ModelInfoProperty = DependencyProperty.Register(
            "ModelInfo", typeof(object), typeof(NumericUpDownButtonDownBehavior));
        /// <summary>
        /// 获取或设置模型信息
        /// </summary>
        public object ModelInfo
        {
            get
            {
                return GetValue(ModelInfoProperty);
            }
            set
            {
                SetValue(ModelInfoProperty, value);
            }
        }
        /// <summary>
        /// 表示依附属性
        /// </summary>
        /// <returns></returns>
        public static readonly DependencyProperty CallbackPreviewMouseUpProperty = DependencyProperty.Register(
            "CallbackPreviewMouseUp", typeof(Action<object>), typeof(NumericUpDownButtonDownBehavior));
        /// <summary>
        /// 获取所依附的对象的回调函数
        /// </summary>
        public Action<object> CallbackPreviewMouseUp
        {
            get
            {
                return (Action<object>)GetValue(CallbackPreviewMouseUpProperty);
            }
            set
            {
                SetValue(CallbackPreviewMouseUpProperty, value);
            }
        }
        /// <summary>
        /// 当附加到 Microsoft.Xaml.Behaviors.IAttachedObject 对象时调用。
        /// </summary>
        protected override void OnAttached()
        {
            // The tunnelling PreviewMouseUp is raised before the bubbling mouse-up events that the
            // button handles itself, so this handler still runs on every release, once per release
            // rather than once per repeated Click.
            AssociatedObject.PreviewMouseUp += Button_PreviewMouseUp;
        }
        /// <summary>
        /// 当与 Microsoft.Xaml.Behaviors.IAttachedObject 对象解除关联时调用。
        /// </summary>
        protected override void OnDetaching()
        {
            // Removing the same handler stops the button from calling into a detached behavior.
            AssociatedObject.PreviewMouseUp -= Button_PreviewMouseUp;
        }
        /// <summary>
        /// 方向按钮接触
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_PreviewMouseUp(object sender, RoutedEventArgs e)
        {
            // If either value is missing there is nothing to report, so the release is dropped
            // instead of calling a null delegate.
            if (ModelInfo == null || CallbackPreviewMouseUp == null)
            {
                return;
            }
            CallbackPreviewMouseUp(ModelInfo);
        }
    }
}
