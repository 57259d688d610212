/*
 * Collects input and output paths through file dialogs or typed text, then runs the
 * commuting-allowance calculation on a click. The window owns one ExcelOperation made at
 * construction. The calculate handler first checks the input path: it must be given and exist, and
 * its folder must be listable. It then checks that the output folder exists and is listable, and
 * asks before replacing an existing output. Finally it runs Read, Calculate and Write, showing the
 * first error through ShowMsg or a success message.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace TaxfreeCommutingCostCalculationTool
{
  /// <summary>
  /// MainWindow.xaml の相互作用ロジック
  /// </summary>
  public partial class MainWindow : Window
  {
    private ExcelOperation m_ExcelOperation;
    public MainWindow()
    {
      InitializeComponent();

      // Created once with the window, so the hidden Excel instance starts then and every
      // calculation uses that same instance.
      this.m_ExcelOperation = new ExcelOperation();

      InputFilePath.Focus(); //入力ファイル選択テキストボックスにフォーカスをあてる
    }

    /// <summary>
    /// URL押下時の処理
    /// </summary>
    /// <param name="sender">一応</param>
    /// <param name="e">一応</param>
    private void Hyperlink_Click(object sender, RoutedEventArgs e)
    {
      Process.Start(new ProcessStartInfo("https://support.example/common/payroll/G5eBF2UH"));
    }

    //計算して、ファイルに書き出す処理
    private void CalcButton_Click(object sender, RoutedEventArgs e)
    {
      // Input checks run before output checks, and the first failing one shows its message and
      // ends the click with nothing read or written.
      if (string.IsNullOrEmpty(this.InputFilePath.Text))
      {
        System.Windows.MessageBox.Show("入力ファイルのパスが指定されていません。"
          + "\n" + "入力ファイルを指定してください。",
          "エラー",
          MessageBoxButton.OK,
          MessageBoxImage.Error
          );

        return;
      }
      else if (!File.Exists(this.InputFilePath.Text))
      {
        System.Windows.MessageBox.Show("入力ファイルのパスが存在しません。"
         + "\n" + "入力ファイルのパスを確認のうえ再度指定してください。",
         "エラー",
         MessageBoxButton.OK,
         MessageBoxImage.Error
         );

        return;
      }
      else
      {
        //入力ファイルディレクトリのアクセス権限があるか確認
        try
        {
          // Listing the folder serves as a read-permission probe; only an access-denied exception
          // becomes a message, other exceptions propagate.
          Directory.GetFiles(Path.GetDirectoryName(this.InputFilePath.Text));
        }
        catch (UnauthorizedAccessException)
        {
          System.Windows.MessageBox.Show("ファイル読込みに失敗しました。"
            + "\n" + "ファイルの読込権限がありません。"
            + "\n" + "ファイルのアクセス権限を確認してください。",
            "エラー",
            MessageBoxButton.OK,
            MessageBoxImage.Error
            );

          return;
        }
      }

      //出力ファイル指定のない場合
      if (string.IsNullOrEmpty(this.OutputFilePath.Text))
      {
        System.Windows.MessageBox.Show("出力ファイルを指定してください。",
          "エラー",
          MessageBoxButton.OK,
          MessageBoxImage.Error
          );

        return;
      }
      else if (!Directory.Exists(Path.GetDirectoryName(OutputFilePath.Text)))
      {
        System.Windows.MessageBox.Show("出力ファイルのパスが存在しません。"
         + "\n" + "出力ファイルのパスを確認のうえ再度指定してください。",
         "エラー",
         MessageBoxButton.OK,
         MessageBoxImage.Error
         );

        return;
      }
      else
      {
        //出力ファイルディレクトリのアクセス権限があるか確認
        try
        {
          Directory.GetFiles(Path.GetDirectoryName(this.OutputFilePath.Text));
        }
        catch (UnauthorizedAccessException)
        {
          System.Windows.MessageBox.Show("ファイル書込みに失敗しました。"
            + "\n" + "ファイルのアクセス権限を確認してください。",
            "エラー",
            MessageBoxButton.OK,
            MessageBoxImage.Error
            );

          return;
        }
      }

      //出力ファイルが存在し、置き換え確認でNoだった場合は終了
      if (System.IO.File.Exists(this.OutputFilePath.Text))
      {
        //置き換える？
        MessageBoxResult res =
          System.Windows.MessageBox.Show("'" + OutputFilePath.Text + "'は既に存在します。"
            + "\n" + "置き換えますか？",
            "警告",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning);
        if (res != MessageBoxResult.Yes)
        {
          return;
        }
      }

      // An error from Read returns before Calculate, so nothing is written from a failed read.
      ErrorInfo errorInfo = this.m_ExcelOperation.Read(this.InputFilePath.Text);
      if (errorInfo.errorTypeVal != ErrorInfo.errorType.SUCCESS)
      {
        ShowMsg(errorInfo);
        return;
      }

      this.m_ExcelOperation.Calculate();

      errorInfo = this.m_ExcelOperation.Write(this.OutputFilePath.Text);
      if (errorInfo.errorTypeVal != ErrorInfo.errorType.SUCCESS)
      {
        ShowMsg(errorInfo);
        return;
      }

      System.Windows.MessageBox.Show("計算とファイルへの保存が完了しました。",
        "成功",
        MessageBoxButton.OK,
        MessageBoxImage.Information
        );

      return;
    }

    private void InputFileSettingButton_Click(object sender, RoutedEventArgs e)
    {
      var dialog = new OpenFileDialog();
      dialog.Filter = "Excelファイル(*.xls;*xlsx)|*.xls;*.xlsx";
      dialog.Title = "賃金台帳からExcelに書き出したファイルを指定してください";
      // Both dialogs start in the user's Documents folder.
      dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

      // Only a confirmed dialog changes the path box; cancelling keeps the earlier text.
      if (dialog.ShowDialog() == true)
      {
        this.InputFilePath.Text = dialog.FileName;
      }
    }

    private void OutputFileSettingButton_Click(object sender, RoutedEventArgs e)
    {
      var dialog = new SaveFileDialog();
      dialog.Filter = "Excelファイル(*.xls;*xlsx)|*.xls;*.xlsx";
      dialog.Title = "計算結果を保存する場所とファイル名を指定してください";
      dialog.FileName = "非課税通勤手当の計算結果.xlsx";
      dialog.OverwritePrompt = false; //上書き確認オフ
      // Adds .xlsx when the chosen name has no extension.
      dialog.DefaultExt = ".xlsx";

      dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

      if (dialog.ShowDialog() == true)
      {
        this.OutputFilePath.Text = dialog.FileName;
      }
    }

    private void ShowMsg(ErrorInfo errorInfo)
    {
      string title = string.Empty;
      MessageBoxImage messageBoxImage = MessageBoxImage.Error;

      // SUCCESS shows nothing; errors and warnings pick their own title and icon, and any other
      // value keeps an empty title with the error icon.
      switch (errorInfo.errorTypeVal)
      {
        case ErrorInfo.errorType.SUCCESS:
          {
            return;
          }
        case ErrorInfo.errorType.ERROR:
          {
            title = "エラー";
            messageBoxImage = MessageBoxImage.Error;
            break;
          }
        case ErrorInfo.errorType.WARNING:
          {
            title = "警告";
            messageBoxImage = MessageBoxImage.Warning;
            break;
          }
      }

      System.Windows.MessageBox.Show(errorInfo.errorMsg,
        title,
        MessageBoxButton.OK,
        messageBoxImage
        );
    }
  }
}
