/*
 * Drives one hidden Excel instance through reading, calculating and writing commuting allowances,
 * and Read, Calculate and Write must be called in that order. Read opens an exported ledger and
 * handles each of four named sheets: it maps row 1 pay-period headers to columns, then merges rows
 * keyed by the code in column A into per-employee arrays of nine periods stored in m_data.
 * Calculate fills each period's totals, revised tax-free amount from Calculator and difference.
 * Write builds a one-sheet workbook with three rows per employee, formats and saves it, then
 * closes it and quits Excel.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.IO;

namespace TaxfreeCommutingCostCalculationTool
{
  public class ExcelOperation
  {
    /// <summary>
    /// Excel instance shared by Read and Write; started hidden in the constructor and quit at the
    /// end of Write.
    /// </summary>
    private Application m_ExcelApp;
    /// <summary>
    /// Column number of each recognised pay-period header on the sheet being read; cleared and
    /// rebuilt for every sheet.
    /// </summary>
    private Dictionary<string, int> m_支給単位;
    private 従業員情報[] m_data;
    /// <summary>
    /// Header texts must equal these exactly, leading space included; a label's index is its slot
    /// in each employee's period array and its offset from column D in the output.
    /// </summary>
    private string[] m_支給単位リスト =
      {
        " 4月度給与",
        " 5月度給与",
        " 6月度給与",
        " 7月度給与",
        " 8月度給与",
        " 9月度給与",
        "10月度給与",
        "11月度給与",
        "12月度給与"
      };
    /// <summary>
    /// Input columns before the first pay-period column, so the header scan starts at column 4.
    /// </summary>
    private int 支給項目以外の項目数 = 3;
    private string fileInputErrorMsg
      = "ファイル読込みに失敗しました。"
        + "\n" + "賃金台帳からExcelに出力したファイルを指定してください。"
        + "\n" + "賃金台帳の出力方法はメイン画面の［製品サポート・業務情報］をご確認ください。";

    public ExcelOperation()
    {
      this.m_ExcelApp = new Application();
      this.m_ExcelApp.Visible = false;
      this.m_支給単位 = new Dictionary<string, int>();
    }

    ~ExcelOperation()
    {
      if (System.Runtime.InteropServices.Marshal.IsComObject(this.m_ExcelApp))
        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ExcelApp);
    }

    /// <summary>
    /// Returns the 1-based position used by the Sheets indexer for the first sheet with exactly
    /// this name, or -1 when no sheet has it.
    /// </summary>
    private int getSheetIndex(string sheetName, Workbook workbook)
    {
      int index = 0;
      foreach (Worksheet worksheet_tmp in workbook.Sheets)
      {
        if (sheetName == worksheet_tmp.Name)
        {
          return index + 1;
        }
        index++;
      }
      return -1;
    }

    /// <summary>
    /// 賃金台帳からExcelに出力したファイル（明細項目別の集計表（行：従業員、列：支給単位））を読み込む
    /// </summary>
    /// <param name="inputFilePath">入力ファイルのパス</param>
    public ErrorInfo Read(string inputFilePath)
    {
      var errorInfo = new ErrorInfo();
      var 従業員リスト = new List<従業員情報>();
      Workbook workbook = null;

      try
      {
        workbook = this.m_ExcelApp.Workbooks.Open(inputFilePath);

        // Sheets are read in list order and the index picks which field receives the amounts; the
        // loop stops at the first missing sheet or non-numeric cell, reporting the same input
        // error for both.
        for (int 明細項目番号 = 0; 明細項目番号 < this._明細項目リスト.Length; ++明細項目番号)
        {
          int sheetIndex = this.getSheetIndex(this._明細項目リスト[明細項目番号], workbook);
          if (sheetIndex < 0 || !this.Read明細項目((Worksheet)workbook.Sheets[sheetIndex], 明細項目番号, 従業員リスト))
          {
            errorInfo.errorTypeVal = ErrorInfo.errorType.ERROR;
            errorInfo.errorMsg = this.fileInputErrorMsg;
            break;
          }
        }
      }
      catch (System.Runtime.InteropServices.COMException)
      {
        errorInfo.errorTypeVal = ErrorInfo.errorType.ERROR;
        errorInfo.errorMsg = this.fileInputErrorMsg;
      }

      if (workbook != null)
      {
        workbook.Close(false
                     , Type.Missing
                     , Type.Missing
                     );
      }

      // Stored even after an error, so m_data then holds whatever rows were merged before the
      // failure.
      this.m_data = 従業員リスト.ToArray();

      return errorInfo;
    }

    /// <summary>
    /// 明細項目1つ分のシートを読み込む
    /// </summary>
    /// <param name="worksheet">明細項目のシート</param>
    /// <param name="明細項目番号">_明細項目リストでの番号</param>
    /// <param name="従業員リスト">読み込んだ従業員。初めての従業員は追加する</param>
    /// <returns>金額のセルが数値でなければfalse</returns>
    private bool Read明細項目(Worksheet worksheet, int 明細項目番号, List<従業員情報> 従業員リスト)
    {
      //1行目の見出しから支給単位の列を調べる
      this.m_支給単位.Clear();
      // Scans row 1 rightwards until the first empty header; unknown headers are skipped, and a
      // repeated label keeps its rightmost column.
      for (int column = this.支給項目以外の項目数 + 1; ; ++column)
      {
        string 支給単位名 = Convert.ToString(((Range)worksheet.Cells[1, column]).Value);
        if (string.IsNullOrEmpty(支給単位名))
          break;

        if (Array.IndexOf(this.m_支給単位リスト, 支給単位名) >= 0)
          this.m_支給単位[支給単位名] = column;
      }

      //2行目から従業員コードが空の行の手前までが従業員
      for (int row = 2; ; ++row)
      {
        // Rows end at the first empty code in column A, so a blank row hides every row below it.
        string 従業員コード = Convert.ToString(((Range)worksheet.Cells[row, 1]).Value);
        if (string.IsNullOrEmpty(従業員コード))
          return true;

        // Codes are matched across sheets, so an employee present on several sheets gets one
        // record whose fields are filled sheet by sheet.
        int 従業員番号 = 従業員リスト.FindIndex(tmp => tmp.従業員コード == 従業員コード);
        if (従業員番号 < 0)
        {
          従業員情報 新しい従業員 = new 従業員情報();
          新しい従業員.従業員コード = 従業員コード;
          // The name comes from the first sheet where the code appears; the new period array holds
          // nine zeroed entries.
          新しい従業員.従業員氏名 = Convert.ToString(((Range)worksheet.Cells[row, 2]).Value);
          新しい従業員.支給単位データ = new 支給単位情報[this.m_支給単位リスト.Length];
          従業員リスト.Add(新しい従業員);
          従業員番号 = 従業員リスト.Count - 1;
        }

        // Employee records are structs, but the array is a reference, so writes through this local
        // reach the record in the list.
        支給単位情報[] 支給単位データ = 従業員リスト[従業員番号].支給単位データ;
        for (int 支給単位番号 = 0; 支給単位番号 < this.m_支給単位リスト.Length; ++支給単位番号)
        {
          int column;
          if (!this.m_支給単位.TryGetValue(this.m_支給単位リスト[支給単位番号], out column))
            continue;

          object value = ((Range)worksheet.Cells[row, column]).Value;
          // An empty cell leaves the field at 0 and marks no data, while any value other than a
          // double, such as text, fails the whole read.
          if (value == null)
            continue;
          if (!(value is double))
            return false;

          // The cast drops any fraction toward zero, e.g. 1234.9 becomes 1234.
          long 金額 = (long)(double)value;
          switch (明細項目番号)
          {
            case 0: 支給単位データ[支給単位番号].非課税通勤費 = 金額; break;
            case 1: 支給単位データ[支給単位番号].課税通勤費 = 金額; break;
            case 2: 支給単位データ[支給単位番号].現物非課税通勤費 = 金額; break;
            case 3: 支給単位データ[支給単位番号].現物課税通勤費 = 金額; break;
          }
          // Set once any sheet supplies a number; Write leaves this period's cells blank
          // otherwise.
          支給単位データ[支給単位番号].bDataExist = true;
        }
      }
    }

    /// <summary>
    /// Needs m_data from Read. Example: 7000 tax-free plus 100 in kind gives 7100; with 500 taxable
    /// the revised amount is 7300, so the difference is 200, while periods with no data stay 0
    /// throughout.
    /// </summary>
    public void Calculate()
    {
      for (int i = 0; i < m_data.Length; ++i)
      {
        for (int j = 0; j < m_data[i].支給単位データ.Length; ++j)
        {
          m_data[i].支給単位データ[j].非課税通勤費合計 = m_data[i].支給単位データ[j].非課税通勤費 + m_data[i].支給単位データ[j].現物非課税通勤費;
          m_data[i].支給単位データ[j].課税通勤費合計 = m_data[i].支給単位データ[j].課税通勤費 + m_data[i].支給単位データ[j].現物課税通勤費;

          //新しい非かぜ限度内になる額算出
          m_data[i].支給単位データ[j].改正後の非課税通勤費 = Calculator.CalcNewTaxFreeCommutingCost(m_data[i].支給単位データ[j].非課税通勤費合計, m_data[i].支給単位データ[j].課税通勤費合計);

          //差額計算
          m_data[i].支給単位データ[j].差額 = m_data[i].支給単位データ[j].改正後の非課税通勤費 - m_data[i].支給単位データ[j].非課税通勤費合計;
          m_data[i].差額合計 += m_data[i].支給単位データ[j].差額;
        }
      }
    }

    public ErrorInfo Write(string outputFilePath)
    {
      //新しいシートを追加
      var newWorkbook = this.m_ExcelApp.Workbooks.Add();
      // Sheet 1 becomes the result sheet; the loop below deletes from the highest index down so
      // the indexes still to visit stay valid.
      var worksheet = (Worksheet)newWorkbook.Sheets[1];
      worksheet.Activate();
      worksheet.Name = _sheetTitle;

      //  入力値で1以外に入力値を持つシートが含まれていた場合、2枚目以降のシートを消去する
      for (int i = newWorkbook.Worksheets.Count; i > 1; --i)
      {
        ((Worksheet)newWorkbook.Sheets[i]).Delete();
      }

      {
        WriteFixedStrings(worksheet);

        // Employee k (from 0) begins at row 4 + 3k, e.g. row 10 for the third employee.
        int offsetY = _ヘッダ行数;
        foreach (従業員情報 従業員情報1名分 in m_data)
        {
          Write従業員情報(worksheet, offsetY, 従業員情報1名分);
          offsetY += _従業員1人当たりの行数;
        }

        Write書式設定(worksheet
          , m_data.Length //従業員数
          );
      }

      var errorInfo = new ErrorInfo();
      // Turning alerts off lets SaveAs replace an existing file without Excel's own prompt; the
      // main window asks the user beforehand.
      this.m_ExcelApp.Workbooks.Application.DisplayAlerts = false;

      try
      {
        newWorkbook.SaveAs(outputFilePath
                     , Type.Missing
                     , Type.Missing
                     , Type.Missing
                     , Type.Missing
                     , Type.Missing
                     , XlSaveAsAccessMode.xlNoChange);
      }
      catch (System.Runtime.InteropServices.COMException e)
      {
        // For this one COM error code, two known message texts built from the file name map to
        // locked-file and read-only messages; any other failure shows Excel's own message.
        if (e.ErrorCode == -2146827284)
        {
          if (e.Message == "'"+ Path.GetFileName(outputFilePath) + "' にアクセスできません。")
          {
            errorInfo.errorTypeVal = ErrorInfo.errorType.ERROR;
            errorInfo.errorMsg = "ファイル書込みに失敗しました。"
            + "\n" + "ファイルが他のプロセスからロックされています。"
            + "\n" + "ファイルを開いている可能性のあるプログラムを終了してください。";
          }
          else if (e.Message == "'" + Path.GetFileName(outputFilePath) + "' は読み取り専用です。アクセスできません。")
          {
            errorInfo.errorTypeVal = ErrorInfo.errorType.ERROR;
            errorInfo.errorMsg = "ファイル書込みに失敗しました。"
            + "\n" + "ファイルのアクセス権限を確認してください。";
          }
          else
          {
            errorInfo.errorMsg = e.Message;
            errorInfo.errorTypeVal = ErrorInfo.errorType.ERROR;
          }
        }
        else
        {
          errorInfo.errorMsg = e.Message;
          errorInfo.errorTypeVal = ErrorInfo.errorType.ERROR;
        }
      }
      newWorkbook.Close(false
                      , Type.Missing
                      , Type.Missing
                      );

      this.m_ExcelApp.Quit();

      return errorInfo;
    }

    /// <summary>
    /// 固定の文字列を書き込む
    /// </summary>
    /// <param name="worksheet">書き込み対象のワークシート</param>
    private void WriteFixedStrings(Worksheet worksheet)
    {
      //横書きの項目名データを書き込む
      ((Range)worksheet.Cells[1, 1]).Value = _sheetTitle;

      {
        // Labels go in row 3 from column D, one per period, so the nine labels fill D to L and the
        // total header lands in M (4 + 9 = 13).
        int offsetX = _金額表示開始列;
        int offsetY = _ヘッダ行数 - 1; //値の書きだし開始行の1行手前に書く
        foreach (string tmp in this.m_支給単位リスト)
        {
          ((Range)worksheet.Cells[offsetY, offsetX]).Value = tmp;
          ++offsetX;
        }

        ((Range)worksheet.Cells[offsetY, offsetX]).Value = this._差額合計HeaderStr;
      }
    }

    /// <summary>
    /// 書式の設定をする
    /// </summary>
    /// <param name="worksheet">シート</param>
    /// <param name="従業員数">計算対象の従業員数</param>
    private void Write書式設定(Worksheet worksheet, int 従業員数)
    {
      //金額部分の書式設定
      {
        // For n employees the amount format covers rows 4 to 4 + 3n, e.g. 4 to 10 for two
        // employees, across columns D to M.
        var endY = _ヘッダ行数 + _従業員1人当たりの行数 * 従業員数;
        worksheet.get_Range(
          worksheet.Cells[_ヘッダ行数, _金額表示開始列], worksheet.Cells[endY, _金額表示終了列]).NumberFormat = _桁区切り使用設定;
      }

      //全体書式設定
      worksheet.get_Range(
        worksheet.Cells[1, 1], worksheet.Cells[_ヘッダ行数 + _従業員1人当たりの行数 * 従業員数, _金額表示終了列]).VerticalAlignment = XlVAlign.xlVAlignBottom;           //垂直方向下に揃える

      worksheet.get_Range(
        worksheet.Cells[_ヘッダ行数, _金額表示終了列], worksheet.Cells[_ヘッダ行数 + _従業員1人当たりの行数 * 従業員数, _金額表示終了列]).Font.Bold = true; //差額合計の列を太字にする

      //罫線の設定
      XlBordersIndex[] borderArray = { XlBordersIndex.xlEdgeTop,      //上線
                                        XlBordersIndex.xlEdgeBottom    //下線
                                      };

      for (int i = 0; i < 従業員数; ++i)
      {
        // Employee i's block spans rows 4 + 3i to 6 + 3i, e.g. 7 to 9 for i = 1, and gets lines on
        // its top and bottom edges.
        int startY = _ヘッダ行数 + _従業員1人当たりの行数 * i;

        //従業員毎の区切りを上下2枚の線にして見やすくする
        var borderRange = worksheet.get_Range(
          worksheet.Cells[startY, 1], worksheet.Cells[startY + (_従業員1人当たりの行数 - 1), _金額表示終了列]);
        foreach (XlBordersIndex tmp in borderArray)
        {
          borderRange.Borders[tmp].LineStyle = XlLineStyle.xlContinuous;
        }
      }

      //全体ヘッダ部分を囲む罫線追加
      worksheet.get_Range(worksheet.Cells[_ヘッダ行数, 1], worksheet.Cells[_ヘッダ行数, _金額表示終了列]).Borders[XlBordersIndex.xlEdgeTop].Weight = XlBorderWeight.xlMedium;
      // Medium lines on the left of columns D and M run from the label row 3 to the last employee
      // row, 3 + 3n.
      var rangeBorder = worksheet.get_Range(worksheet.Cells[_ヘッダ行数 - 1, _金額表示開始列], worksheet.Cells[_ヘッダ行数 + _従業員1人当たりの行数 * 従業員数 - 1, _金額表示開始列]);

      {
        rangeBorder.Borders[XlBordersIndex.xlEdgeLeft].LineStyle = XlLineStyle.xlContinuous;
        rangeBorder.Borders[XlBordersIndex.xlEdgeLeft].Weight = XlBorderWeight.xlMedium;
      }

      rangeBorder = worksheet.get_Range(worksheet.Cells[_ヘッダ行数 - 1, _金額表示終了列], worksheet.Cells[_ヘッダ行数 + _従業員1人当たりの行数 * 従業員数 - 1, _金額表示終了列]);
      {
        rangeBorder.Borders[XlBordersIndex.xlEdgeLeft].LineStyle = XlLineStyle.xlContinuous;
        rangeBorder.Borders[XlBordersIndex.xlEdgeLeft].Weight = XlBorderWeight.xlMedium;
      }

      //スクロールしてもヘッダー部分は表示されるようにする
      worksheet.get_Range("D" + this._ヘッダ行数
       , Type.Missing).Select();

      // With D4 selected, freezing keeps rows 1 to 3 and columns A to C visible while scrolling.
      this.m_ExcelApp.ActiveWindow.FreezePanes = true;

      //最後に全てのカラムの行幅を表示する文字数に合わせる
      for (int ColumnIndex = 2; ColumnIndex <= _金額表示終了列; ++ColumnIndex)
        ((Range)worksheet.Columns[ColumnIndex
                        , Type.Missing])
                        .AutoFit();


      //最後に選択しているセルをExcelファイルの保存時、A1にセットする
      worksheet.get_Range("A1"
        , Type.Missing).Select();
    }

    /// <summary>
    /// 従業員情報を書き込む
    /// </summary>
    /// <param name="worksheet">シート</param>
    private void Write従業員情報(Worksheet worksheet, int offsetY, 従業員情報 従業員情報1名分)
    {
      // Cells are gathered first and only those marked as existing are written, so periods without
      // data stay blank instead of showing 0.
      List<CellValue> cellValueList = new List<CellValue>();

      //固定文字列を書く
      cellValueList.Add(new CellValue(1, offsetY, true, 従業員情報1名分.従業員コード));
      cellValueList.Add(new CellValue(2, offsetY, true, 従業員情報1名分.従業員氏名));

      cellValueList.Add(new CellValue(3, offsetY, true, this._支給済み非課税通勤費Str));
      cellValueList.Add(new CellValue(3, 1 + offsetY, true, this._改正後の非課税通勤費Str));
      cellValueList.Add(new CellValue(3, 2 + offsetY, true, this._差額Str));

      //支給単位分用意しておく
      for (int 支給単位番号 = 0; 支給単位番号 < 従業員情報1名分.支給単位データ.Length; ++支給単位番号)
      {
        支給単位情報 支給単位データ1つ分 = 従業員情報1名分.支給単位データ[支給単位番号];

        // Period index p goes to column 4 + p, e.g. index 6 ("10月度給与") lands in column 10, J.
        cellValueList.Add(new CellValue(this._金額表示開始列 + 支給単位番号, offsetY, 支給単位データ1つ分.bDataExist, 支給単位データ1つ分.非課税通勤費合計.ToString()));
        cellValueList.Add(new CellValue(this._金額表示開始列 + 支給単位番号, 1 + offsetY, 支給単位データ1つ分.bDataExist, 支給単位データ1つ分.改正後の非課税通勤費.ToString()));
        cellValueList.Add(new CellValue(this._金額表示開始列 + 支給単位番号, 2 + offsetY, 支給単位データ1つ分.bDataExist, 支給単位データ1つ分.差額.ToString()));
      }

      //最後に差額合計
      cellValueList.Add(new CellValue(this._金額表示終了列, 2 + offsetY, true, 従業員情報1名分.差額合計.ToString()));

      //Excelに設定できる値を書く
      foreach (CellValue cellValue in cellValueList)
      {
        if (cellValue.IsExist)
        {
          ((Range)worksheet.Cells[cellValue.Y, cellValue.X]).Value = cellValue.Value;
        }
      }
    }

    private string[] _明細項目リスト = { "非課税通勤費", "課税通勤費", "現物非課税通勤費", "現物課税通勤費" }; //読み込むシート名
    private string _sheetTitle = "非課税となる通勤手当の計算結果";
    private string _差額合計HeaderStr = "非課税となる通勤手当の差額（合計）";
    private string _支給済み非課税通勤費Str = "支給済みの非課税通勤費";
    private string _改正後の非課税通勤費Str = "改正後の非課税通勤費";
    private string _差額Str = "差額";

    private int _ヘッダ行数 = 4; //値の書きだし開始行
    private int _従業員1人当たりの行数 = 3; //非課税通勤費、改正後の非課税通勤費、差額に分かれているため

    private int _金額表示開始列 = 4; //D列
    /// <summary>
    /// 13 is column D (4) plus the nine periods, which makes it the total column.
    /// </summary>
    private int _金額表示終了列 = 13; //M列

    private string _桁区切り使用設定 = @"###,##0";

    /// <summary>
    /// Excelファイルの1セルを表現するクラス
    /// </summary>
    private class CellValue
    {
      public int X { get; set; }
      public int Y { get; set; }

      /// <summary>
      /// 従業員によってデータありなしセルがあるためそれを判別する
      /// </summary>
      public bool IsExist { get; set; }
      public string Value { get; set; }

      /// <summary>
      /// コンストラクタ
      /// </summary>
      /// <param name="x">x座標</param>
      /// <param name="y">y座標</param>
      /// <param name="value">値</param>
      public CellValue(int x, int y, bool isExist, string value)
      {
        this.X = x;
        this.Y = y;

        this.IsExist = isExist;

        this.Value = value;
      }
    }

    /// <summary>
    /// 従業員1名分の情報
    /// </summary>
    private struct 従業員情報
    {
      public string 従業員コード;
      public string 従業員氏名;
      public 支給単位情報[] 支給単位データ;
      public long 差額合計;
    }

    /// <summary>
    /// 支給単位1つ分の情報
    /// </summary>
    private struct 支給単位情報
    {
      public bool bDataExist;
      public long 現物非課税通勤費;
      public long 非課税通勤費;
      public long 現物課税通勤費;
      public long 課税通勤費;
      public long 非課税通勤費合計;
      public long 課税通勤費合計;
      public long 改正後の非課税通勤費;
      public long 差額;
    }
  }
}
