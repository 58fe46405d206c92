/*
 * Collects the form's direct Button children once, ordered by TabIndex, and lets Up and Down move
 * a bold highlight and the focus among them, while Enter raises ButtonClick for the highlighted
 * button. Focus that reaches a listed button by other means also runs through SelectButton, so the
 * bold font and the current index follow the focus. Buttons nested inside other containers, or
 * added after construction, are not in the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BraroLin.Common
{
    class KeyboardNavigation
    {
        #region Variables

        /// <summary>
        /// Index into _buttons; it starts at 0, so Enter before any move clicks the button with the
        /// lowest TabIndex.
        /// </summary>
        private int _currentButton;
        private Button[] _buttons;

        #endregion

        #region Constructors

        public KeyboardNavigation(Form owner)
        {
            List<Button> buttons = new List<Button>();
            foreach (Object control in owner.Controls)
            {
                if (control is Button)
                {
                    var button = (Button)control;
                    button.GotFocus += Button_GotFocus;
                    // Every collected button starts non-bold, so only the selected one is shown
                    // bold later.
                    SetButtonFontBold(button, false);
                    buttons.Add(button);
                }
            }
            // TabIndex sets the Up/Down order: buttons with TabIndex 2, 0, 1 end up in the order
            // 0, 1, 2.
            buttons.Sort((btn1, btn2) => btn1.TabIndex.CompareTo(btn2.TabIndex));
            _buttons = buttons.ToArray();
            owner.KeyDown += Form_KeyDown;
        }

        #endregion

        #region Events

        public event EventHandler<ButtonClickEventArgs> ButtonClick;

        #endregion

        #region Event handlers

        private void Button_GotFocus(object sender, EventArgs e)
        {
            SelectButton((Button)sender);
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            // A form without top-level buttons has nothing to move to or click.
            if (_buttons.Length == 0)
                return;
            // Keys pressed with Shift, Ctrl or Alt are left unhandled.
            if (e.Modifiers == Keys.None && e.KeyCode == Keys.Down)
            {
                MoveButtonSelection(true);
                e.Handled = true;
            }
            else if (e.Modifiers == Keys.None && e.KeyCode == Keys.Up)
            {
                MoveButtonSelection(false);
                e.Handled = true;
            }
            else if (e.Modifiers == Keys.None && e.KeyCode == Keys.Enter)
            {
                OnButtonClick(_buttons[_currentButton]);
                e.Handled = true;
            }
        }

        #endregion

        #region Event callers

        private void OnButtonClick(Button button)
        {
            if (ButtonClick != null)
                ButtonClick(this, new ButtonClickEventArgs {Button = button});
        }

        #endregion

        public void SelectButton(Button button)
        {
            // A button not collected by the constructor gives -1 and changes nothing.
            var index = Array.IndexOf(_buttons, button);
            if (index >= 0)
                SelectButton(index);
        }

        public void SelectButton(int newSelection)
        {
            // The old highlight is cleared before the index changes; newSelection must be a valid
            // index into _buttons.
            SetButtonFontBold(_buttons[_currentButton], false);
            _currentButton = newSelection;
            SetButtonFontBold(_buttons[_currentButton], true);
            // Focus can raise GotFocus, which calls SelectButton again with this same button.
            _buttons[_currentButton].Focus();
        }

        private void SetButtonFontBold(Button button, bool bold)
        {
            // Style is rebuilt with the Bold bit cleared and then set only if asked: Bold|Italic
            // with bold false becomes Italic.
            var font = (Font) button.Font.Clone();
            var style = font.Style & ~FontStyle.Bold;
            if (bold)
                style |= FontStyle.Bold;
            button.Font = new Font(font.Name, font.Size, style);
            font.Dispose();
        }

        /// <summary>
        /// Skips disabled buttons, wrapping from the last to the first and back. If every button is
        /// disabled, the search stops back at the current one.
        /// </summary>
        private void MoveButtonSelection(bool forward)
        {
            int i = _currentButton;
            do
            {
                // Trace with 3 buttons, current 2, forward, button 0 disabled: i becomes 3, wraps
                // to 0, is skipped, then 1 is chosen.
                i += forward ? 1 : -1;
                if (i < 0)
                    i = _buttons.Length - 1;
                else if (i > _buttons.Length - 1)
                    i = 0;
            } while (!_buttons[i].Enabled && i != _currentButton);
            SelectButton(i);
        }
    }

    class ButtonClickEventArgs : EventArgs
    {
        public Button Button { get; internal set; }
    }
}
