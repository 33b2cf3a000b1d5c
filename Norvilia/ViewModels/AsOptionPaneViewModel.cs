/*
 * Backs a password-change pane. Three text-changed commands record whether each box holds text,
 * and OK is enabled only when all three boxes or none of them hold text. On OK, an all-empty form
 * just closes the dialog. Otherwise the current password is checked against the config that the
 * login model reads, the new and retyped values must match, and the new value must pass a length,
 * character-set and character-mix check. On success the new key is stored, the config is updated,
 * the dialog closes and the group tree is rebuilt while the processing indicator shows. Password
 * text is read from the pane captured on Loaded, so Loaded must fire before OK.
 */
using Norvilia.Models;
using Norvilia.Services;
using Norvilia.Views;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Norvilia.ViewModels;

/// <summary>
/// KeepAlive = false tells Prism not to keep this view alive in its region after it is navigated
/// away from.
/// </summary>
[RegionMemberLifetimeAttribute(KeepAlive = false)]
public class AsOptionPaneViewModel : BindableBase, IDisposable
{
	//プロパティ
	public ReactiveCommand<TextChangedEventArgs> CurrentPasswordChangedReactive { get; set; }
	public ReactiveCommand<TextChangedEventArgs> NewPasswordChangedReactive { get; set; }
	public ReactiveCommand<TextChangedEventArgs> RetypeNewPasswordChangedReactive { get; set; }
	public ReactivePropertySlim<bool> OkButtonIsEnabled { get; set; }
	public ReactivePropertySlim<string> ErrorMessage { get; set; }
	public ReactiveProperty<bool> IsVisibleDialog { get; set; }

	public ReactiveCommand<RoutedEventArgs> Loaded { get; set; }
	public ReactiveCommand OkButtonClick { get; set; }
	public ReactiveCommand CancelButtonClick { get; set; }
	public ReactiveProperty<bool> IsVisibleProcessing { get; set; }

	//globalメンバ変数
	readonly private MainPageDialogModel _dialogModel;
	/// <summary>
	/// Gathers every command and property created here, including the IsVisibleProcessing created
	/// on Loaded, so Dispose releases them together.
	/// </summary>
	readonly private CompositeDisposable _disposables = new CompositeDisposable();
	/// <summary>
	/// All three flags start false, so an untouched form counts as empty and OK starts enabled.
	/// </summary>
	private bool _hasTextCurrent;
	private bool _hasTextNew;
	private bool _hasTextRetypeNew;
	private AsOptionPane? _optionPane;
	readonly private GroupSelectModel _groupSelectModel;
	readonly private GroupGenTreeModel _groupGenTreeModel;
	readonly private MainPageTreeModel _mainPageTreeModel;
	readonly private MainPageProcessingModel _processingModel;
	readonly private CommonDialogDetachModel _commonDetachModel;
	readonly private LoginModel _loginModel;
	readonly private CommonPasswordModel _passwordModel;
	readonly private OptionPasswordModel _optionModel;
	readonly private string KMessage_NotSameCryptokey =
		"New password and Re-type New Password do not match.";
	readonly private string KMessage_NotMatchCurCryptokey =
		"Current password does not match.";
	readonly private string KMessage_ValidationFail =
		"Invalid entry";

