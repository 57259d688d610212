// Excel の相互運用アセンブリ (Microsoft.Office.Interop.Excel) のスタンドイン。
// ExcelOperation が使う列挙値だけをもつ。
namespace Microsoft.Office.Interop.Excel
{
  /// <summary>
  /// Numeric values differ from Excel's.
  /// </summary>
  public enum XlSaveAsAccessMode { xlNoChange }

  public enum XlVAlign { xlVAlignBottom }

  public enum XlBordersIndex { xlEdgeTop, xlEdgeBottom, xlEdgeLeft }

  public enum XlLineStyle { xlContinuous }

  public enum XlBorderWeight { xlMedium }
}
