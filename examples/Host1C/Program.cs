// Host1C: stands in for the accounting host (1C:Enterprise), which can't be had here. It does the host's
// part for an add-in or equipment driver: creates the class named by its ProgId, hands an IAsyncEvent to
// IInitDone.Init where the driver implements IInitDone, then runs the calls a script gives, one per line,
// written as the host's own scripts write them, and prints each result and out value.
//
// Usage: mono Host1C.exe <ProgId> [script]   (the script is read from stdin when no file is given)
// Script lines:
//   Method(arg, ...)   call; args: "string" ("" inside is a quote), 12, 1.5, True/Истина, False/Ложь,
//                      Undefined/Неопределено, or a variable name: an out/ref parameter fills the variable,
//                      and later lines pass its value
//   Property           read a property;   Property = value   set it
//   // comment, empty lines are skipped
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using System.Text.RegularExpressions;

namespace Host1C
{
  /// <summary>
  /// Finds the driver class by ProgId among the DLLs beside the host, creates it and, when it
  /// implements IInitDone, calls Init with an event printer before any script line and Done after
  /// the last. Each script line goes to Run, which uses regexes to tell an assignment, a property
  /// read and a method call apart. Arguments go through ParseArgs and Literal, then Value and
  /// Convert turn them into the parameter types, and Format prints the results. Out and ref results
  /// land in the shared _vars table, so later lines can pass them by name.
  /// </summary>
  class Program
  {
    /// <summary>
    /// Stands for a bare word that is not a number, boolean or Undefined; it is looked up in _vars
    /// when passed, and it is filled when bound to an out or ref parameter.
    /// </summary>
    class Var { public string Name; }

    /// <summary>
    /// Names match ignoring case, and a name never assigned reads as null.
    /// </summary>
    static readonly Dictionary<string, object> _vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

    static int Main(string[] args)
    {
      // UTF-8 without a byte order mark, so Cyrillic names and values print as text.
      Console.OutputEncoding = new UTF8Encoding(false);
      if (args.Length < 1)
      {
        Console.Error.WriteLine("Usage: mono Host1C.exe <ProgId> [script]");
        // Exit codes are 2 for missing arguments, 1 for an unknown ProgId and 0 after the script
        // has run.
        return 2;
      }
      Type type = FindByProgId(args[0]);
      if (type == null)
      {
        Console.Error.WriteLine("ProgId not found: " + args[0]);
        return 1;
      }
      object driver = Activator.CreateInstance(type);
      Console.WriteLine("Created {0} ({1})", args[0], type.FullName);

      // Matched by name only, so an IInitDone from any namespace counts.
      Type initDone = type.GetInterfaces().FirstOrDefault(i => i.Name == "IInitDone");
      if (initDone != null)
      {
        // IAsyncEvent is searched only in the driver's own assembly; without it Init gets a plain
        // object.
        Type asyncEvent = type.Assembly.GetTypes().FirstOrDefault(t => t.IsInterface && t.Name == "IAsyncEvent");
        object connection = asyncEvent != null ? new AsyncEventPrinter(asyncEvent).GetTransparentProxy() : new object();
        initDone.GetMethod("Init").Invoke(driver, new[] { connection });
        // GetInfo gets a three-element array as its one argument; afterwards info[0] holds
        // whatever array the call left there, and its first element is printed.
        var info = new object[] { new object[3] };
        initDone.GetMethod("GetInfo").Invoke(driver, info);
        Console.WriteLine("IInitDone.Init: GetInfo = {0}", Format(((object[])info[0])[0]));
      }

      // Without a file argument, lines are read from standard input until it ends.
      using (TextReader script = args.Length > 1 ? new StreamReader(args[1]) : Console.In)
      {
        string line;
        while ((line = script.ReadLine()) != null)
        {
          // Trailing semicolons are dropped so lines written as in host scripts parse, e.g.
          // "Open();" becomes "Open()".
          line = line.Trim().TrimEnd(';');
          if (line.Length > 0 && !line.StartsWith("//"))
            Run(driver, line);
        }
      }

      if (initDone != null)
        initDone.GetMethod("Done").Invoke(driver, null);
      return 0;
    }

