// Excel の相互運用アセンブリ (Microsoft.Office.Interop.Excel) のスタンドイン。
// Excel が動かない環境で、ExcelOperation が呼ぶメンバーだけを ClosedXML で実現する。
using ClosedXML.Excel;
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
  public class Workbook
  {
    private Workbooks m_Workbooks;
    private XLWorkbook m_XLWorkbook;
    private Stream m_Stream; //開いたファイル。閉じるまで保持する

    internal Workbook(Workbooks workbooks, XLWorkbook xlWorkbook, Stream stream)
    {
      this.m_Workbooks = workbooks;
      this.m_XLWorkbook = xlWorkbook;
      this.m_Stream = stream;
      this.m_Workbooks.m_開いているブック.Add(this);
    }

    public Sheets Sheets
    {
      get { return new Sheets(this.m_Workbooks.Application, this.m_XLWorkbook); }
    }

    public Sheets Worksheets
    {
      get { return this.Sheets; }
    }

    /// <summary>
    /// 拡張子によらず .xlsx の内容で保存する
    /// </summary>
    public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword
      , object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode)
    {
      // Password, write password, read-only advice, backup and access mode are ignored here,
      // whereas Excel applies them.
      string fileName = (string)Filename;
      try
      {
        using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
        {
          this.m_XLWorkbook.SaveAs(stream);
        }
      }
      catch (UnauthorizedAccessException)
      {
        throw new COMException("'" + Path.GetFileName(fileName) + "' は読み取り専用です。アクセスできません。", Application.処理できないエラー);
      }
      catch (IOException)
      {
        throw new COMException("'" + Path.GetFileName(fileName) + "' にアクセスできません。", Application.処理できないエラー);
      }
    }

    /// <summary>
    /// 保存せずに閉じる
    /// </summary>
    public void Close(object SaveChanges, object Filename, object RouteWorkbook)
    {
      // SaveChanges and Filename are ignored, so passing true never saves, as it would in Excel.
      this.m_XLWorkbook.Dispose();
      if (this.m_Stream != null)
        this.m_Stream.Dispose();

      this.m_Workbooks.m_開いているブック.Remove(this);
    }
  }

  public class Sheets : IEnumerable
  {
    private Application m_Application;
    private XLWorkbook m_XLWorkbook;

    internal Sheets(Application application, XLWorkbook xlWorkbook)
    {
      this.m_Application = application;
      this.m_XLWorkbook = xlWorkbook;
    }

    public int Count
    {
      get { return this.m_XLWorkbook.Worksheets.Count; }
    }

    /// <summary>
    /// 1から数えた位置のシート
    /// </summary>
    public object this[object Index]
    {
      // Only numeric positions work here, whereas Excel also accepts a sheet name.
      get { return new Worksheet(this.m_Application, this.m_XLWorkbook.Worksheet(Convert.ToInt32(Index))); }
    }

    public IEnumerator GetEnumerator()
    {
      foreach (IXLWorksheet xlWorksheet in this.m_XLWorkbook.Worksheets)
      {
        yield return new Worksheet(this.m_Application, xlWorksheet);
      }
    }
  }

  public class Worksheet
  {
    private Application m_Application;
    private IXLWorksheet m_XLWorksheet;

    internal Worksheet(Application application, IXLWorksheet xlWorksheet)
    {
      this.m_Application = application;
      this.m_XLWorksheet = xlWorksheet;
    }

    public string Name
    {
      get { return this.m_XLWorksheet.Name; }
      set { this.m_XLWorksheet.Name = value; }
    }

    public Range Cells
    {
      get { return new Range(this.m_Application, this.m_XLWorksheet.AsRange(), false); }
    }

    public Range Columns
    {
      get { return new Range(this.m_Application, this.m_XLWorksheet.AsRange(), true); }
    }

    /// <summary>
    /// Cell1 から Cell2 までの範囲。どちらもセルの Range かアドレス("D4" など)
    /// </summary>
    public Range get_Range(object Cell1, object Cell2)
    {
      IXLRange first = this.ToXLRange(Cell1);
      IXLRange last = Cell2 is Missing ? first : this.ToXLRange(Cell2);
      return new Range(this.m_Application
        , this.m_XLWorksheet.Range(first.RangeAddress.FirstAddress, last.RangeAddress.LastAddress), false);
    }

    public void Activate()
    {
      this.m_XLWorksheet.SetTabActive();
    }

    public void Delete()
    {
      this.m_XLWorksheet.Delete();
    }

    private IXLRange ToXLRange(object cell)
    {
      var range = cell as Range;
      return range != null ? range.m_XLRange : this.m_XLWorksheet.Range((string)cell);
    }
  }
}
