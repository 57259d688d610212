/*
 * Runs ExcelOperation end to end against real .xlsx files. SaveInput builds a payroll workbook
 * with ClosedXML, and the tests reopen the output with ClosedXML to compare cell text. xUnit
 * creates a new instance for each test, so the constructor makes a private temporary folder and
 * Dispose deletes it with every file in it. The error tests check the error type and the exact
 * message. The failed-read test also checks that the input file is no longer held open.
 */
using ClosedXML.Excel;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Xunit;

namespace TaxfreeCommutingCostCalculationTool.Tests
{
  /// <summary>
  /// 計算して保存ボタンと同じく Read、Calculate、Write の順に呼ぶ
  /// </summary>
  public class ExcelOperationTests : IDisposable
  {
    /// <summary>
    /// The same message is expected for each of the three kinds of unreadable input.
    /// </summary>
    private const string fileInputErrorMsg = "ファイル読込みに失敗しました。"
      + "\n" + "賃金台帳からExcelに出力したファイルを指定してください。"
      + "\n" + "賃金台帳の出力方法はメイン画面の［製品サポート・業務情報］をご確認ください。";

    /// <summary>
    /// The leading spaces in the month headers reappear in the expected output headers, so they
    /// must be kept.
    /// </summary>
    private static readonly string[] 見出し = { "従業員コード", "従業員氏名", "所属", " 1月度給与", " 4月度給与", " 5月度給与", " 6月度給与", "合計" };
    private static readonly object[] 山田_非課税 = { "1001", "山田太郎", "営業", 7100, 7100, 7100, 7100, 28400 };
    private static readonly object[] 山田_課税 = { "1001", "山田太郎", "営業", 900, 900, 900, 900, 3600 };
    /// <summary>
    /// The null entries stay blank cells. Because 4200 is not a multiple of 7100, it is written
    /// back unchanged with a difference of 0.
    /// </summary>
    private static readonly object[] 鈴木_非課税 = { "1002", "鈴木花子", "総務", null, 4200, null, 4200, 8400 };

    /// <summary>
    /// A random name gives each test instance its own folder, so the fixed file names below never
    /// clash.
    /// </summary>
    private string m_Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public ExcelOperationTests()
    {
      Directory.CreateDirectory(this.m_Folder);
    }

    public void Dispose()
    {
      Directory.Delete(this.m_Folder, true);
    }

    /// <summary>
    /// シート名と従業員の行から賃金台帳の集計表を作る
    /// </summary>
    private string SaveInput(params (string シート名, object[][] 行)[] シート)
    {
      string path = Path.Combine(this.m_Folder, "賃金台帳.xlsx");
      using (var workbook = new XLWorkbook())
      {
        foreach (var (シート名, 行) in シート)
        {
          var worksheet = workbook.AddWorksheet(シート名);
          // The header row is prepended and each row is paired with a 1-based row number. The
          // header goes to row 1 and the first employee to row 2.
          foreach (var (値, row) in 行.Prepend(見出し).Select((値, row) => (値, row + 1)))
          {
            for (int column = 1; column <= 値.Length; ++column)
              worksheet.Cell(row, column).Value = XLCellValue.FromObject(値[column - 1]);
          }
        }
        workbook.SaveAs(path);
      }
      return path;
    }

    private string Save正しいInput()
    {
      // All four sheets are present. The two 現物 sheets hold only the header row.
      return this.SaveInput(("現物課税通勤費", new object[0][])
        , ("非課税通勤費", new[] { 山田_非課税, 鈴木_非課税 })
        , ("課税通勤費", new[] { 山田_課税 })
        , ("現物非課税通勤費", new object[0][]));
    }