	public AsOptionPaneViewModel(
		MainPageDialogModel dialogModel,
		LoginModel loginModel,
		CommonPasswordModel passwordModel,
		OptionPasswordModel optionModel,
		GroupSelectModel groupSelectModel,
		GroupGenTreeModel groupGenTreeModel,
		MainPageTreeModel mainPageTreeModel,
		MainPageProcessingModel processingModel,
		CommonDialogDetachModel commonDetachModel
	)
	{
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();

		_dialogModel = dialogModel;
		_groupSelectModel = groupSelectModel;
		_groupGenTreeModel = groupGenTreeModel;
		_mainPageTreeModel = mainPageTreeModel;
		_processingModel = processingModel;

		// 画面描画完了通知
		Loaded = new ReactiveCommand<RoutedEventArgs>()
			.AddTo(_disposables);
		Loaded.Subscribe(e =>
		{
			// The pane captured here is where the check and update methods read password text
			// from.
			_optionPane = e.Source as AsOptionPane;

			//---------------------------------
			IsVisibleProcessing = _processingModel.IsVisibleProcessing
				.ToReactivePropertyAsSynchronized(isVisible => isVisible.Value)
				.AddTo(_disposables);

			// It is two-way synced with the processing model, so this clears the shared indicator
			// when the pane loads.
			IsVisibleProcessing.Value = false;
			//---------------------------------
		});

		//-----------------------------------------------
		IsVisibleDialog = _dialogModel.IsVisibleDialog
			.ToReactivePropertyAsSynchronized(isVisible => isVisible.Value)
			.AddTo(_disposables);
		OkButtonClick = new ReactiveCommand()
			.AddTo(_disposables);
		OkButtonClick.Subscribe(() =>
		{
			// The click is ignored while OK is disabled, for example after a failed check has
			// turned it off.
			if (OkButtonIsEnabled.Value)
			{
				ClickOkButton();
			}
		});
		CancelButtonClick = new ReactiveCommand()
			.AddTo(_disposables);
		CancelButtonClick.Subscribe(() =>
		{
			HideDialog();
		});
		//-----------------------------------------------
		CurrentPasswordChangedReactive = new ReactiveCommand<TextChangedEventArgs>()
			.AddTo(_disposables);
		CurrentPasswordChangedReactive.Subscribe(e =>
		{
			CurrentPasswordChanged(e);
		});
		NewPasswordChangedReactive = new ReactiveCommand<TextChangedEventArgs>()
			.AddTo(_disposables);
		NewPasswordChangedReactive.Subscribe(e =>
		{
			NewPasswordChanged(e);
		});
		RetypeNewPasswordChangedReactive = new ReactiveCommand<TextChangedEventArgs>()
			.AddTo(_disposables);
		RetypeNewPasswordChangedReactive.Subscribe(e =>
		{
			RetypeNewPasswordChanged(e);
		});
		// Starts true to match the all-empty initial state, which PasswordChangedMain also
		// accepts.
		OkButtonIsEnabled = new ReactivePropertySlim<bool>(true)
			.AddTo(_disposables);
		ErrorMessage = new ReactivePropertySlim<string>("")
			.AddTo(_disposables);
		//-----------------------------------------------

		_loginModel = loginModel;
		_passwordModel = passwordModel;
		_optionModel = optionModel;
		_commonDetachModel = commonDetachModel;

		// Puts an entry targeting this instance on the shared detach list; its DetachProc override
		// sets this view model's reactive members to null.
		OptionPaneDetachModelInfo dm = new OptionPaneDetachModelInfo();
		dm.Target = this;
		_commonDetachModel.DetachList.Add(dm);
	}

	void IDisposable.Dispose()
	{
		_disposables.Dispose();
	}

	private void HideDialog()
	{
		// IsVisibleDialog is one of the members DetachProc sets to null, hence the check.
		if (IsVisibleDialog is not null)
		{
			IsVisibleDialog.Value = false;
		}

		_commonDetachModel.Detach();
	}

	private void CurrentPasswordChanged(TextChangedEventArgs e)
	{
		var cb = e.Source as PasswordTextBox;
		// Only emptiness is kept here; the actual text is read from the pane when OK is pressed.
		_hasTextCurrent = cb.Text != "";

		PasswordChangedMain();
	}

	private void NewPasswordChanged(TextChangedEventArgs e)
	{
		var cb = e.Source as PasswordTextBox;
		_hasTextNew = cb.Text != "";

		PasswordChangedMain();
	}

	private void RetypeNewPasswordChanged(TextChangedEventArgs e)
	{
		var cb = e.Source as PasswordTextBox;
		_hasTextRetypeNew = cb.Text != "";

		PasswordChangedMain();
	}

