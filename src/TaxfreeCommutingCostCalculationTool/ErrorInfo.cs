/*
 * Outcome of a read or write step: a severity kind and a message, starting as SUCCESS with an
 * empty message.
 */
namespace TaxfreeCommutingCostCalculationTool
{
  public class ErrorInfo
  {
    public enum errorType
    {
      SUCCESS,
      ERROR,
      WARNING
    }
    public errorType errorTypeVal { get; set; }
    public string errorMsg { get; set; }

    public ErrorInfo()
    {
      this.errorTypeVal = errorType.SUCCESS;
      this.errorMsg = string.Empty;
    }
  }
}
