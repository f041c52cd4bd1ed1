using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorviVik.Controls
{
    /// <summary>
    /// On-screen virtual keyboard for touchscreen terminals without physical keyboards.
    /// Uses a QWERTY layout similar to the standard PC keyboard with number row.
    /// </summary>
    public partial class VirtualKeyboardControl : UserControl
    {
        private bool _isShifted = false;

        /// <summary>
        /// The TextBox that receives key input
        /// </summary>
        public TextBox TargetTextBox { get; set; }

        /// <summary>
        /// Show/hide the keyboard
        /// </summary>
        public bool IsKeyboardVisible
        {
            get => this.Visibility == Visibility.Visible;
            set => this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Event fired when Done is pressed
        /// </summary>
        public event EventHandler DonePressed;

        /// <summary>
        /// Filter to limit allowed characters (e.g., "0-9" for numeric only)
        /// </summary>
        public Func<char, bool> CharacterFilter { get; set; }

        /// <summary>
        /// Show numeric-only mode (phone pad style) instead of QWERTY
        /// </summary>
        public bool IsNumericOnly
        {
            get => NumericOnlyPanel.Visibility == Visibility.Visible;
            set
            {
                NumericOnlyPanel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                QwertyPanel.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public VirtualKeyboardControl()
        {
            InitializeComponent();
        }

        #region Key Handlers

        private void LetterKey_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Content is string letter)
            {
                // Apply shift state: uppercase if shifted, lowercase otherwise
                string output = _isShifted ? letter.ToUpperInvariant() : letter.ToLowerInvariant();
                AppendToTarget(output);

                // Auto-unshift after one letter (like a typical smartphone keyboard)
                if (_isShifted)
                {
                    _isShifted = false;
                    UpdateKeyLabels();
                }
            }
        }

        private void NumberKey_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is string digit)
            {
                AppendToTarget(digit);
            }
        }

        private void Backspace_Click(object sender, RoutedEventArgs e)
        {
            if (TargetTextBox is null)
                return;

            if (TargetTextBox.Text.Length > 0)
            {
                TargetTextBox.Text = TargetTextBox.Text[..^1];
                MoveCaretToEnd();
            }
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            if (TargetTextBox is null)
                return;

            TargetTextBox.Text = string.Empty;
            MoveCaretToEnd();
        }

        private void Space_Click(object sender, RoutedEventArgs e)
        {
            AppendToTarget(" ");
        }

        private void Shift_Click(object sender, RoutedEventArgs e)
        {
            _isShifted = !_isShifted;
            UpdateKeyLabels();
        }

        private void Done_Click(object sender, RoutedEventArgs e)
        {
            IsKeyboardVisible = false;
            DonePressed?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Helpers

        private void AppendToTarget(string text)
        {
            if (TargetTextBox is null)
                return;

            // Apply character filter if set
            if (CharacterFilter is not null)
            {
                text = new string(text.Where(CharacterFilter).ToArray());
                if (text.Length == 0)
                    return;
            }

            TargetTextBox.Text += text;
            MoveCaretToEnd();
        }

        private void MoveCaretToEnd()
        {
            if (TargetTextBox is not null)
                TargetTextBox.CaretIndex = TargetTextBox.Text.Length;
        }

        /// <summary>
        /// Updates the QWERTY key labels to match the current shift state.
        /// </summary>
        private void UpdateKeyLabels()
        {
            Button[] letterKeys = new[]
            {
                KeyQ, KeyW, KeyE, KeyR, KeyT, KeyY, KeyU, KeyI, KeyO, KeyP,
                KeyA, KeyS, KeyD, KeyF, KeyG, KeyH, KeyJ, KeyK, KeyL,
                KeyZ, KeyX, KeyC, KeyV, KeyB, KeyN, KeyM
            };

            foreach (Button key in letterKeys)
            {
                if (key.Content is string letter)
                {
                    key.Content = _isShifted ? letter.ToUpperInvariant() : letter.ToLowerInvariant();
                }
            }

            // Visual feedback for shift key
            KeyShift.Background = _isShifted
                ? new SolidColorBrush(Color.FromRgb(0x00, 0x66, 0x00))
                : new SolidColorBrush(Color.FromRgb(0x44, 0x44, 0x44));
        }

        #endregion
    }
}
