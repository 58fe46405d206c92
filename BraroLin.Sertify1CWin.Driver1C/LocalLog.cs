using System.Reflection;
using System.Text;
using log4net;

namespace BraroLin.Sertify1CWin.Driver1C
{
  /// <summary>
  /// Пишет в лог вход в метод и выход из него. args - все параметры метода по порядку, out-параметры тоже.
  /// </summary>
  internal static class LocalLog
  {
    public static void LogEnter(ILog log, MethodBase method, params object[] args)
    {
      if (log.IsDebugEnabled)
        log.Debug(">>> " + Format(method, args));
    }

    /// <returns>result, чтобы вызывающий мог вернуть его сразу</returns>
    public static object LogLeave(ILog log, MethodBase method, object result, params object[] args)
    {
      if (log.IsDebugEnabled)
        log.Debug("<<< " + Format(method, args) + " = " + result);
      return result;
    }

    public static string GetMethodName(MethodBase method)
    {
      return method.DeclaringType.Name + "." + method.Name;
    }

    private static string Format(MethodBase method, object[] args)
    {
      var sb = new StringBuilder(GetMethodName(method)).Append('(');
      var parameters = method.GetParameters();
      for (int i = 0; i < parameters.Length && i < args.Length; i++)
        sb.Append(i > 0 ? ", " : " ").Append(parameters[i].Name).Append('=').Append(args[i] is string ? "\"" + args[i] + "\"" : args[i]);
      return sb.Append(" )").ToString();
    }
  }
}
