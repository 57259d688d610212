/*
 * Checks how CalcNewTaxFreeCommutingCost turns a paid tax-free amount and a taxable amount into
 * the revised tax-free amount.
 */
using Xunit;

namespace TaxfreeCommutingCostCalculationTool.Tests
{
  public class CalculatorTests
  {
    [Theory]
    [InlineData(7100, 900, 7300)]       //旧限度額1か月分は新限度額1か月分
    [InlineData(21300, 2700, 21900)]    //7100の3か月分は7300の3か月分
    [InlineData(77400, 10000, 81000)]   //12900の6か月分は13500の6か月分
    [InlineData(7100, 100, 7200)]       //支給総額を超えない
    [InlineData(7100, 0, 7100)]         //課税分がなければそのまま
    [InlineData(14200, 1000, 14200)]    //7100の2か月分は対象外
    [InlineData(7000, 500, 7000)]       //旧限度額の倍数でなければそのまま
    public void 旧限度額の1か月3か月6か月分だけを新限度額に直す(long 非課税, long 課税, long 改正後)
    {
      // For example, 7100 tax-free plus 100 taxable makes 7200 in total, which is below 7300, so
      // the result is 7200 rather than 7300.
      Assert.Equal(改正後, Calculator.CalcNewTaxFreeCommutingCost(非課税, 課税));
    }
  }
}
