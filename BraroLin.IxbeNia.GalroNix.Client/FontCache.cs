/*
 * Caches Font objects by size and style, all created with the shared FontName, and applies them
 * down a control tree. GetFont finds a cached font through a value comparer or creates and stores
 * one on a miss. SetFontDeep swaps each control's font for the cached one of the same size and
 * style, then visits its children. Cache keys omit the name, so fonts cached before FontName
 * changes keep the old name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace BraroLin.IxbeNia.GalroNix.Client
{
    internal class FontCache
    {
        private class FontEntry
        {
            float _size;
            FontStyle _style;

            public float Size { get => _size; set => _size = value; }
            public FontStyle Style { get => _style; set => _style = value; }
        }

        /// <summary>
        /// Compares by value so each FontEntry built for a lookup matches a stored key; reference
        /// equality would never hit.
        /// </summary>
        private class FontEntryComparer : IEqualityComparer<FontEntry>
        {
            public bool Equals(FontEntry x, FontEntry y)
            {
                return x.Size == y.Size && x.Style == y.Style;
            }

            public int GetHashCode(FontEntry obj)
            {
                // XOR of both hashes; equal entries always give equal hashes.
                return obj.Size.GetHashCode() ^ obj.Style.GetHashCode();
            }
        }

        static Dictionary<FontEntry, Font> _fonts = new Dictionary<FontEntry, Font>(new FontEntryComparer());
        static string _fontName;

        public static string FontName { get => _fontName; set => _fontName = value; }

        public static Font GetFont(float size)
        {
            return GetFont(size, FontStyle.Regular);
        }

        public static Font GetFont(float size, FontStyle style)
        {
            FontEntry fontEntry = new FontEntry() { Size = size, Style = style };
            Font font;
            if(_fonts.TryGetValue(fontEntry, out font))
            {
                return font;
            }

            font = new Font(FontName, size, style);
            _fonts[fontEntry] = font;

            return font;
        }

        public static void SetFontDeep(Control control)
        {
            SetFontDeep(control, new List<Control>());
        }

        public static void SetFontDeep(Control control, List<Control> ignoreControls)
        {
            // An ignored control skips its whole subtree, not only itself.
            if (ignoreControls.Contains(control))
            {
                return;
            }

            if (control is HScrollBar || control is VScrollBar)
            {
                return;
            }

            // TabPage and Panel keep their font, but their children are still visited.
            if (!(control is TabPage) && !(control is Panel))
            {
                try
                {
                    control.Font = GetFont(control.Font.Size, control.Font.Style);
                }
                catch (NotSupportedException)
                {
                    // This also stops the control's children from being visited.
                    return;
                }
            }

            foreach (Control childControl in control.Controls)
            {
                SetFontDeep(childControl, ignoreControls);
            }
        }
    }
}