	private void PasswordChangedMain()
	{
		// Example: current and new filled but retype empty gives false. Any edit recomputes this,
		// which re-enables OK after a failed check once the boxes are all full or all empty again.
		OkButtonIsEnabled.Value = (_hasTextCurrent && _hasTextNew && _hasTextRetypeNew) ||
			(!_hasTextCurrent && !_hasTextNew && !_hasTextRetypeNew);
		ErrorMessage.Value = "";
	}

	private void ClickOkButton()
	{
		// すべての入力項目が空だったら何もしない
		if (!_hasTextCurrent && !_hasTextNew && !_hasTextRetypeNew)
		{
			// An empty form means no change, so the dialog just closes.
			HideDialog();
			return;
		}

		//以下3つの処理が真の場合ダイアログを閉じる
		bool rc = true;

		//Current Password入力欄には暗号鍵が正しく入っているか
		if (rc)
		{
			// The checks stop at the first failure, so at most one error message is shown.
			rc = CheckCurrentPassword();
		}
		//New PasswordとRetype Newの入力欄が正しく入力されているか
		if (rc)
		{
			rc = CheckNewAndRetypePassword();
		}
		//New Passwordの入力不正チェック
		if (rc)
		{
			rc = ValidationCheck();
		}

		if (rc)
		{
			// The new key is stored before the config is rewritten and the dialog hidden.
			UpdatePasswordModelInfo();

			//暗号鍵が入力されていれば、テキストファイルを書き換える
			UpdateConfigFile();

			//パスワード解析処理
			HideDialog();
			if (IsVisibleProcessing is not null)
			{
				IsVisibleProcessing.Value = true;
			}
			GroupGenTreeModel.SelectPathInfo? pathInfo = null;
			bool bSel = false;
			string pathOne = "";
			string pathTwo = "";
			string pathThree = "";
			// If no selection exists, pathInfo stays null and GenTree gets no path.
			_groupSelectModel.GetPath(out bSel, out pathOne, out pathTwo, out pathThree);
			if (bSel)
			{
				pathInfo = new GroupGenTreeModel.SelectPathInfo()
				{
					pathOne = pathOne,
					pathTwo = pathTwo,
					pathThree = pathThree
				};
			}

			_groupGenTreeModel.GenTree(pathInfo);

			// The flag is set before SelectedTree runs; its callback turns the processing
			// indicator off again.
			_mainPageTreeModel.SkipSelectedTree.Value = true;
			_groupSelectModel.SelectedTree(() =>
			{
				if (IsVisibleProcessing is not null)
				{
					IsVisibleProcessing.Value = false;
				}
			});
		}
	}

	/// <summary>
	/// Current Password入力欄には暗号鍵が正しく入っているか。
	/// </summary>
	private bool CheckCurrentPassword()
	{
		AsJsonInfo? jdata = _loginModel.ReadConfigFile();
		// When the config is missing, this returns false without setting an error message and
		// leaves OK enabled.
		if (jdata is null)
		{
			return false;
		}

		string cryptoKey = _optionPane.GetCurrentPasswordBoxText();

		// 合否判定
		if (_loginModel.CompareHashForOptionPane(jdata, cryptoKey))
		{
			return true;
		}
		else
		{
			// OK stays disabled until a box is edited and PasswordChangedMain recomputes it.
			OkButtonIsEnabled.Value = false;
			ErrorMessage.Value = KMessage_NotMatchCurCryptokey;
			return false;
		}
	}

	/// <summary>
	/// New PasswordとRetype Newの入力欄が正しく入力されているか
	/// </summary>
	private bool CheckNewAndRetypePassword()
	{
		string newCryptoKey = _optionPane.GetNewPasswordBoxText();
		string reNewCryptoKey = _optionPane.GetRetypeNewPasswordBoxText();

		// Ordinal, case-sensitive comparison: "Abc" and "abc" count as different.
		if (newCryptoKey == reNewCryptoKey)
		{
			return true;
		}
		else
		{
			OkButtonIsEnabled.Value = false;
			ErrorMessage.Value = KMessage_NotSameCryptokey;
			return false;
		}
	}

