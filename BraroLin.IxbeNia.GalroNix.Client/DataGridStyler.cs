using System;


namespace BraroLin.IxbeNia.GalroNix.Client
{
	/// <summary>
	/// Display settings for one grid column, keyed by PropertyName.
	/// </summary>
	public class ColumnSetting
	{
        /// <summary>
        /// Set through the only constructor, so every instance carries a property name; there is no
        /// parameterless constructor.
        /// </summary>
        public string PropertyName { get; set; }
		/// <summary>
		///  Column header
		/// </summary>
		public string ColumnHeader { get; set; } 
        /// <summary>
        /// Is column hidden
        /// </summary>
		public bool IsHidden { get; set;  } 
        /// <summary>
        /// Index of the column
        /// </summary>
		public int Index { get; set; } 
        /// <summary>
        /// Width of the column
        /// </summary>
		public int Width { get; set; } 
        /// <summary>
        /// Format string that is used in a grid
        /// </summary>
		public string Format { get; set; } 
        /// <summary>
        /// Width of a column as percent of a grid's width
        /// </summary>
		public int WidthPercent { get; set; } 
        /// <summary>
        /// Set width of the column that will be wide enough that column's content is being shown whole
        /// </summary>
        public bool AutoWidthToFit { get; set; } 
        /// <summary>
        /// Use this text instead of null text in DataSourceSetting
        /// </summary>
		public string NullText { get; set; }
        /// <summary>
        /// Auto width on header text
        /// </summary>
        public bool? AutoWidthOnHeaderText { get; set; }
        /// <summary>
        /// Set width of the column to length of the longest string there
        /// </summary>
		public int AutoWidthOnStringLength { get; set; } 
        /// <summary>
        /// Set column's width to the width of the content
        /// </summary>
		public bool? AutoWidthOnContent { get; set; } 
        /// <summary>
        /// Use this string as content not actual content when calculating width on content or on string length
        /// </summary>
		public string AutoWidthOnString { get; set; } 
        /// <summary>
        /// Use this string as content when calculating width of the header if AutoWidthOnHeaderText is set.
        /// </summary>
		public string AutoWidthOnStringInHeader { get; set; }
        /// <summary>
        /// Ignores the width of the header when AutoWidthToFit = true
        /// </summary>
		public bool IgnoreHeaderWidthAsMin { get; set; } 
        /// <summary>
        /// Set width of the column to width of grid divided by count + 1/count
        /// </summary>
		public int? AutoWidthToFitAmongCountOfColumns { get; set; }
        /// <summary>
        /// Set minimum width in px that will be preserved from the auto size calculations
        /// </summary>
        public int MinimumWidth { get; set; } 
		public ColumnSetting(string propertyName)
		{
			PropertyName = propertyName;
			// Index, Width, WidthPercent and AutoWidthOnStringLength start at -1 rather than 0, so
			// a default instance can be told apart from one explicitly given zero.
			Index = -1;
			Width = -1;
            WidthPercent = -1;
			AutoWidthOnStringLength = -1;
			AutoWidthOnString = null;
		}
	}
			
	/// <summary>
	/// Settings for a whole data source; NullText, the nullable auto-width flags and
	/// IgnoreHeaderWidthAsMin repeat the members of the same names on ColumnSetting.
	/// </summary>
	public class DataSourceSetting
	{
		public string NullText { get; set; }
		/// <summary>
		/// Nullable, so an unset value stays distinct from an explicit false.
		/// </summary>
		public bool? AutoWidthOnHeaderText { get; set; }
		public bool? AutoWidthOnContent { get; set; }
		public bool IgnoreHeaderWidthAsMin { get; set; }
        public bool HideColumnsWoSettings { get; set; }
	}
}
