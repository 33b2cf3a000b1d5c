/*
 * Code-behind for the right-pane user control; it only loads its XAML content through
 * InitializeComponent.
 */
using Norvilia.ViewModels;
using Prism.Ioc;
using System.Windows;
using System.Windows.Controls;

namespace Norvilia.Views
{
	/// <summary>
	/// AsRightPane.xaml の相互作用ロジック
	/// </summary>
	public partial class AsRightPane : UserControl
	{
		public AsRightPane()
		{
			InitializeComponent();
		}
	}
}