    /// <summary>Looks for the class with this ProgId in the assemblies beside the host.</summary>
    static Type FindByProgId(string progId)
    {
      // Only *.dll files in the host's base folder are scanned; a file that fails to load is
      // skipped, while a partly loadable one still offers its loaded types, with nulls for the
      // rest.
      foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
      {
        Type[] types;
        try { types = Assembly.LoadFrom(file).GetTypes(); }
        catch (ReflectionTypeLoadException x) { types = x.Types; }
        catch (Exception) { continue; }
        foreach (Type t in types)
        {
          if (t == null) continue;
          // Reads the attribute without constructing it; the first type whose ProgId equals the
          // argument ignoring case wins.
          var attr = t.GetCustomAttributesData().FirstOrDefault(a => a.AttributeType == typeof(ProgIdAttribute));
          if (attr != null && string.Equals((string)attr.ConstructorArguments[0].Value, progId, StringComparison.OrdinalIgnoreCase))
            return t;
        }
      }
      return null;
    }

    static void Run(object driver, string line)
    {
      Type type = driver.GetType();
      try
      {
        // Tried first, and it needs only spaces between the name and "=", so "Port = 3" sets a
        // property while Call("a=b") stays a call.
        Match set = Regex.Match(line, @"^(\w+)\s*=(.*)$");
        if (set.Success)
        {
          PropertyInfo p = FindProperty(type, set.Groups[1].Value);
          // Only the first value on the right side is used, so "Port = 3, 4" sets 3.
          object value = Convert(Value(ParseArgs(set.Groups[2].Value)[0]), p.PropertyType);
          p.SetValue(driver, value);
          Console.WriteLine("{0} = {1}", p.Name, Format(value));
          return;
        }
        Match call = Regex.Match(line, @"^(\w+)\s*(?:\((.*)\))?$");
        if (!call.Success)
        {
          Console.WriteLine("! cannot read: " + line);
          return;
        }
        string name = call.Groups[1].Value;
        // A bare name is tried as a property first; if none matches, it falls through as a call
        // with no arguments.
        if (!call.Groups[2].Success)
        {
          PropertyInfo p = FindProperty(type, name);
          if (p != null)
          {
            Console.WriteLine("{0} = {1}", p.Name, Format(p.GetValue(driver)));
            return;
          }
        }
        List<object> args = ParseArgs(call.Groups[2].Value);
        // Overloads are told apart only by parameter count; the first public instance method with
        // that name, ignoring case, and that count is taken.
        MethodInfo m = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
          .FirstOrDefault(mi => string.Equals(mi.Name, name, StringComparison.OrdinalIgnoreCase) && mi.GetParameters().Length == args.Count);
        if (m == null)
        {
          Console.WriteLine("! no method {0} with {1} parameters", name, args.Count);
          return;
        }
        ParameterInfo[] parameters = m.GetParameters();
        object[] values = new object[args.Count];
        for (int i = 0; i < values.Length; i++)
        {
          Type pt = parameters[i].ParameterType;
          // Out parameters start as null; ref parameters get the value converted to their element
          // type, e.g. int for int&.
          values[i] = parameters[i].IsOut ? null : Convert(Value(args[i]), pt.IsByRef ? pt.GetElementType() : pt);
        }
        // Invoke writes out and ref results back into values, which the loop below reads.
        object result = m.Invoke(driver, values);
        Console.WriteLine(m.ReturnType == typeof(void) ? "{0}" : "{0} = {1}", Shorten(line), Format(result));
        for (int i = 0; i < values.Length; i++)
        {
          if (!parameters[i].ParameterType.IsByRef) continue;
          var v = args[i] as Var;
          // Only an argument written as a variable name stores its result; a literal in a ref
          // position prints under the parameter's own name.
          if (v != null) _vars[v.Name] = values[i];
          Console.WriteLine("  {0} = {1}", v != null ? v.Name : parameters[i].Name, Format(values[i]));
        }
      }
      catch (Exception x)
      {
        // Exceptions thrown by the driver arrive wrapped by reflection; the inner one carries the
        // driver's message.
        if (x is TargetInvocationException && x.InnerException != null) x = x.InnerException;
        Console.WriteLine("! {0}: {1}: {2}", Shorten(line), x.GetType().Name, x.Message);
      }
    }

