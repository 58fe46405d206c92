/*
 * Provides event-argument types and a reflection helper. One event type carries an old and a new
 * selected row index. The other carries a double-click's coordinates and DataGrid hit-test result.
 * The static extension method reports whether a type implements or inherits from a given generic
 * type definition.
 */
using System;
using HitTestInfo = System.Windows.Forms.DataGrid.HitTestInfo;

namespace BraroLin.IxbeNia.GalroNix.Client
{
  public class SelectedRowIndexChangedEventArgs : EventArgs
  {
    public int OldIndex;
    public int NewIndex;

    public SelectedRowIndexChangedEventArgs(int oldVal, int newVal)
    {
      OldIndex = oldVal;
      NewIndex = newVal;
    }
  }

  public class DoubleClickEventArgs : EventArgs
  {
    private int _x;
    private int _y;
    private HitTestInfo _hti;

    public DoubleClickEventArgs(int x, int y, HitTestInfo hti)
    {
      _x = x; _y = y; _hti = hti;
    }

    public int X
    {
      get { return _x; }
    }

    public int Y
    {
      get { return _y; }
    }

    public HitTestInfo Hti
    {
      get { return _hti; }
    }

    public override string ToString()
    {
      // Numbers use invariant culture, so x=3, y=7 always yields "{ 3,7," followed by the hit-test
      // text and "}".
      return "{ " + _x.ToString(System.Globalization.CultureInfo.InvariantCulture) +
          "," + _y.ToString(System.Globalization.CultureInfo.InvariantCulture) +
          "," + FullRowSelectDataGrid.HtiHelper(_hti) + "}";
    }
  }

  public static class Helpers
  {
    /// <summary>
    /// genericType should be an open definition such as typeof(IList&lt;&gt;). Only interfaces and
    /// base classes are compared, never givenType itself, so List&lt;int&gt; against List&lt;&gt;
    /// returns false.
    /// </summary>
    public static bool IsAssignableToGenericType(this Type givenType, Type genericType)
    {
      var interfaceTypes = givenType.GetInterfaces();

      foreach (var it in interfaceTypes)
      {
        if (it.IsGenericType)
        {
          if (it.GetGenericTypeDefinition() == genericType)
          {
            return true;
          }
        }
      }

      // Interfaces and object have no base type, so the recursion ends here.
      if (givenType.BaseType == null)
      {
        return false;
      }

      return givenType.BaseType != null &&
             (givenType.BaseType.IsGenericType && givenType.BaseType.GetGenericTypeDefinition() == genericType ||
              IsAssignableToGenericType(givenType.BaseType, genericType));
    }
  }
}
