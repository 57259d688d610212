// Excel の相互運用アセンブリ (Microsoft.Office.Interop.Excel) のスタンドイン。
// Excel が動かない環境で、ExcelOperation が呼ぶメンバーだけを ClosedXML で実現する。
using ClosedXML.Excel;
using System;
using System.Globalization;

namespace Microsoft.Office.Interop.Excel
{
  public class Range
  {
    private Application m_Application;
    internal IXLRange m_XLRange;
    private bool m_bColumns; //Worksheet.Columns のとき、添字は列番号

    internal Range(Application application, IXLRange xlRange, bool bColumns)
    {
      this.m_Application = application;
      this.m_XLRange = xlRange;
      this.m_bColumns = bColumns;
    }

    /// <summary>
    /// 範囲の左上から数えたセル。Columns では列
    /// </summary>
    public object this[object RowIndex, object ColumnIndex]
    {
      get
      {
        if (this.m_bColumns)
          return new Range(this.m_Application, this.m_XLRange.Column(Convert.ToInt32(RowIndex)).AsRange(), false);

        return new Range(this.m_Application
          , this.m_XLRange.Cell(Convert.ToInt32(RowIndex), Convert.ToInt32(ColumnIndex)).AsRange(), false);
      }
    }

    /// <summary>
    /// 数値は double、文字列は string、空のセルは null。
    /// 整数と読める文字列は、Excel に入力したときと同じく数値として格納する
    /// </summary>
    public object Value
    {
      get
      {
        XLCellValue value = this.m_XLRange.FirstCell().Value;
        if (value.IsBlank)
          return null;

        // Booleans, dates and errors come back as invariant strings here, whereas Excel gives
        // bool, DateTime and an error code.
        return value.IsNumber ? (object)value.GetNumber() : value.ToString(CultureInfo.InvariantCulture);
      }
      set
      {
        string text = Convert.ToString(value, CultureInfo.InvariantCulture);
        long number;
        if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
          this.m_XLRange.Value = number;
        else
          this.m_XLRange.Value = text;
      }
    }

    public string NumberFormat
    {
      set { this.m_XLRange.Style.NumberFormat.Format = value; }
    }

    public XlVAlign VerticalAlignment
    {
      set
      {
        if (value == XlVAlign.xlVAlignBottom)
          this.m_XLRange.Style.Alignment.Vertical = XLAlignmentVerticalValues.Bottom;
      }
    }

    public Font Font
    {
      get { return new Font(this.m_XLRange); }
    }

    public Borders Borders
    {
      get { return new Borders(this.m_XLRange); }
    }

    /// <summary>
    /// 範囲の左上のセルをアクティブセルにする
    /// </summary>
    public void Select()
    {
      // There is no check that the sheet is active, whereas Excel's Select fails on a sheet that
      // is not active.
      IXLCell cell = this.m_XLRange.FirstCell();
      cell.Worksheet.ActiveCell = cell;
      this.m_Application.m_ActiveCell = cell;
    }

    /// <summary>
    /// 範囲の列の幅を内容に合わせる
    /// </summary>
    public void AutoFit()
    {
      // Any range widens its columns here, whereas Excel's AutoFit raises an error unless the
      // range is whole rows or columns, and it can also fit row heights.
      this.m_XLRange.Worksheet.Columns(this.m_XLRange.RangeAddress.FirstAddress.ColumnNumber
        , this.m_XLRange.RangeAddress.LastAddress.ColumnNumber).AdjustToContents();
    }
  }

  public class Font
  {
    private IXLRange m_XLRange;

    internal Font(IXLRange xlRange)
    {
      this.m_XLRange = xlRange;
    }

    public bool Bold
    {
      set { this.m_XLRange.Style.Font.Bold = value; }
    }
  }

  public class Borders
  {
    private IXLRange m_XLRange;

    internal Borders(IXLRange xlRange)
    {
      this.m_XLRange = xlRange;
    }

    public Border this[XlBordersIndex Index]
    {
      get { return new Border(this.m_XLRange, Index); }
    }
  }

  /// <summary>
  /// 範囲の1辺の罫線
  /// </summary>
  public class Border
  {
    private IXLRange m_XLRange;
    private XlBordersIndex m_Index;

    internal Border(IXLRange xlRange, XlBordersIndex index)
    {
      this.m_XLRange = xlRange;
      this.m_Index = index;
    }

    public XlLineStyle LineStyle
    {
      set
      {
        if (value == XlLineStyle.xlContinuous)
          this.SetBorder(XLBorderStyleValues.Thin);
      }
    }

    public XlBorderWeight Weight
    {
      set
      {
        if (value == XlBorderWeight.xlMedium)
          this.SetBorder(XLBorderStyleValues.Medium);
      }
    }

    private void SetBorder(XLBorderStyleValues style)
    {
      switch (this.m_Index)
      {
        case XlBordersIndex.xlEdgeTop:
          this.m_XLRange.FirstRow().Style.Border.TopBorder = style;
          break;
        case XlBordersIndex.xlEdgeBottom:
          this.m_XLRange.LastRow().Style.Border.BottomBorder = style;
          break;
        case XlBordersIndex.xlEdgeLeft:
          this.m_XLRange.FirstColumn().Style.Border.LeftBorder = style;
          break;
      }
    }
  }
}