    static string Shorten(string line)
    {
      // Lines longer than 80 characters print as the first 60, " ... " and the last 15, e.g.
      // characters 0–59 and 85–99 of a 100-character line.
      return line.Length > 80 ? line.Substring(0, 60) + " ... " + line.Substring(line.Length - 15) : line;
    }

    static PropertyInfo FindProperty(Type type, string name)
    {
      return type.GetProperties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    static object Value(object arg)
    {
      var v = arg as Var;
      if (v == null) return arg;
      object value;
      return _vars.TryGetValue(v.Name, out value) ? value : null;
    }

    static object Convert(object value, Type type)
    {
      // null and values already of the target type pass unchanged.
      if (value == null || type.IsInstanceOfType(value)) return value;
      if (type.IsEnum) return Enum.ToObject(type, System.Convert.ToInt32(value, CultureInfo.InvariantCulture));
      // Nullable targets convert to their underlying type; the invariant culture keeps the decimal
      // point independent of the system locale.
      return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
    }

    static List<object> ParseArgs(string s)
    {
      var list = new List<object>();
      int i = 0;
      while (i < s.Length)
      {
        while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        if (i >= s.Length) break;
        if (s[i] == '"')
        {
          var sb = new StringBuilder();
          for (i++; i < s.Length; i++)
          {
            // A quote ends the string unless a second quote follows; ++i steps onto that second
            // quote, so "a""b" yields a"b.
            if (s[i] == '"' && (i + 1 >= s.Length || s[++i] != '"')) break;
            sb.Append(s[i]);
          }
          list.Add(sb.ToString());
        }
        else
        {
          int start = i;
          while (i < s.Length && s[i] != ',') i++;
          // Unquoted text runs to the next comma and is trimmed before Literal reads it.
          list.Add(Literal(s.Substring(start, i - start).Trim()));
        }
        while (i < s.Length && s[i] != ',') i++;
        // Steps past the comma; the loop above drops anything between a closing quote and that
        // comma.
        i++;
      }
      return list;
    }

    static object Literal(string word)
    {
      int n;
      double d;
      // Integers are tried before doubles, so 12 gives an int and 12.0 gives a double.
      if (int.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out n)) return n;
      if (double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
      switch (word.ToLowerInvariant())
      {
        case "true": case "истина": return true;
        case "false": case "ложь": return false;
        case "undefined": case "неопределено": return null;
      }
      // Any other word, including the empty one between the commas of f(,), becomes a variable
      // name.
      return new Var { Name = word };
    }

    static string Format(object value)
    {
      if (value == null) return "Undefined";
      if (value is string) return "\"" + value + "\"";
      if (value is bool) return (bool)value ? "True" : "False";
      var array = value as object[];
      // Only object[] prints as a list; other arrays fall through to Convert.ToString and print
      // their type name.
      if (array != null) return "[" + string.Join(", ", array.Select(Format)) + "]";
      return System.Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>The host's IAsyncEvent: prints each event the add-in sends.</summary>
    class AsyncEventPrinter : RealProxy
    {
      /// <summary>
      /// The transparent proxy takes the driver's IAsyncEvent type, so every call on it arrives at
      /// Invoke.
      /// </summary>
      public AsyncEventPrinter(Type asyncEvent) : base(asyncEvent) { }

      public override IMessage Invoke(IMessage msg)
      {
        var call = (IMethodCallMessage)msg;
        Console.WriteLine("Event {0}({1})", call.MethodName, string.Join(", ", call.InArgs.Select(Format)));
        // Returns null and hands the arguments back unchanged, so any method the driver calls on
        // the interface completes.
        return new ReturnMessage(null, call.Args, call.ArgCount, call.LogicalCallContext, call);
      }
    }
  }
}
