/*
 * Writes debug lines on method entry and exit, building a format string per method on first use
 * and caching it by MethodBase. LogEnter lists the non-out parameters as name={n}, marks ref ones
 * and quotes string values; LogLeave prints the method name and, for non-void methods, the result.
 * Callers pass args for the non-out parameters only, in order, because the placeholder numbers
 * count just those.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using log4net;

namespace BraroLin.IxbeNia.GalroNix.ManagedCelDriver.Util
{
    internal static class MethodLog
    {
        /// <summary>
        /// Entries are never removed: one cached format per method that has been logged.
        /// </summary>
        private static Dictionary<MethodBase, string> _methodEnterMessages = new Dictionary<MethodBase, string>();
        private static Dictionary<MethodBase, string> _methodLeaveMessages = new Dictionary<MethodBase, string>();

        public static void LogEnter(ILog log, MethodBase method, object[] args)
        {
            ParameterInfo[] parameters = method.GetParameters();
            string format;
            // Whether a value is quoted depends on the args of the first call and is then fixed in
            // the cache, so if that first argument was null, later string values appear without
            // quotes.
            if (!_methodEnterMessages.TryGetValue(method, out format))
            {
                StringBuilder formatBuilder = new StringBuilder();
                formatBuilder.Append(">>> ");
                formatBuilder.Append(method.Name);
                formatBuilder.Append('(');
                if (parameters.Length > 0)
                {
                    formatBuilder.Append(' ');

                    int paramIndex = 0;
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        ParameterInfo paramInfo = parameters[i];
                        // Out parameters take no argument slot. Example: Foo(string a, out int b,
                        // ref int c) with args {"x", 5} gives the format >>> Foo( a="{0}", ref
                        // c={1} ), which logs as >>> Foo( a="x", ref c=5 ).
                        if (!paramInfo.IsOut)
                        {
                            if (paramIndex > 0)
                            {
                                formatBuilder.Append(", ");
                            }
                            if (paramInfo.ParameterType.IsByRef)
                            {
                                formatBuilder.Append("ref ");
                            }
                            formatBuilder.Append(paramInfo.Name);
                            formatBuilder.Append("=");
                            object arg = args[paramIndex];
                            if (arg is string) formatBuilder.Append('"');
                            formatBuilder.Append('{');
                            formatBuilder.Append(paramIndex);
                            formatBuilder.Append('}');
                            if (arg is string) formatBuilder.Append('"');
                            paramIndex++;
                        }
                    }

                    // The padding spaces appear only when the method has parameters, so a method
                    // with none logs "Foo()", and one whose only parameters are out logs "Foo(
                    // )".
                    formatBuilder.Append(' ');
                }
                formatBuilder.Append(')');

                format = formatBuilder.ToString();
                _methodEnterMessages[method] = format;
            }
            log.DebugFormat(format, args);
        }

        public static void LogLeave(ILog log, MethodBase method, object res)
        {
            // The cast needs a MethodInfo; passing a ConstructorInfo throws InvalidCastException.
            MethodInfo mi = (MethodInfo)method;
            string format;
            if (!_methodLeaveMessages.TryGetValue(method, out format))
            {
                StringBuilder formatBuilder = new StringBuilder();
                formatBuilder.Append("<<< ");
                formatBuilder.Append(method.Name);
                formatBuilder.Append("()");
                // Example: a method Get returning the string "abc" logs <<< Get() = "abc", while a
                // void method logs only <<< Get().
                if (mi.ReturnType != typeof(void))
                {
                    formatBuilder.Append(" = ");
                    if (mi.ReturnType == typeof(string)) formatBuilder.Append('"');
                    formatBuilder.Append("{0}");
                    if (mi.ReturnType == typeof(string)) formatBuilder.Append('"');
                }
                format = formatBuilder.ToString();
                _methodLeaveMessages[method] = format;
            }
            log.DebugFormat(format, res);
        }
    }
}
