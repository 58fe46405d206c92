using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace BraroLin.Common.Translation
{
    /// <summary>
    /// Provides tools for simpler translation process. 
    /// </summary>
    static class TranslationTools
    {

        #region Variables
        
        static Dictionary<string, string> _messages = new Dictionary<string, string>();

        #endregion

        #region Public translation methods

        /// <summary>
        /// Read language file and fill dictionary containing original texts and translated texts. 
        /// </summary>
        /// <param name="fileName">Language pack file name.</param>
        public static void SetLanguageFile(string fileName)
        {
            string content;
           
            using (StreamReader sr = new StreamReader(fileName))
                content = sr.ReadToEnd();

            _messages.Clear();
            // Reads sections of the form "[key]" CRLF text, each running up to the next CRLF "[".
            // For example, "[Yes]\r\nAno\r\n[No]\r\nNe" gives Yes to Ano and No to Ne.
            for (int pos = 0; pos < content.Length - 1; )
            {
                int start;
                // Only the first section may start without a preceding CRLF.
                if (pos == 0 && content[0] == '[')
                    start = 1;
                else
                {
                    start = content.IndexOf("\r\n[", pos);
                    if (start < 0)
                        return;
                    start += 3;
                }
                int end1 = content.IndexOf("]\r\n", start);
                // A header with no closing "]" CRLF stops parsing, and the sections read so far
                // are kept.
                if (end1 < 0)
                    return;
                int end2 = content.IndexOf("\r\n[", end1 + 1);
                if (end2 < 0)
                    end2 = content.Length;
                // The 3 skips the "]" CRLF after the key. A negative length appears when the next
                // header follows with no text, and it is clamped to an empty value.
                int contentLength = end2 - end1 - 3;
                if (contentLength < 0)
                    contentLength = 0;

                string key = content.Substring(start, end1 - start);
                string value = content.Substring(end1 + 3, contentLength).TrimEnd('\r', '\n');
                // Empty keys or values are dropped, so such texts stay untranslated. A later
                // duplicate key overwrites an earlier one.
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                    _messages[key] = value;
                pos = end2;
            }
        }

        /// <summary>
        /// Extension method for translation string.
        /// </summary>
        /// <param name="text">Original text.</param>
        /// <returns>Text translated with currently loaded language file.</returns>
        public static string Translate(this string text)
        {
            // With no file loaded, or one with no entries, every text comes back unchanged.
            if (_messages.Count == 0)
                return text;
            string result;
            if (_messages.TryGetValue(text, out result))
                return result;
            return text;
        }

        /// <summary>
        /// Translates form using loaded localization file.
        /// </summary>
        /// <param name="form">Form containing texts to be translated.</param>
        /// <param name="ignoreControls">Optional list of controls that will be ignored in translation.</param>
        public static void TranslateForm(Form form, params Control[] ignoreControls)
        {
            TranslateControl(form, new List<Control>(ignoreControls));
            if (form.Menu != null)
            {
                var menu = form.Menu;
                // The menu is detached while its items are renamed and then reattached.
                form.Menu = null;
                TranslateControl(menu);
                form.Menu = menu;
            }
        }

        #endregion

        #region Private translation methods

        static void TranslateControl(Control control, List<Control> ignoreControls)
        {
            // Skip controls if required
            if (ignoreControls.Contains(control))
                return;

            // Ignore "NUMERIC INPUT BUTTONS"
            if (control is NumericUpDown)
                return;

            // Translate control text
            if (!string.IsNullOrEmpty(control.Text))
            control.Text = Translate(control.Text);

            // Translate all control's subcomponments
            foreach (Control subControl in control.Controls)
                TranslateControl(subControl, ignoreControls);
            if (control is ListView)
            {
                // Translate ListView columns
                foreach (ColumnHeader column in ((ListView)control).Columns)
                    TranslateControl(column);
            }
            else if (control is ComboBox)
            {
                // Translate combo box subitems
                var cb = (ComboBox)control;
                // The cast assumes every combo item is a string.
                for (int i = 0; i < cb.Items.Count; i++)
                    cb.Items[i] = Translate((string)cb.Items[i]);
            }
        }

        /// <summary>
        /// Translates ColumnHeader control.
        /// </summary>
        /// <param name="control">ColumnHeader to be translated.</param>
        static void TranslateControl(ColumnHeader control)
        {
            control.Text = Translate(control.Text);
        }

        /// <summary>
        /// Recursion method used for translation of form's menu items.
        /// </summary>
        /// <param name="control">Menu containing items to translate.</param>
        static void TranslateControl(Menu control)
        {
            foreach (MenuItem menuItem in control.MenuItems)
            {
                menuItem.Text = Translate(menuItem.Text);
                // Recurses into submenus, since a MenuItem is itself a Menu.
                TranslateControl(menuItem);
            }
        }

        #endregion

    }

    class TranslationMessageNotFoundException : Exception
    {

        #region Constructors

        public TranslationMessageNotFoundException(string message) : base(message) {}

        #endregion

    }

}
