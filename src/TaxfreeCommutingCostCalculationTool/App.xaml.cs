/*
 * At startup, requires a registered Excel COM class: without one it shows an error and shuts down,
 * otherwise it opens the main window.
 */
using System;
using System.Windows;

namespace TaxfreeCommutingCostCalculationTool
{
  /// <summary>
  /// App.xaml の相互作用ロジック
  /// </summary>
  public partial class App : Application
  {
    private void Application_Startup(object sender, StartupEventArgs e)
    {
      if (Type.GetTypeFromProgID("Excel.Application") == null)
      {
        System.Windows.MessageBox.Show(
          "本ツールを動作させるにはMicrosoft Excelが必要です。\nMicrosoft Excelをインストールするか、Microsoft Excelがインストールされたコンピューターでご使用ください。",
          "エラー",
          MessageBoxButton.OK,
          MessageBoxImage.Error
          );

        Shutdown(0);

        // Shutdown does not leave this handler, so the return keeps the window from being created.
        return;
      }

      var mainWindow = new MainWindow();
      mainWindow.Show();
    }
  }
}
