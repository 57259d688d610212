// Excel の相互運用アセンブリ (Microsoft.Office.Interop.Excel) のスタンドイン。
// Excel が動かない環境で、ExcelOperation が呼ぶメンバーだけを ClosedXML で実現する。
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
  public class Application
  {
    internal const int 処理できないエラー = -2146827284; //Excel が COMException に付けるエラーコード

    internal IXLCell m_ActiveCell; //Range.Select で選ばれたセル

    public Application()
    {
      this.Workbooks = new Workbooks(this);
      this.ActiveWindow = new Window(this);
    }

    /// <summary>
    /// Visible and DisplayAlerts only store values here, whereas in Excel they show the window and
    /// switch alerts.
    /// </summary>
    public bool Visible { get; set; }
    public bool DisplayAlerts { get; set; }
    public Workbooks Workbooks { get; private set; }
    public Window ActiveWindow { get; private set; }

    /// <summary>
    /// 開いているブックを保存せずに閉じる。Application は続けて使える
    /// </summary>
    public void Quit()
    {
      foreach (Workbook workbook in this.Workbooks.m_開いているブック.ToArray())
      {
        workbook.Close(false, Type.Missing, Type.Missing);
      }
    }
  }

  public class Workbooks
  {
    internal List<Workbook> m_開いているブック = new List<Workbook>();

    internal Workbooks(Application application)
    {
      this.Application = application;
    }

    public Application Application { get; private set; }

    /// <summary>
    /// シートを1枚もつ新しいブックを作る
    /// </summary>
    public Workbook Add()
    {
      var xlWorkbook = new XLWorkbook();
      xlWorkbook.AddWorksheet("Sheet1");
      return new Workbook(this, xlWorkbook, null);
    }

    /// <summary>
    /// .xlsx のブックを開く。閉じるまでファイルへの書込みを許さない
    /// </summary>
    public Workbook Open(string Filename)
    {
      FileStream stream = null;
      try
      {
        // Only workbooks ClosedXML can read open here; Excel also opens .xls and .csv.
        stream = new FileStream(Filename, FileMode.Open, FileAccess.Read, FileShare.Read);
        return new Workbook(this, new XLWorkbook(stream), stream);
      }
      catch (Exception e)
      {
        if (stream != null)
          stream.Dispose();

        throw new COMException("'" + Path.GetFileName(Filename) + "' を開くことができません。" + e.Message, Application.処理できないエラー);
      }
    }
  }

  public class Window
  {
    private Application m_Application;

    internal Window(Application application)
    {
      this.m_Application = application;
    }

    /// <summary>
    /// アクティブセルより上の行と左の列を固定する
    /// </summary>
    public bool FreezePanes
    {
      // This stub has a setter only, unlike Excel's readable FreezePanes.
      set
      {
        IXLCell cell = this.m_Application.m_ActiveCell;
        cell.Worksheet.SheetView.Freeze(value ? cell.Address.RowNumber - 1 : 0, value ? cell.Address.ColumnNumber - 1 : 0);
      }
    }
  }
}