    [Fact]
    public void 計算して保存すると改正後の非課税通勤費と差額を書き出す()
    {
      string input = this.Save正しいInput();
      string output = Path.Combine(this.m_Folder, "計算結果.xlsx");
      var excelOperation = new ExcelOperation();

      //同じ画面で2回押しても同じ結果になる
      for (int click = 0; click < 2; ++click)
      {
        // Read is called again on the same instance in each pass. If state added up, the second
        // total would read 1200 instead of 600.
        Assert.Equal(ErrorInfo.errorType.SUCCESS, excelOperation.Read(input).errorTypeVal);
        excelOperation.Calculate();
        Assert.Equal(ErrorInfo.errorType.SUCCESS, excelOperation.Write(output).errorTypeVal);

        using (var workbook = new XLWorkbook(output))
        {
          var worksheet = workbook.Worksheet(1);
          string[] expected =
          {
            "非課税となる通勤手当の計算結果||||||||||||",
            "||||||||||||",
            "||| 4月度給与| 5月度給与| 6月度給与| 7月度給与| 8月度給与| 9月度給与|10月度給与|11月度給与|12月度給与|非課税となる通勤手当の差額（合計）",
            "1001|山田太郎|支給済みの非課税通勤費|7100|7100|7100|||||||",
            "||改正後の非課税通勤費|7300|7300|7300|||||||",
            "||差額|200|200|200|||||||600",
            "1002|鈴木花子|支給済みの非課税通勤費|4200||4200|||||||",
            "||改正後の非課税通勤費|4200||4200|||||||",
            "||差額|0||0|||||||0",
          };
          for (int row = 1; row <= expected.Length; ++row)
          {
            // Each expected string joins the text of 13 columns with "|". Blank cells give empty
            // text.
            Assert.Equal(expected[row - 1], string.Join("|"
              , Enumerable.Range(1, 13).Select(column => worksheet.Cell(row, column).Value.ToString())));
          }
          // This checks that the total 600 is a number, which the text comparison above cannot
          // tell from the text "600".
          Assert.True(worksheet.Cell(6, 13).Value.IsNumber);
        }
      }
    }

    [Theory]
    [InlineData("課税通勤費のシートがない")]
    [InlineData("金額が数値でない")]
    [InlineData("Excelのファイルでない")]
    public void 読めない入力はエラーを返しファイルを開いたままにしない(string 誤り)
    {
      string input;
      switch (誤り)
      {
        case "課税通勤費のシートがない":
          input = this.SaveInput(("非課税通勤費", new[] { 山田_非課税 }), ("現物非課税通勤費", new object[0][]), ("現物課税通勤費", new object[0][]));
          break;
        case "金額が数値でない":
          // The taxable row has "九百" in its 4月 column and stops after that column.
          input = this.SaveInput(("非課税通勤費", new[] { 山田_非課税 }), ("課税通勤費", new[] { new object[] { "1001", "山田太郎", "営業", 900, "九百" } })
            , ("現物非課税通勤費", new object[0][]), ("現物課税通勤費", new object[0][]));
          break;
        default:
          input = Path.Combine(this.m_Folder, "賃金台帳.xlsx");
          // Comma-separated text under an .xlsx name is not a valid workbook package.
          File.WriteAllText(input, "従業員コード,従業員氏名");
          break;
      }

      ErrorInfo errorInfo = new ExcelOperation().Read(input);

      Assert.Equal(ErrorInfo.errorType.ERROR, errorInfo.errorTypeVal);
      Assert.Equal(fileInputErrorMsg, errorInfo.errorMsg);
      // Opening with FileShare.None throws if Read still holds the file. The stub's Workbooks.Open
      // keeps its read stream until Close.
      using (new FileStream(input, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
    }

    [Fact]
    public void 保存先が他のプロセスに開かれているとエラーを返す()
    {
      string input = this.Save正しいInput();
      string output = Path.Combine(this.m_Folder, "計算結果.xlsx");
      var excelOperation = new ExcelOperation();
      Assert.Equal(ErrorInfo.errorType.SUCCESS, excelOperation.Read(input).errorTypeVal);
      excelOperation.Calculate();

      // This holds the output with FileShare.None, so SaveAs's FileShare.None stream fails with an
      // IOException. That exception is what should produce the locked-file message.
      using (new FileStream(output, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
      {
        ErrorInfo errorInfo = excelOperation.Write(output);

        Assert.Equal(ErrorInfo.errorType.ERROR, errorInfo.errorTypeVal);
        Assert.Equal("ファイル書込みに失敗しました。"
          + "\n" + "ファイルが他のプロセスからロックされています。"
          + "\n" + "ファイルを開いている可能性のあるプログラムを終了してください。", errorInfo.errorMsg);
      }
    }

    [Fact]
    public void 捨てたExcelOperationを回収してもプロセスは終わらない()
    {
      // The test passes just by returning. Collecting and finalizing the dropped instance must not
      // end the test process.
      Drop();
      GC.Collect();
      GC.WaitForPendingFinalizers();
    }

    /// <summary>
    /// NoInlining keeps the only reference inside Drop's frame, so nothing roots the object once
    /// Drop returns.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void Drop()
    {
      new ExcelOperation();
    }
  }
}
