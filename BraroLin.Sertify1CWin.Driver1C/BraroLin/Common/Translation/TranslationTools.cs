/*
 * Loads a language file of bracketed keys, each followed by its message text, into one static
 * dictionary, and uses it to translate strings and whole Windows Forms control trees. Until
 * SetLanguageFile fills the dictionary, Translate returns its input unchanged. TranslateForm walks
 * the controls recursively, skipping the listed controls and any NumericUpDown. It also reaches
 * ListView columns, ComboBox items and the form's MainMenu, which are not part of Controls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace BraroLin.Common.Translation
{
    internal static class TranslationTools
    {
        static public void SetLanguageFile(string fileName)
        {
            string text;
            using (var reader = new StreamReader(fileName))
            {
                text = reader.ReadToEnd();
            }

            // Clearing first makes a reload replace the old entries rather than merge with them,
            // even if the new file yields no entries.
            _messages.Clear();
            // Each pass starts at the "\r\n[" that ended the previous message. For example,
            // "[a]\r\nHi\r\n[b]\r\nYo" gives begin=1, end=2 and messageEnd=7, so the length is
            // 7-2-3=2 and the message is "Hi". The next pass finds "\r\n[" at 7 and begins at 10.
            for (int begin = 0, end = 0, messageEnd = 0; begin < text.Length - 1; begin = messageEnd)
            {
                // The first header may sit at offset 0, with no line break before it.
                if (begin == 0 && text[0] == '[')
                {
                    begin = 1;
                }
                else
                {
                    begin = text.IndexOf("\r\n[", begin);
                    if (begin < 0) break;
                    begin += 3;
                }
                end = text.IndexOf("]\r\n", begin);
                if (end < 0) break;
                messageEnd = text.IndexOf("\r\n[", end + 1);
                if (messageEnd < 0) messageEnd = text.Length;

                int messageLength = messageEnd - end - 3;   // 3 = "]\r\n".Length
                // The length goes negative when the next header follows at once, as in
                // "[a]\r\n[b]". The empty message that results is then skipped.
                if (messageLength < 0) messageLength = 0;

                var key = text.Substring(begin, end - begin);
                // Only trailing line breaks are trimmed, so a message can span several lines.
                var message = text.Substring(end + 3, messageLength).TrimEnd(new char[] { '\r', '\n' });
                // Entries with an empty key or empty message are dropped. A repeated key keeps its
                // last message.
                if (!String.IsNullOrEmpty(key) && !String.IsNullOrEmpty(message))
                    _messages[key] = message;
            }
        }

        /// <summary>
        /// Text with no entry is returned as is.
        /// </summary>
        static public string Translate(this string text)
        {
            if (_messages.Count == 0)
                return text;

            string message;
            if (_messages.TryGetValue(text, out message))
                return message;

            return text;
        }

        /// <summary>
        /// A control in the ignore list is skipped together with all its children, because
        /// recursion stops at it.
        /// </summary>
        static public void TranslateForm(Form form, params Control[] ignoreControls)
        {
            TranslateControl(form, new List<Control>(ignoreControls));

            var menu = form.Menu;
            if (menu != null)
            {
                form.Menu = null;  // MainMenu.MenuItems are not in form.Controls, handle them this way
                TranslateControl(menu);
                form.Menu = menu;
            }
        }


        /// <summary>
        /// Key-to-message map shared by every call. SetLanguageFile fills it.
        /// </summary>
        static Dictionary<string, string> _messages = new Dictionary<string, string>();

        static void TranslateControl(Control control, List<Control> ignoreControls)
        {
            if (ignoreControls.Contains(control))
                return;

            if (control is NumericUpDown)  // Текст NumericUpDown - это его значение, не переводим
                return;

            if (!string.IsNullOrEmpty(control.Text))  // Не переводим контролы без текста
                control.Text = control.Text.Translate();

            // Children are visited after the control's own text.
            foreach (Control lower in control.Controls)
                TranslateControl(lower, ignoreControls);

            if (control is ListView)  // ColumnHeader не является Control, переводить их нужно явно
            {
                foreach (ColumnHeader column in (control as ListView).Columns)
                    TranslateControl(column);
            }
            else if (control is ComboBox)
            {
                var combo = control as ComboBox;
                // Items are cast to string, so any item of another type makes the cast throw.
                for (int i = 0; i < combo.Items.Count; i++)
                    combo.Items[i] = ((string)combo.Items[i]).Translate();
            }
        }

        static void TranslateControl(ColumnHeader control)
        {
            control.Text = control.Text.Translate();
        }

        /// <summary>
        /// MenuItem derives from Menu, so this recursion translates submenus at every depth.
        /// </summary>
        static void TranslateControl(Menu control)
        {
            foreach (MenuItem item in control.MenuItems)
            {
                item.Text = item.Text.Translate();
                TranslateControl(item);
            }
        }
    }
}
