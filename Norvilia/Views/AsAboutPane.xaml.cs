/*
 * Fills the RichTextContent box with the eula resource as RTF, read through its selection from the
 * default-encoded bytes, and clears it again when the view model calls the unload method.
 */
using Norvilia.ViewModels;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Norvilia.Views
{
	/// <summary>
	/// AsAboutPane.xaml の相互作用ロジック
	/// </summary>
	public partial class AsAboutPane : UserControl
	{
		public AsAboutPane()
		{
			this.InitializeComponent();
		}

		public void CommandLoadRtf()
		{
			//rtf文字列
			string rtf = Properties.Resources.eula;

			byte[] eulaStream = Encoding.Default.GetBytes(rtf);

			var ms = new MemoryStream(eulaStream);

			this.RichTextContent.Selection.Load(ms, DataFormats.Rtf);

			ms.Close();
		}

		public void CommandUnloadRtf()
		{
			this.RichTextContent.Selection.Text = "";
		}
    }
}
