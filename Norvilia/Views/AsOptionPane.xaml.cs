/*
 * Hosts the three password boxes and exposes their current text through getters that the view
 * model calls when OK is pressed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Norvilia.Views;

/// <summary>
/// Interaction logic for AsOptionPane.xaml
/// </summary>
public partial class AsOptionPane : UserControl
{
	public AsOptionPane()
	{
		InitializeComponent();
	}

	public string GetCurrentPasswordBoxText()
	{
		return CurrentPasswordBox.Password;
	}

	public string GetNewPasswordBoxText()
	{
		return NewPasswordBox.Password;
	}

	public string GetRetypeNewPasswordBoxText()
	{
		return RetypeNewPasswordBox.Password;
	}
}
