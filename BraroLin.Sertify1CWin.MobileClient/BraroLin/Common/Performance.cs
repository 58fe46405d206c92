/*
 * Times one delegate call with the Windows CE tick counter. The duration is returned in seconds
 * and also kept in a static property, so the latest measurement can be read later.
 */
using System.Windows.Forms;

namespace BraroLin.Common
{
  #region Performance
  internal class Performance
  {
    [System.Runtime.InteropServices.DllImport("coredll")]
    private static extern uint GetTickCount();

    private static double _lastResult;
    public static double LastResult
    {
      get { return _lastResult; }
      private set { _lastResult = value; }
    }

    public static double MeasureOne(MeasuredMethodDelegate method)
    {
      double start = GetTimer();
      method();
      double finish = GetTimer();
      double total = finish - start;
      LastResult = total;
      return total;
    }

    public static double MeasureOneToDebugConsole(string methodName, MeasuredMethodDelegate method)
    {
      return MeasureOne(method);
    }

    private static double GetTimer()
    {
      // GetTickCount counts milliseconds, so multiplying by 0.001 gives seconds: 2500 ticks become
      // 2.5.
      return GetTickCount() * 0.001;
    }
  }
  #endregion
}