	/// <summary>
	/// New Password入力欄の入力不正チェック
	/// </summary>
	private bool ValidationCheck()
	{
		string newCryptoKey = _optionPane.GetNewPasswordBoxText();
		bool bSuccess = ValidationCheckMain(newCryptoKey);
		if (bSuccess == false)
		{
			// Unlike the other two checks, this one leaves OK enabled.
			ErrorMessage.Value = KMessage_ValidationFail;
		}

		return bSuccess;
	}

	/// <summary>
	/// パスワードの入力不正チェック
	/// </summary>
	private bool ValidationCheckMain(string password)
	{
		//桁数、使用可能記号、文字のチェック(漢字等のUnicode文字は使用不可)
		if (ValidationCheck_Regex(password) == false)
		{
			return false;
		}

		//文字種の判定
		if (ValidationCheck_MixCharType(password) == false)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// 桁数と使用不可文字のチェック
	/// </summary>
	private bool ValidationCheck_Regex(string password)
	{
		//8～64桁の半角英記号とアンダーバーで構成される文字列
		Regex rg = new Regex(@"^([a-zA-Z0-9!$%'()=\-~\^|@`\[{}\]_\/?<>+*.]{8,64})$");

		return rg.IsMatch(password);
	}

	/// <summary>
	/// 文字種の入力チェック(すべての文字種が含まれていることを確認する)
	/// </summary>
	private bool ValidationCheck_MixCharType(string password)
	{
		bool bLarge = false;
		bool bSmall = false;
		bool bNumber = false;

		//1文字ずつ確認し"大文字""小文字""数字"にそれぞれ分類
		for (int i = 0; i < password.Length; i++)
		{
			if (('A' <= password[i]) && (password[i] <= 'Z'))
			{
				bLarge = true;
				continue;
			}
			if (('a' <= password[i]) && (password[i] <= 'z'))
			{
				bSmall = true;
				continue;
			}
			if (('0' <= password[i]) && (password[i] <= '9'))
			{
				bNumber = true;
				continue;
			}
		}

		//すべてに該当とならない場合NG
		bool bSuccess = false;
		if (bLarge && bSmall && bNumber)
		{
			bSuccess = true;
		}

		return bSuccess;
	}

	private void UpdatePasswordModelInfo()
	{
		//入力された暗号鍵を書き込みます。
		string newCryptoKey = _optionPane.GetNewPasswordBoxText();
		_passwordModel.SetCryptokey(newCryptoKey);
	}

	/// <summary>
	/// Configファイルのアップデート
	/// </summary>
	private void UpdateConfigFile()
	{
		string currentPassword = _optionPane.GetCurrentPasswordBoxText();
		string newPassword = _optionPane.GetNewPasswordBoxText();

		// Both the old and the new password are passed to the option model.
		_optionModel.UpdateConfig(currentPassword, newPassword);
	}
}

/// <summary>
/// Disposeクラス
/// </summary>
public class OptionPaneDetachModelInfo : CommonDetachModelInfo
{
	public override void DetachProc(object target)
	{
		// The cast throws if the target is not an AsOptionPaneViewModel.
		var t = (AsOptionPaneViewModel)target;

		// Null is assigned to the members only; the objects are still disposed through the view
		// model's own Dispose.
		t.OkButtonIsEnabled = null;
		t.ErrorMessage = null;
		t.IsVisibleDialog = null;
		t.IsVisibleProcessing = null;
		t.CurrentPasswordChangedReactive = null;
		t.NewPasswordChangedReactive = null;
		t.RetypeNewPasswordChangedReactive = null;
		t.Loaded = null;
		t.OkButtonClick = null;
		t.CancelButtonClick = null;
	}
}
