/*
 * A WinForms DataGrid that keeps its own selected row in _selectedRowIndex and redraws so the
 * whole row shows as selected. The SelectedRowIndex and SelectedItem setters, cell clicks, Up/Down
 * keys and the Move methods each follow the same steps: update the field, copy it to
 * CurrentRowIndex, scroll, invalidate and raise SelectedRowIndexPropertyChanged with the old and
 * new index. OnPaint then brings the base grid's row selection in line with the field. OnMouseDown
 * detects double-clicks itself from timing and hit tests, and raises CellDoubleClick through the
 * message queue. Static helpers read non-public DataGrid fields by reflection for layout sizes,
 * and GetDataGridStyle builds a DataGridTableStyle for a DataTable or a generic list, setting
 * column order and widths from ColumnSetting and DataSourceSetting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Globalization;

namespace BraroLin.IxbeNia.GalroNix.Client
{
    /// <summary>
    /// Грид, с которым можно работать, как с таблицей
    /// </summary>
    internal class FullRowSelectDataGrid : DataGrid, ISupportInitialize
    {
        #region EVENTS

        /// <summary>
        /// Backing delegate for SelectedRowIndexPropertyChanged; the explicit add and remove let
        /// OnSelectedRowIndexChanged test it for null before invoking.
        /// </summary>
        private EventHandler<SelectedRowIndexChangedEventArgs> _selectedRowIndexChanged;
        /// <summary>
        /// Raised by the SelectedRowIndex setter, single cell clicks and the Move methods, with the
        /// previous and new index; the double-click path in OnMouseDown changes the row without
        /// raising it.
        /// </summary>
        public event EventHandler<SelectedRowIndexChangedEventArgs> SelectedRowIndexPropertyChanged
        {
            add { this._selectedRowIndexChanged += value; }
            remove { this._selectedRowIndexChanged -= value; }
        }

        /// <summary>
        /// OnMouseDown also tests this delegate, so double-clicks are detected only while at least
        /// one handler is attached.
        /// </summary>
        private EventHandler<DoubleClickEventArgs> cellDoubleClick;
        public event EventHandler<DoubleClickEventArgs> CellDoubleClick
        {
            add { cellDoubleClick += value; }
            remove { cellDoubleClick -= value; }
        }

        /// <summary>
        /// Runs synchronously and after the field, CurrentRowIndex and the repaint request are set,
        /// so handlers already read the new SelectedRowIndex.
        /// </summary>
        protected virtual void OnSelectedRowIndexChanged(SelectedRowIndexChangedEventArgs e)
        {
            if (_selectedRowIndexChanged != null)
            {
                _selectedRowIndexChanged.Invoke(this, e);
            }
        }

        /// <summary>
        /// BeginInvoke posts the call to the control's message queue, so handlers run after
        /// OnMouseDown returns, when the double-clicked row has already been made the selected and
        /// current row.
        /// </summary>
        protected virtual void OnCellDoubleClick(DoubleClickEventArgs e)
        {
            // Copied to a local so that a handler removed between the null test and the call
            // cannot leave a null delegate.
            EventHandler<DoubleClickEventArgs> handler = cellDoubleClick;
            if (handler != null)
                BeginInvoke(handler, new object[] { this, e });
        }

        #endregion

        #region PROPERTIES

        /// <summary>
        /// -1 means no row is selected; any other value indexes the binding list of DataSource and
        /// is copied into CurrentRowIndex whenever it is in range.
        /// </summary>
        private int _selectedRowIndex = -1;
        /// <summary>
        /// Setting the same index again still scrolls, repaints and raises the event.
        /// </summary>
        public int SelectedRowIndex
        {
            get { return _selectedRowIndex; }
            set
            {
                // Without a DataSource every assignment is ignored, including -1.
                if (DataSource == null) return;
                int rowCount = BindingContext[DataSource].Count;
                // The accepted range is -1 to rowCount - 1, and anything outside it is dropped
                // without an event: with 5 rows, 5 is ignored, 4 selects the last row and -1
                // clears the selection.
                if (value < -1 || value >= rowCount)
                {
                    return;
                }       
                // The arguments are built before the field is overwritten so that they carry the
                // old index.
                SelectedRowIndexChangedEventArgs srice = new SelectedRowIndexChangedEventArgs(_selectedRowIndex, value);
                _selectedRowIndex = value;
                
                // -1 is not copied, so clearing the selection leaves the base grid's current row
                // where it was.
                if(_selectedRowIndex >= 0 && _selectedRowIndex < rowCount)
                    CurrentRowIndex = _selectedRowIndex;

                // Scrolling and repainting come before the event, so handlers see the grid already
                // showing the new row.
                ScrollToSelection();
                Invalidate();
                OnSelectedRowIndexChanged(srice);
            }
        }

        /// <summary>
        /// Returns the item at the binding manager's position, which the selection code moves
        /// through CurrentRowIndex.
        /// </summary>
        public object SelectedItem
        {
            get
            {
                // Null for no source, an empty source or no selection; otherwise whatever the
                // binding manager reports as Current.
                if( DataSource == null ||
                    BindingContext[DataSource].Count == 0 ||
                    _selectedRowIndex == -1) return null;
                else
                    return BindingContext[DataSource].Current;
            }

            // Looks up the row of the given item and assigns it through SelectedRowIndex, so the
            // range check, scrolling and event all apply; an item that is not found clears the
            // selection.
            set
            {
                // With no source or no rows, the assignment is ignored instead of clearing the
                // selection.
                if (DataSource == null || BindingContext[DataSource].Count == 0) return;
                // For a CurrencyManager the row is found with List.IndexOf, which compares with
                // Equals and returns -1 when the item is absent.
                CurrencyManager dsCM = BindingContext[DataSource] as CurrencyManager;
                int index = -1;
                if (dsCM != null)
                    index = dsCM.List.IndexOf(value);
                else
                {
                    // Any other binding manager is searched by moving Position row by row and
                    // comparing Current by reference, so the search moves the position as a side
                    // effect.
                    BindingManagerBase currentBinding = BindingContext[DataSource];                    
                    for (index = 0; index < currentBinding.Count; index++)
                    {
                        currentBinding.Position = index;
                        if (currentBinding.Current == value)
                            break;
                    }
                    // The loop ran to the end without a match, so the item is reported as not
                    // found.
                    if (index == currentBinding.Count)
                        index = -1;
                }
                // Going through the property and not the field gives the same scroll, repaint and
                // event as any other selection change.
                SelectedRowIndex = index;
            }
        }

        /// <summary>
        /// Null when nothing is selected or when the current item is not a DataRow.
        /// </summary>
        public DataRow SelectedDataRow
        {
            get { return this.SelectedItem as DataRow; }
        }

        /// <summary>
        /// When true, single cell clicks and the Up/Down keys leave the selection alone; the
        /// setters and direct calls to the Move methods with a row already selected still move it,
        /// and so does a double-click.
        /// </summary>
        private bool fixSelection = false;
        public bool FixSelection
        {
            get { return fixSelection; }
            set { fixSelection = value; }
        }

        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// TabStop is off, so Tab never moves focus into the grid; a parent can still pass keys in
        /// through NotifyOnKeyDownFromParent.
        /// </summary>
        public FullRowSelectDataGrid()
            : base()
        {            
            this.TabStop = false;
        }

        #endregion

        #region MOUSE EVENTS

        /// <summary>
        /// Time of the first click of a possible pair; its default value makes the very first click
        /// count as a first click.
        /// </summary>
        private DateTime gridMouseDownTime;
        /// <summary>
        /// Hit-test result of that first click, compared field by field with the second one.
        /// </summary>
        private HitTestInfo gridMouseDownHti;
        /// <summary>
        /// Flips on every mouse-down that reaches the double-click check, so clicks are taken in
        /// pairs.
        /// </summary>
        private bool isFirstClick = true;
        /// <summary>
        /// Only column-header clicks reach base.OnMouseDown; every other click is handled here
        /// alone, and nothing happens without a source or with zero rows.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs mea)
        {
            if (DataSource != null)
            {
                int rowCount = BindingContext[DataSource].Count;
                if (rowCount > 0)
                {
                    #region Проверка даблклика на строке

                    HitTestInfo hti = this.HitTest(mea.X, mea.Y);

                    // A first click older than the system double-click time resets the pair: with
                    // a 500 ms setting and a previous click 700 ms ago, this click starts a new
                    // pair.
                    if (DateTime.Now > gridMouseDownTime.AddMilliseconds(SystemInformation.DoubleClickTime))
                        isFirstClick = true;

                    // The first click of a pair only records its time and hit area.
                    if (isFirstClick)
                    {   
                        gridMouseDownTime = DateTime.Now;
                        gridMouseDownHti = hti;
                    }
                    else
                    {                        
                        // The second click counts only inside the time window, on the same cell,
                        // and with a handler attached. Clicking cell (2,1) and then (3,1) raises
                        // nothing, and the following click starts a fresh pair.
                        if (DateTime.Now < gridMouseDownTime.AddMilliseconds(SystemInformation.DoubleClickTime) &&
                            hti.Type == gridMouseDownHti.Type && hti.Row == gridMouseDownHti.Row && hti.Column== gridMouseDownHti.Column   &&                            
                            hti.Type == HitTestType.Cell && cellDoubleClick != null)
                        {
                            this.OnCellDoubleClick(new DoubleClickEventArgs(mea.X, mea.Y, hti));
                            // The double-tapped row becomes the selected and current row without
                            // raising SelectedRowIndexPropertyChanged here. With FixSelection the
                            // cell branch below is skipped, so the repaint is requested here.
                            _selectedRowIndex = hti.Row;
                            CurrentRowIndex = _selectedRowIndex;
                            if (fixSelection)
                                Invalidate();
                        }
                    }
                    // After a matched double-click the next click is a first click again, so a
                    // triple click raises the event once.
                    isFirstClick = !isFirstClick;

                    #endregion

                    // Header clicks go to the base grid, and focus is then handed to the parent so
                    // the grid does not keep it.
                    if (hti.Type == HitTestType.ColumnHeader)
                    {
                        base.OnMouseDown(mea);
                        if (this.Parent != null)
                            this.Parent.Focus();
                        return;
                    }

                    // FixSelection returns only after the double-click check, so double-clicks
                    // still work and still move the selected row.
                    if (fixSelection) return;

                    #region Смена выделения

                    // Only cell hits change the selection; row headers and empty areas are
                    // ignored. Clicking the row that is already selected still raises the event,
                    // with equal old and new index.
                    if (hti.Type == HitTestType.Cell)
                    {
                        SelectedRowIndexChangedEventArgs srice = new SelectedRowIndexChangedEventArgs(_selectedRowIndex, hti.Row);

                        _selectedRowIndex = hti.Row;
                        if (_selectedRowIndex >= 0 && _selectedRowIndex < rowCount)
                            CurrentRowIndex = _selectedRowIndex;
                        Invalidate();
                        OnSelectedRowIndexChanged(srice);
                    }

                    #endregion
                }
            }
        }

        #endregion

        #region TEST

        /// <summary>
        /// Formats a hit test with the invariant culture, for example "{ Cell,3,1}" for row 3,
        /// column 1.
        /// </summary>
        public static string HtiHelper(HitTestInfo hti)
        {
            return "{ " + hti.Type.ToString() + "," + hti.Row.ToString( CultureInfo.InvariantCulture)+"," +hti.Column.ToString(CultureInfo.InvariantCulture)+"}";
        }

        #endregion        

        #region KEY EVENTS

        /// <summary>
        /// Lets a parent pass on keys it receives while the grid is not focused; when focused the
        /// grid gets the key directly, and this skip keeps it from being handled twice.
        /// </summary>
        public void NotifyOnKeyDownFromParent(KeyEventArgs kea)
        {
            if(!this.Focused)
                OnKeyDown(kea);
        }
        
        /// <summary>
        /// All four arrow keys are marked handled and kept from the base grid, so they never move
        /// its current cell; only Up and Down change the selection, and only when FixSelection is
        /// off.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs kea)
        {
            switch (kea.KeyCode)
            {
                case Keys.Down: 
                    if (!this.fixSelection)
                        MoveSelectionDown();
                    // Marked handled even under FixSelection, so the key is swallowed rather than
                    // passed to the base grid.
                    kea.Handled = true; 
                    break;
                case Keys.Up: 
                    if (!this.fixSelection)
                        MoveSelectionUp();
                    kea.Handled = true; 
                    break;
                case Keys.Left: 
                    kea.Handled = true; 
                    break;
                case Keys.Right: 
                    kea.Handled = true;
                    break;
                default:
                    break;
            }

            // Keys that arrive already marked handled, as well as the arrows, skip base handling.
            if (!kea.Handled)
            {
                base.OnKeyDown(kea);                
            }
        }
        
        #endregion

        #region PAINT EVENTS

        /// <summary>
        /// The base grid draws first. Then every other row is unselected and _selectedRowIndex is
        /// selected if it is not yet, so the full-row highlight always matches the field. This visits
        /// every row on each paint; a row already in its state is left alone, since each change repaints.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pea)
        {
            // With no source there are no rows to reconcile.
            if (DataSource == null)
            {
                base.OnPaint(pea);
                return;
            }

            // The row count is read before the base grid draws, and both loops below use it.
            int rowCount = BindingContext[DataSource].Count;
            
            base.OnPaint(pea);

            // With _selectedRowIndex at -1 this clears every row that the base grid shows as
            // selected.
            for (int i = 0; i < rowCount; i++)
                if (IsSelected(i) && i != _selectedRowIndex)
                    UnSelect(i);

            // The range check means -1, or an index beyond the current row count after rows were
            // removed, selects nothing.
            if (_selectedRowIndex < rowCount && _selectedRowIndex >= 0 && !IsSelected(_selectedRowIndex))
                Select(_selectedRowIndex);
        }
        #endregion

        #region MoveSelection

        /// <summary>
        /// Moves the selection one row up. With no selection it selects row 0 through the setter
        /// unless FixSelection is set; with a selection it moves regardless of FixSelection, which
        /// only OnKeyDown checks.
        /// </summary>
        public void MoveSelectionUp()
        {
            // Row 0 is the top, so nothing happens and no event is raised.
            if (_selectedRowIndex == 0) return;
            if (_selectedRowIndex < 0)
            {
                if (!fixSelection)
                    SelectedRowIndex = 0;
                return;
            }
            // Reached only when a row is selected, so a missing source at that point throws
            // instead of being ignored.
            if (DataSource == null) throw new ApplicationException("Источник данных для грида не заполнен!");
            int rowCount = BindingContext[DataSource].Count;
            // From row 3 this builds arguments (3, 2), and the field and CurrentRowIndex both
            // become 2.
            SelectedRowIndexChangedEventArgs srice = new SelectedRowIndexChangedEventArgs(_selectedRowIndex, _selectedRowIndex - 1);
            _selectedRowIndex--;
            // If the field had gone past the row count, for example 7 with 5 rows, it still
            // decreases to 6, but CurrentRowIndex is left unchanged.
            if(_selectedRowIndex >= 0 && _selectedRowIndex < rowCount)
                CurrentRowIndex = _selectedRowIndex;

            ScrollToSelection();
            Invalidate();
            OnSelectedRowIndexChanged(srice);
        }

        /// <summary>
        /// Mirrors MoveSelectionUp, but the bottom bound is checked after the source test, since it
        /// needs the row count.
        /// </summary>
        public void MoveSelectionDown()
        {
            if (_selectedRowIndex < 0)
            {
                if (!fixSelection)
                    SelectedRowIndex = 0;
                return;
            }
            if (DataSource == null) throw new ApplicationException("Источник данных для грида не заполнен!");
            int rowCount = BindingContext[DataSource].Count;
            // Stops at the last row: with 5 rows, index 4 returns. With 0 rows the bound is -1, so
            // any selected index returns here.
            if (_selectedRowIndex >= rowCount - 1) return;
            SelectedRowIndexChangedEventArgs srice =
                new SelectedRowIndexChangedEventArgs(_selectedRowIndex, _selectedRowIndex + 1);
            _selectedRowIndex++;
            if(_selectedRowIndex >= 0 && _selectedRowIndex < rowCount)
                CurrentRowIndex = _selectedRowIndex;
            ScrollToSelection();
            Invalidate();
            OnSelectedRowIndexChanged(srice);
        }

        /// <summary>
        /// Returns true when the row hit at a probe point has a greater index than rowIndex. It
        /// returns false for a negative index, an empty source, or a probe that lands outside a
        /// cell.
        /// </summary>
        private bool RowIsInvisible(int rowIndex)
        {
            if (rowIndex < 0)
                return false;

            if(this.BindingContext[this.DataSource].Count == 0)
                return false;

            // The probe is placed half the first column's width to the right of Location.X and
            // half a row height above Location.Y; it requires TableStyles[0] to have at least one
            // column style.
            int x = this.Location.X + this.TableStyles[0].GridColumnStyles[0].Width / 2;
            int y = this.Location.Y - this.GetCellBounds(0, 0).Height / 2;

            HitTestInfo hti = this.HitTest(x, y);

            if (hti.Type != HitTestType.Cell)
                return false;

            // Example: the probe hits row 4, so rows 0 to 3 report true and row 4 and below report
            // false.
            return (hti.Row > rowIndex);
        }

        private void ScrollToSelection()
        {
            // Reads the grid's non-public vertical scroll bar field by name and sets its value to
            // the selected row index. Nothing scrolls when the bar is hidden, nothing is selected
            // or the index is above its Maximum.
            VScrollBar sb = (VScrollBar)GetDataGridField(this, "m_sbVert");
            if (sb != null && sb.Visible && _selectedRowIndex >= 0 && _selectedRowIndex <= sb.Maximum)
                sb.Value = _selectedRowIndex;
        }

        /// <summary>
        /// Moves the vertical bar by offset units when the result stays within Minimum and Maximum;
        /// a move outside the range is skipped, not clamped: Value 8, Maximum 10, offset 5 does
        /// nothing.
        /// </summary>
        internal void Scroll(int offset)
        {
            VScrollBar sb = (VScrollBar)GetDataGridField(this, "m_sbVert");
            // A hidden bar or a field that cannot be found leaves the grid as it is.
            if (sb != null && sb.Visible && sb.Value+offset<=sb.Maximum && sb.Value+offset>=sb.Minimum )
                sb.Value += offset;
        }

        #endregion

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Clears the base grid's selection on every row but keeps _selectedRowIndex, so the next
        /// paint selects that row again.
        /// </summary>
        public void UnSelectAll()
        {
            int rowCount = this.BindingContext[this.DataSource].Count;
            for (int i = 0; i < rowCount; i++)
            {
                this.UnSelect(i);
            }
        }

        /// <summary>
        /// Returns the default row header width read by reflection, not the width set on the base
        /// property.
        /// </summary>
        public int RowHeaderWidth
        {
            get { return GetRowHeaderWidth(this); }
        }

        /// <summary>
        /// Tries one field name and then a second; GetDataGridField returns null for a missing
        /// field, and the int cast of that null throws, which moves on to the next name or to the
        /// wrapped exception.
        /// </summary>
        public static int GetRowHeaderWidth(DataGrid dg)
        {
            int x = 0;
            
            try
            {
                x = (int)GetDataGridField(dg, "v_cxDefaultRowHdrWidth");
            }
            catch (Exception)
            {
                try
                {
                    x = (int)GetDataGridField(dg, "m_kcxDefaultRowHdrWidth");
                }
                catch (Exception e)
                {
                    throw new Exception("Грид не имеет полей v_cxDefaultRowHdrWidth и m_kcxDefaultRowHdrWidth", e);
                }
            }
            
            return x;
        }

        /// <summary>
        /// The bar's width is returned even when it is hidden, and GetAllColumnsPureWidth always
        /// subtracts it.
        /// </summary>
        public static int GetVertScrollBarWidth(DataGrid dg)
        {
            return ((Control) GetDataGridField(dg, "m_sbVert")).Width;
        }

        public int VertScrollBarWidth
        {
            get { return GetVertScrollBarWidth(this); }
        }

        /// <summary>
        /// Throws when the field yields null, because the result is cast and read without a check.
        /// </summary>
        public static int GetHorzScrollBarHeight(DataGrid dg)
        {
            return ((Control) GetDataGridField(dg, "m_sbHorz")).Height;
        }

        public int HorzScrollBarHeight
        {
            get { return GetHorzScrollBarHeight(this); }
        }

        public int BorderWidth
        {
            get { return GetBorderWidth(this); }
        }

        /// <summary>
        /// The int cast throws when neither lookup yields a value.
        /// </summary>
        public static int GetBorderWidth(DataGrid dg)
        {
            return (int)GetDataGridField(dg, "v_cxyDefaultBorderWidth");
        }

        public int GridLineWidth
        {
            get { return GetGridLineWidth(this); }
        }

        public static int GetGridLineWidth(DataGrid dg)
        {
            return (int)GetDataGridField(dg, "v_cxyDefaultGridLineWidth");
        }

        public int ColumnHeaderHeight
        {
            get { return GetColumnHeaderHeight(this); }
        }

        /// <summary>
        /// On the Mono lookup path this is the height of the header area rectangle.
        /// </summary>
        public static int GetColumnHeaderHeight(DataGrid dg)
        {
            return (int)GetDataGridField(dg, "m_cyColumnHeader");
        }
        
        #region STATIC HELPERS

        /// <summary>
        /// Lists the name, type and value of each field that GetFields returns for the runtime
        /// type, one per line, for inspecting the grid.
        /// </summary>
        public static string GetDataGridFields(DataGrid dg)
        {
            StringBuilder sb = new StringBuilder();
            foreach (FieldInfo field in dg.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy))
            {
                sb.Append(string.Format("{0}\t\t\t {1} = {2}\r\n", field.Name, field.FieldType, field.GetValue(dg)));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Falls back to Mono's grid, then returns null, so the int casts in the callers throw for a
        /// missing field. FlattenHierarchy only adds static members of base types.
        /// </summary>
        public static object GetDataGridField(DataGrid dg, string fieldName)
        {
            // The search uses the runtime type of dg, with both instance and static non-public
            // members.
            FieldInfo field = dg.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (field != null)
            {
                return field.GetValue(dg);
            }
            return GetMonoDataGridField(dg, fieldName);
        }

        /// <summary>
        /// Mono's DataGrid keeps these under other names, or has the desktop grid's fixed values.
        /// </summary>
        private static object GetMonoDataGridField(DataGrid dg, string fieldName)
        {
            // Names come in pairs, each desktop name followed by its counterpart, so the matching
            // index plus one gives the name to read from DataGrid.
            string[] names = { "m_sbVert", "vert_scrollbar", "m_sbHorz", "horiz_scrollbar", "m_cyColumnHeader", "column_headers_area" };
            int i = Array.IndexOf(names, fieldName);
            object value = i < 0 ? null : typeof(DataGrid).GetField(names[i + 1], BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dg);
            // A Rectangle is reduced to its height, which is how the column header height is
            // obtained.
            if (value is Rectangle)
                return ((Rectangle)value).Height;
            if (fieldName == "v_cxDefaultRowHdrWidth")
                return dg.RowHeaderWidth;
            if (fieldName == "v_cxyDefaultBorderWidth")
                return 2;
            if (fieldName == "v_cxyDefaultGridLineWidth")
                return 1;
            // A name that matches neither the pairs nor the fixed cases yields null.
            return value;
        }

        /// <summary>
        /// Builds a style with no common settings and no column settings, so every column shares
        /// the width left for automatic columns.
        /// </summary>
        public static DataGridTableStyle GetDataGridStyle<T>(T tbl, DataGrid dg)
        {
            return GetDataGridStyle(tbl, dg, null, new ColumnSetting[0]);
        }

        /// <summary>
        /// Builds the style in three steps: one column style per visible column, sorted into width
        /// groups; placement by Index; then widths. Fixed and percent widths come first, automatic
        /// columns share what remains, header width and MinimumWidth act as floors, and fit columns
        /// take the last of the space. The returned style is not added to dg.TableStyles.
        /// </summary>
        public static DataGridTableStyle GetDataGridStyle<T>(T tbl, DataGrid dg, DataSourceSetting dataSourceCommonSettings, params ColumnSetting[] dataSourceColumnSettings)
        {
            int visibleColumnCount = 0;
            int extendedColumnWidth = 0;
            int extendedColumnCount = 0;

            // Must run first: it throws for unsupported sources, counts visible and Color columns,
            // and gives settings with Index -1 the lowest free indexes, changing the caller's
            // ColumnSetting objects.
            GetGridProps<T>(tbl, dataSourceColumnSettings, dataSourceCommonSettings, ref visibleColumnCount, ref extendedColumnCount);

            DataGridTableStyle dgts = new DataGridTableStyle();


            int columnCount = 0;
            PropertyInfo[] objProps = null;
            // A DataTable maps by TableName; a list maps by its runtime type's Name, for example
            // "List`1" for a List<T>.
            if (typeof (T) == typeof (DataTable))
            {
                DataTable dt = (tbl as DataTable);
                columnCount = dt.Columns.Count;
                dgts.MappingName = dt.TableName;
            }
            else
            {
                // Columns follow the order of GetProperties on the element type; GetRecords and
                // GetGridProps index properties the same way.
                objProps = tbl.GetType().GetGenericArguments()[0].GetProperties(BindingFlags.Public | BindingFlags.Instance);
                columnCount = objProps.Length;
                dgts.MappingName = tbl.GetType().Name;
            }
            

            // Styles with an index go to their slot; styles without one fill the remaining slots
            // in source order.
            Dictionary<int, DataGridColumnStyle> indexedStyles = new Dictionary<int, DataGridColumnStyle>();
            List<DataGridColumnStyle> nonIndexedStyles = new List<DataGridColumnStyle>();

            // Width groups: fixed pixel widths, percent of the pure width, an equal share of what
            // is left after the others, and width that fills up to the edge of a given number of
            // visible columns.
            Dictionary<DataGridColumnStyle, int> stylesWithFixedWidth = new Dictionary<DataGridColumnStyle, int>();
            Dictionary<DataGridColumnStyle, int> stylesWithPercentWidth = new Dictionary<DataGridColumnStyle, int>();
            Dictionary<DataGridColumnStyle, bool> stylesWithFixedWidthToFitBetweenAll = new Dictionary<DataGridColumnStyle, bool>();
            Dictionary<DataGridColumnStyle, int> stylesWithFixedWidthToFitBetweenVisibleColumns = new Dictionary<DataGridColumnStyle, int>();

            // Common NullText, AutoWidthOnHeaderText and AutoWidthOnContent take priority; a
            // column's own value is used only where the common one is null.
            string common_AutoNullText = null;
            bool? common_AutoSetWidthOnHeaderText = null;
            bool? common_AutoWidthOnContent = null;
            bool common_IgnoreHeaderWidthAsMin = false;
            bool common_HideColumnsWoSettings = false;
            if (dataSourceCommonSettings != null)
            {
                common_AutoNullText = dataSourceCommonSettings.NullText;
                common_AutoSetWidthOnHeaderText = dataSourceCommonSettings.AutoWidthOnHeaderText;
                common_AutoWidthOnContent = dataSourceCommonSettings.AutoWidthOnContent;
                common_IgnoreHeaderWidthAsMin = dataSourceCommonSettings.IgnoreHeaderWidthAsMin;
                common_HideColumnsWoSettings = dataSourceCommonSettings.HideColumnsWoSettings;
            }

            for (int i = 0; i < columnCount; i++)
            {
                string columnName = string.Empty;
                ColumnSetting columnSetting = null;
                string columnHeader = string.Empty;
                bool columnHidden = false;
                Type columnDataType = null;
                int columnWidth = -1;
                int columnIndex = -1;
                string columnFormat = string.Empty;
                int columnWidthPercent = -1;
                bool columnWidthToFit = false;
                // Each column starts from the common values, and its own setting fills only the
                // ones still unset.
                string columnNullText = common_AutoNullText;
                bool? columnAutoWidthOnHeaderText = common_AutoSetWidthOnHeaderText;
                int columnAutoWidthOnStringLength = -1;
                bool? columnAutoWidthOnContent = common_AutoWidthOnContent;
                string columnAutoWidthOnString = null;
                string columnAutoWidthOnStringInHeader = null;
                int? columnAutoWidthToFitAmongCountOfColumns = null;
                if (typeof (T) == typeof (DataTable))
                {
                    // The header defaults to the column name.
                    columnHeader = columnName = columnHeader = (tbl as DataTable).Columns[i].ColumnName;
                    DataTable dt = tbl as DataTable;
                    if (dataSourceColumnSettings != null)
                        columnSetting = dataSourceColumnSettings.FirstOrDefault(s => s.PropertyName == columnName);
                    // A DataTable column is hidden when its ColumnMapping is Hidden, when its
                    // setting is hidden, or when it has no setting and HideColumnsWoSettings is
                    // set.
                    if (dt.Columns[i].ColumnMapping != MappingType.Hidden && (columnSetting == null || !columnSetting.IsHidden))
                    {
                        columnHidden = columnSetting == null && common_HideColumnsWoSettings;
                    }
                    else
                    {
                        columnHidden = true;
                    }
                    columnDataType = dt.Columns[i].DataType;
                    if (columnSetting != null)
                    {
                        // Any non-empty header is used here, even all spaces, while the list
                        // branch trims it and falls back to the name for "  ".
                        if (!string.IsNullOrEmpty(columnSetting.ColumnHeader))
                            columnHeader = columnSetting.ColumnHeader;
                        columnIndex = columnSetting.Index;
                        columnWidth = columnSetting.Width;
                        columnFormat = columnSetting.Format;
                        columnWidthPercent = columnSetting.WidthPercent;
                        columnWidthToFit = columnSetting.AutoWidthToFit;
                        // A column's NullText is used only when the common settings give none.
                        if (columnNullText == null)
                            columnNullText = columnSetting.NullText;
                        if (!columnAutoWidthOnHeaderText.HasValue)
                            columnAutoWidthOnHeaderText = columnSetting.AutoWidthOnHeaderText;
                        columnAutoWidthOnStringLength = columnSetting.AutoWidthOnStringLength;
                        if(!columnAutoWidthOnContent.HasValue)
                            columnAutoWidthOnContent = columnSetting.AutoWidthOnContent;
                        columnAutoWidthOnString = columnSetting.AutoWidthOnString;
                        columnAutoWidthOnStringInHeader = columnSetting.AutoWidthOnStringInHeader;
                        columnAutoWidthToFitAmongCountOfColumns = columnSetting.AutoWidthToFitAmongCountOfColumns;
                    }
                }
                else
                {
                    // For lists each public instance property of the element type is one column.
                    columnName = objProps[i].Name;
                    columnDataType = objProps[i].PropertyType;
                    if (dataSourceColumnSettings != null)
                        if ((columnSetting = dataSourceColumnSettings.FirstOrDefault(s => s.PropertyName == columnName)) != null)
                        {
                            // A header that is null or blank after trimming falls back to the
                            // property name.
                            string columnHeaderSetting = ((columnSetting.ColumnHeader == null) ? string.Empty : columnSetting.ColumnHeader.Trim());
                            
                            columnHeader = string.IsNullOrEmpty(columnHeaderSetting) ? columnName : columnHeaderSetting;
                            
                            columnHidden = columnSetting.IsHidden ;
                            columnIndex = columnSetting.Index;
                            columnWidth = columnSetting.Width;
                            columnFormat = columnSetting.Format;
                            columnWidthPercent = columnSetting.WidthPercent;
                            columnWidthToFit = columnSetting.AutoWidthToFit;
                            if (columnNullText == null)
                                columnNullText = columnSetting.NullText;
                            if (!columnAutoWidthOnHeaderText.HasValue)
                                columnAutoWidthOnHeaderText = columnSetting.AutoWidthOnHeaderText;
                            columnAutoWidthOnStringLength = columnSetting.AutoWidthOnStringLength;
                            if (!columnAutoWidthOnContent.HasValue)
                                columnAutoWidthOnContent = columnSetting.AutoWidthOnContent;
                            columnAutoWidthOnString = columnSetting.AutoWidthOnString;
                            columnAutoWidthOnStringInHeader = columnSetting.AutoWidthOnStringInHeader;
                            columnAutoWidthToFitAmongCountOfColumns = columnSetting.AutoWidthToFitAmongCountOfColumns;
                        }
                                            
                    // A property without a setting keeps its name as header and is hidden only by
                    // HideColumnsWoSettings.
                    if (columnSetting == null)
                    {
                        columnHeader = columnName;
                        columnHidden = common_HideColumnsWoSettings;
                    }
                    
                }

                // Hidden columns get no style, so they take no slot and no width.
                if (!columnHidden)
                {
                    DataGridColumnStyle tmpStyle;
                    // Color columns become read-only colour check box columns owned by dg; every
                    // other type gets a text box column, whatever its width.
                    if (typeof (Color) == columnDataType)
                    {
                        tmpStyle = new DataGridCustomColorCheckBoxColumn();
                        (tmpStyle as DataGridCustomColorCheckBoxColumn).Owner = dg;
                        (tmpStyle as DataGridCustomColorCheckBoxColumn).ReadOnly = true;
                    }
                    else
                    { tmpStyle = ((columnWidth == 0) ? new DataGridTextBoxColumn() : new DataGridTextBoxColumn()); }
                    if (columnNullText != null)
                        tmpStyle.NullText = columnNullText;
                    tmpStyle.MappingName = columnName;
                    // Colour columns have no header text and a width equal to the column header
                    // height, and that width is added to extendedColumnWidth, which is later taken
                    // out of the pure width.
                    if (tmpStyle is DataGridCustomColorCheckBoxColumn)
                    {
                        tmpStyle.HeaderText = "";
                        tmpStyle.Width = GetColumnHeaderHeight(dg);
                        extendedColumnWidth += tmpStyle.Width;
                    }
                    else
                    { tmpStyle.HeaderText = columnHeader; }
                    if ((tmpStyle is DataGridTextBoxColumn) && !string.IsNullOrEmpty(columnFormat))
                        (tmpStyle as DataGridTextBoxColumn).Format = columnFormat;
                    // Settings already carry an index from GetGridProps, so this list holds mainly
                    // columns without a setting.
                    if (columnIndex < 0)
                    {
                        nonIndexedStyles.Add(tmpStyle);
                    }
                    else
                    {
                        // Two columns with the same index throw, naming both mapping names.
                        if (indexedStyles.ContainsKey(columnIndex))
                            throw new Exception(string.Format("Ошибка добавления столбца {0}. Стиль для столбца с индексом {1} уже существует {2}", indexedStyles[columnIndex].MappingName, columnIndex, tmpStyle.MappingName));
                        indexedStyles.Add(columnIndex, tmpStyle);
                    }
 
                    // The first matching rule wins: Width, WidthPercent, AutoWidthToFit, header
                    // text, string length, content, sample string, sample header string, then the
                    // visible-column fit. A column that matches none shares the width left over.
                    if (columnWidth > 0)
                    {
                        stylesWithFixedWidth.Add(tmpStyle, columnWidth);
                    }
                    else if (columnWidthPercent > 0)
                    {
                        stylesWithPercentWidth.Add(tmpStyle, columnWidthPercent);
                    }
                    else if (columnWidthToFit)
                    {
                        stylesWithFixedWidthToFitBetweenAll.Add(tmpStyle, columnWidthToFit);
                    }
                    else if (columnAutoWidthOnHeaderText != null && columnAutoWidthOnHeaderText.Value)
                    {
                        int newWidth = GetWidth4String(dg, tmpStyle.HeaderText, true);
                        stylesWithFixedWidth.Add(tmpStyle, newWidth);
                    }
                    else if(columnAutoWidthOnStringLength > 0)
                    {
                        // Measures columnAutoWidthOnStringLength copies of one wide letter as cell
                        // text.
                        int newWidth = GetWidth4String(dg, new string('Щ', columnAutoWidthOnStringLength), false);
                        stylesWithFixedWidth.Add(tmpStyle, newWidth);
                    }
                    else if(columnAutoWidthOnContent != null && columnAutoWidthOnContent.Value)
                    {
                        int newWidth = 0;
                        // Takes the widest formatted value across all records; with no records the
                        // width is 0.
                        foreach (var rec in GetRecords(tbl, i, tmpStyle, columnFormat))
                        {
                            // IFormattable values of a text column use the column's Format with
                            // the current culture; null values are measured as the NullText.
                            var s = (rec is IFormattable && !string.IsNullOrEmpty(columnFormat) && tmpStyle is DataGridTextBoxColumn) ? (((rec == null) ? tmpStyle.NullText : (rec as IFormattable).ToString(columnFormat, null)))
                            : ((rec ?? tmpStyle.NullText).ToString());
                            int width = GetWidth4String(dg, s, false);
                             if (width > newWidth)
                                 newWidth = width;
                        }

                        stylesWithFixedWidth.Add(tmpStyle, newWidth);
                    }
                    else if(!string.IsNullOrEmpty(columnAutoWidthOnString))
                    {
                        int newWidth = GetWidth4String(dg, columnAutoWidthOnString, false);
                        stylesWithFixedWidth.Add(tmpStyle, newWidth);
                    }
                    else if (!string.IsNullOrEmpty(columnAutoWidthOnStringInHeader))
                    {
                        int newWidth = GetWidth4String(dg, columnAutoWidthOnStringInHeader, true);
                        stylesWithFixedWidth.Add(tmpStyle, newWidth);
                    }
                    else if (columnAutoWidthToFitAmongCountOfColumns!=null)
                    {
                        stylesWithFixedWidthToFitBetweenVisibleColumns.Add(tmpStyle, columnAutoWidthToFitAmongCountOfColumns.Value);
                    }
                }
            }

            // Fills slots 0 to columnCount - 1. For example, with A unset, B at index 0 and C
            // unset among three columns, the order is B, A, C.
            for (int i = 0; i < columnCount; i++)
            {
                if (indexedStyles.ContainsKey(i))
                {
                    dgts.GridColumnStyles.Add(indexedStyles[i]);
                    indexedStyles.Remove(i);
                }
                else if (nonIndexedStyles.Count > 0)
                {
                    dgts.GridColumnStyles.Add(nonIndexedStyles[0]);
                    nonIndexedStyles.RemoveAt(0);
                }
            }

            // An index that no slot reached, for example 6 with 4 columns, remains here and causes
            // the exception.
            if (indexedStyles.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("Ошибка стилей столбцов (общее число столбцов = {0}): ", columnCount));
              
                foreach (KeyValuePair<int, DataGridColumnStyle> item in indexedStyles)
                {
                    sb.Append(string.Format("Style(Index={0}, MappingName={1} )", item.Key, item.Value.MappingName));
                    sb.Append(", "); 
                }
                // Drops the trailing ", " after the last entry.
                sb.Remove(sb.Length - 2, 2);
                throw new Exception(sb.ToString());
            }


            // The width available to columns once borders, lines, row header, vertical bar and
            // colour columns are subtracted.
            int allColumnsPureWidth = GetAllColumnsPureWidth(dg, extendedColumnWidth, visibleColumnCount);
            int tmpWidth = allColumnsPureWidth;


            // Fit columns are set aside in the second pass and sized last, from what is left in
            // tmpWidth.
            List<DataGridColumnStyle> columnsToFit = new List<DataGridColumnStyle>();

            {
                // First pass: an automatic column whose share would be narrower than its header is
                // moved into the fixed group at header width, unless IgnoreHeaderWidthAsMin is set
                // for the column or in common. Each such move changes the share for the columns
                // after it.
                foreach (DataGridColumnStyle styleWithFixedWidth in Enumerable.Cast<DataGridColumnStyle>(dgts.GridColumnStyles))
                {
                    if (!(styleWithFixedWidth is DataGridCustomColorCheckBoxColumn))
                    {
                        int s = GetWidth4String(dg, styleWithFixedWidth.HeaderText, true);

                        if (!stylesWithFixedWidth.ContainsKey(styleWithFixedWidth) &&
                            !stylesWithPercentWidth.ContainsKey(styleWithFixedWidth) &&
                            !stylesWithFixedWidthToFitBetweenAll.ContainsKey(styleWithFixedWidth) &&
                            !stylesWithFixedWidthToFitBetweenVisibleColumns.ContainsKey(styleWithFixedWidth)
                            )
                        {
                            // The divisor counts every visible non-colour column outside the fixed
                            // group, percent and fit columns included. With a pure width of 600,
                            // one fixed column of 200 and five visible columns, the share is
                            // (600-200)/(5-0-1) = 100; a header needing 130 raises that column,
                            // and the next share is (600-330)/3 = 90.
                            styleWithFixedWidth.Width = (allColumnsPureWidth - stylesWithFixedWidth.Sum(cw => cw.Value)) /
                                                        (visibleColumnCount - extendedColumnCount - stylesWithFixedWidth.Count);
                            if(styleWithFixedWidth.Width<s)
                            {
                                // A per-column IgnoreHeaderWidthAsMin skips the move even when the
                                // common settings do not ignore it.
                                if (dataSourceColumnSettings != null && dataSourceColumnSettings.FirstOrDefault(tb => tb.PropertyName == styleWithFixedWidth.MappingName) != null && dataSourceColumnSettings.FirstOrDefault(tc => tc.PropertyName == styleWithFixedWidth.MappingName).IgnoreHeaderWidthAsMin)
                                    continue;
                                if (dataSourceCommonSettings == null || (dataSourceCommonSettings != null && !dataSourceCommonSettings.IgnoreHeaderWidthAsMin))
                                    stylesWithFixedWidth.Add(styleWithFixedWidth, s);
                            }
                        }
                    }
                }


                // Second pass: sets the final width of every non-colour, non-fit column, applies
                // the header and MinimumWidth floors, and takes each width off tmpWidth.
                foreach (DataGridColumnStyle styleWithFixedWidth in Enumerable.Cast<DataGridColumnStyle>(dgts.GridColumnStyles))
                {
                    if (!(styleWithFixedWidth is DataGridCustomColorCheckBoxColumn))
                    {
                        int s = GetWidth4String(dg, styleWithFixedWidth.HeaderText, true);
                        if (stylesWithFixedWidth.ContainsKey(styleWithFixedWidth))
                        {
                            styleWithFixedWidth.Width = stylesWithFixedWidth[styleWithFixedWidth];
                        }
                        else if (stylesWithPercentWidth.ContainsKey(styleWithFixedWidth))
                        {
                            // A percent width is floored: a pure width of 600 at 25 percent gives
                            // 150.
                            styleWithFixedWidth.Width =
                                (int) Math.Floor(allColumnsPureWidth*(stylesWithPercentWidth[styleWithFixedWidth]/100.0));
                        }
                        else 
                        {
                            // Fit columns skip the floors and the subtraction here; they are sized
                            // in the third pass.
                            if (stylesWithFixedWidthToFitBetweenAll.ContainsKey(styleWithFixedWidth) || stylesWithFixedWidthToFitBetweenVisibleColumns.ContainsKey(styleWithFixedWidth))
                            {
                                columnsToFit.Add(styleWithFixedWidth);
                                continue;
                            }
                            
                            styleWithFixedWidth.Width = (allColumnsPureWidth - stylesWithFixedWidth.Sum(cw => cw.Value))/(visibleColumnCount - extendedColumnCount - stylesWithFixedWidth.Count); 
                        }
                        // The column's own setting, or null when it has none.
                        var ds = dataSourceColumnSettings.FirstOrDefault(tb => tb.PropertyName == styleWithFixedWidth.MappingName);
                        if (styleWithFixedWidth.Width < s)
                        {
                            if (dataSourceColumnSettings == null || (ds == null || !ds.IgnoreHeaderWidthAsMin))
                                if (dataSourceCommonSettings == null || (dataSourceCommonSettings != null && !dataSourceCommonSettings.IgnoreHeaderWidthAsMin))
                                    styleWithFixedWidth.Width = s;
                        }
                        // MinimumWidth is applied after the header floor, so it wins when it is
                        // larger.
                        if(ds != null && styleWithFixedWidth.Width < ds.MinimumWidth)
                            styleWithFixedWidth.Width = ds.MinimumWidth;
                        // After this pass tmpWidth holds the space not taken by non-fit columns.
                        tmpWidth -= styleWithFixedWidth.Width;
                    }
                }

                // Third pass: sizes the fit columns, then applies the same header and MinimumWidth
                // floors.
                using (var columnsToFitEnumerator = columnsToFit.GetEnumerator())
                {
                    while (columnsToFitEnumerator.MoveNext())
                    {
                        DataGridColumnStyle tbColumn = columnsToFitEnumerator.Current;
                        int s = GetWidth4String(dg, tbColumn.HeaderText, true);

                        if (stylesWithFixedWidthToFitBetweenAll.ContainsKey(tbColumn))
                        {
                            // All fit columns of both kinds are in the divisor: 240 pixels left
                            // and two fit columns give 120 each.
                            tbColumn.Width = tmpWidth/columnsToFit.Count;
                        }
                        else if (stylesWithFixedWidthToFitBetweenVisibleColumns.ContainsKey(tbColumn))
                        {
                            // The value is a column count N: the widths of the first N placed
                            // styles, fit ones excluded, are subtracted from the grid width along
                            // with the frame.
                            int lastVisibleColumnIndex = stylesWithFixedWidthToFitBetweenVisibleColumns[tbColumn];
                            var tmpVisibleWidth = dgts.GridColumnStyles.Cast<DataGridColumnStyle>().Take(lastVisibleColumnIndex).Where(style2 => !columnsToFit.Contains(style2)).Sum(style2 => style2.Width);
                            var clientSpaceWidth =
                                (lastVisibleColumnIndex - 1)*GetGridLineWidth(dg) + 2*GetBorderWidth(dg) +
                                ((dg.RowHeadersVisible) ? GetRowHeaderWidth(dg) : 0) + GetGridLineWidth(dg) +
                                GetVertScrollBarWidth(dg);
                            tbColumn.Width = (dg.Width - clientSpaceWidth - tmpVisibleWidth)/columnsToFit.Count;
                        }

                        // Floors here follow the same rules as the second pass.
                        var ds = dataSourceColumnSettings.FirstOrDefault(tb => tb.PropertyName == tbColumn.MappingName);
                        if (tbColumn.Width < s)
                        {
                            if (dataSourceColumnSettings == null || (ds == null || !ds.IgnoreHeaderWidthAsMin))
                                if (dataSourceCommonSettings == null || (dataSourceCommonSettings != null && !dataSourceCommonSettings.IgnoreHeaderWidthAsMin))
                                    tbColumn.Width = s;
                        }
                        if (ds != null && tbColumn.Width < ds.MinimumWidth)
                            tbColumn.Width = ds.MinimumWidth;
                    }
                }
            }

            return dgts;
        }

        private static int GetWidth4String(DataGrid dg, string str, bool isHeader)
        {
            using (Graphics g = dg.CreateGraphics())
            {
                char fillChar = '_';

                string fill = new string(fillChar, isHeader?2:1);
                if (isHeader)
                {
                    int charsPerExtraFillChar = 6;
                    if (str.Trim().Length >= charsPerExtraFillChar)
                    {
                        fill += new string(fillChar, str.Trim().Length/charsPerExtraFillChar);
                    }
                }
                string newStr = string.Format("{0}{1}", fill, str);
                
                
                SizeF sz = g.MeasureString(newStr, dg.Font);
                return Convert.ToInt32(Math.Ceiling(sz.Width));
            }
        }

        /// <summary>
        /// Lazily yields the values of one source column, row by row, using the column's position
        /// in the source and not its placed slot.
        /// </summary>
        private static IEnumerable GetRecords<T>(T tbl, int columnIndex, DataGridColumnStyle tbColumn, string columnFormat)
        {
            if (typeof (T) == typeof (DataTable))
            {
                DataColumn column = (tbl as DataTable).Columns[columnIndex];
                foreach (DataRow valueRow in (tbl as DataTable).Rows)
                {
                    yield return valueRow[column];
                }
            }
            else
            {
                // Uses the same property order as GetDataGridStyle, so columnIndex picks the same
                // property.
                PropertyInfo prop = tbl.GetType().GetGenericArguments()[0].GetProperties(BindingFlags.Public | BindingFlags.Instance)[columnIndex];
                foreach (var valueRow in (tbl as IEnumerable))
                {
                    yield return prop.GetValue(valueRow, null);
                }
                
            }   
        }
#endregion

        /// <summary>
        /// Nothing is deferred during designer initialisation, so both calls do nothing.
        /// </summary>
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }

        /// <summary>
        /// Pure width is the grid width less colour columns, one line between each pair of visible
        /// columns, two borders, the row header and its line (or only a line) and the vertical bar.
        /// </summary>
        private static int GetAllColumnsPureWidth(DataGrid dg, int extendedColumnWidth, int visibleColumnCount)
        {
            int gridLineWidth;
            int borderWidth;
            int rowHeaderWidth;
            int vsbWidth;
            if (dg is FullRowSelectDataGrid)
            {
                FullRowSelectDataGrid grid = ((FullRowSelectDataGrid)dg);
                gridLineWidth = grid.GridLineWidth;
                borderWidth = grid.BorderWidth;
                rowHeaderWidth = grid.RowHeaderWidth;
                vsbWidth = grid.VertScrollBarWidth;
            }
            else
            {
                gridLineWidth = GetGridLineWidth(dg);
                borderWidth = GetBorderWidth(dg);
                rowHeaderWidth = GetRowHeaderWidth(dg);
                vsbWidth = GetVertScrollBarWidth(dg);
            }


            return (dg.Width -
                    (extendedColumnWidth + (visibleColumnCount - 1)*gridLineWidth + 2*borderWidth +
                     (dg.RowHeadersVisible ? rowHeaderWidth + gridLineWidth : gridLineWidth) + vsbWidth));

        }

        /// <summary>
        /// Counts visible columns and visible Color columns for the width split. Only a DataTable
        /// or a generic list with one type argument is accepted; any other source throws.
        /// </summary>
        private static void GetGridProps<T>(T tbl, ColumnSetting[] dataSourceColumnSettings, DataSourceSetting dataSourceCommonSettings, ref int visibleColumnCount, ref int extendedColumnCount)
        {
            // Holds the last setting found; each lookup below overwrites it, so it always belongs
            // to the current column.
            ColumnSetting columnSetting = null;
            bool common_HideColumnsWoSettings = false;
            if (dataSourceCommonSettings != null)
            {
                common_HideColumnsWoSettings = dataSourceCommonSettings.HideColumnsWoSettings;
            }

            if (dataSourceColumnSettings != null)
            {
                // Settings with indexes [-1, 0, -1, 2] become [1, 0, 3, 2]: indexes already in use
                // are skipped and the counter keeps moving forward.
                int autoincrementIndexValue = 0;
                List<int> usedIndexes =
                    dataSourceColumnSettings.Where(s => s.Index != -1).Select(s => s.Index).ToList();
                foreach (ColumnSetting setting in dataSourceColumnSettings)
                {
                    if (setting.Index == -1)
                    {
                        while (usedIndexes.Contains(autoincrementIndexValue))
                            autoincrementIndexValue++;
                        setting.Index = autoincrementIndexValue++;
                    }
                }
            }

            if (typeof (T) == typeof (DataTable))
            {
                DataTable dt = (tbl as DataTable);
                foreach (DataColumn col in dt.Columns)
                {
                    if (dataSourceColumnSettings != null)
                        columnSetting = dataSourceColumnSettings.FirstOrDefault(s => s.PropertyName == col.ColumnName);

                    // Uses the same visibility test as GetDataGridStyle, so the counts agree with
                    // the styles built there.
                    if ((col.ColumnMapping != MappingType.Hidden) && (columnSetting == null || !columnSetting.IsHidden) && (columnSetting != null || !common_HideColumnsWoSettings))
                    {
                        visibleColumnCount++;

                        if (typeof(Color) == col.DataType)
                        {
                            extendedColumnCount++;
                        }
                    }
                }
                


            }
            else if ((tbl.GetType().IsGenericType) && 
                (
                Helpers.IsAssignableToGenericType(tbl.GetType(), typeof(IList<>)) || 
                Helpers.IsAssignableToGenericType(tbl.GetType(), typeof(List<>)) ||
                Helpers.IsAssignableToGenericType(tbl.GetType(), typeof(BindingList<>)))
                && tbl.GetType().GetGenericArguments().Length == 1
                )
            {
                // Lists are counted by the public instance properties of their single generic
                // argument.
                PropertyInfo[] properties =
                    tbl.GetType().GetGenericArguments()[0].GetProperties
                    (BindingFlags.Public | BindingFlags.Instance);
                for (int j = 0; j < properties.Length; j++)
                {
                    PropertyInfo prop = properties[j];
                    // A property with a setting counts unless hidden; without one it counts unless
                    // HideColumnsWoSettings is set.
                    if (dataSourceColumnSettings != null && (columnSetting = dataSourceColumnSettings.FirstOrDefault(s => s.PropertyName == prop.Name)) != null)
                    {
                        if (!columnSetting.IsHidden)
                            visibleColumnCount++;
                    }
                    else if(!common_HideColumnsWoSettings)
                        visibleColumnCount++;
                    
                    // Like visibleColumnCount, only a shown Color column counts.
                    if (typeof(Color) == prop.PropertyType && (columnSetting != null ? !columnSetting.IsHidden : !common_HideColumnsWoSettings))
                    {
                        extendedColumnCount++;
                    }
                }
                return;
            }
            else
            {
                // Any other source type, non-generic ones included, is rejected here before any
                // style is built.
                throw
                    new Exception("Тип " + tbl.GetType() +
                                  " не может быть использован в качестве DataSource. Тип должен быть IList<>.");
            }
        }


    }
}
