/*
 * Converts a month's tax-free commuting total to the amount allowed under the revised limits. It
 * matches the total to an allowed multiple of an old limit and caps the result at the month's
 * whole commuting pay; otherwise it returns the total unchanged.
 */
namespace TaxfreeCommutingCostCalculationTool
{
  /// <summary>
  /// 計算処理をもつクラス
  /// </summary>
  public static class Calculator
  {
    /// <summary>
    /// Both lists hold this many limits, and entries at the same index correspond.
    /// </summary>
    const int gendogakuNum = 7; //限度額の種類数． 4200,7100,・・・、31600

    /// <summary>
    /// 新しい非課税限度改正前のリスト
    /// </summary>
    static int[] kaiseimaeGendogaku = new int[]{ 4200, 7100, 12900, 18700, 24400, 28000, 31600 };

    /// <summary>
    /// 改正後のリスト
    /// </summary>
    static int[] kaiseigoGendogaku = new int[]{ 4200, 7300, 13500, 19700, 25900, 32300, 38700 };

    /// <summary>
    /// 新改正後の非課税通勤費の計算処理をする
    /// </summary>
    /// <param name="hikazeiTsukinTeate">非課税月々計＋現物非課税の数値</param>
    /// <param name="kazeiTsukinTeate">課税月々計＋現物課税の数値</param>
    /// <returns>改正後の非課税通勤費</returns>
    public static long CalcNewTaxFreeCommutingCost(long hikazeiTsukinTeate, long kazeiTsukinTeate)
    {
      if (kazeiTsukinTeate <= 0)
        return hikazeiTsukinTeate; //新しい限度内なので計算する意味がないので非課税月々計＋非課税現物

      //ここで非課税月々計＋非課税現物を旧限度額の何倍かチェック
      for (int i = 0; i < gendogakuNum; ++i)
      {
        long amari = hikazeiTsukinTeate % kaiseimaeGendogaku[i];
        long bairitsu = hikazeiTsukinTeate / kaiseimaeGendogaku[i];

        //割り切れたらその倍率で計算
        if (amari == 0)
        {
          // Old limits are tried from smallest up, and the first that divides the total with a
          // multiple of 1, 3 or 6 wins; e.g. 21300 tax-free with 2000 taxable fails 4200, divides
          // 7100 three times, and gives min(7300*3, 23300) = 21900.
          if (bairitsu == 1 || bairitsu == 3 || bairitsu == 6)
          {
            long newCost = hikazeiTsukinTeate + kazeiTsukinTeate;
            long newHikazei = kaiseigoGendogaku[i] * bairitsu;
            if (newHikazei > newCost)
              newHikazei = newCost;

            return newHikazei;
          }
        }
      }

      return hikazeiTsukinTeate; //見つからなかったら計算前の結果を返す
    }
  };
}
