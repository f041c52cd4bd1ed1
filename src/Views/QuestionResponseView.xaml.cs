/*
 * Shows a message and a question with up to three answer buttons, and reports the pressed button
 * as a number from 1 to 3 through ButtonSelected. SetQuestion fills the texts, always shows button
 * 1, and collapses buttons 2 and 3 when their text is null or blank. A language change translates
 * the message again only while it still shows the default prompt.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NorviVik.Views
{
    public partial class QuestionResponseView : UserControl
    {
        public event EventHandler<ButtonSelectedEventArgs>? ButtonSelected;
        /// <summary>
        /// The text that ApplyLanguage treats as the default prompt; it is updated on each
        /// translation so the next change still matches.
        /// </summary>
        private string _promptText = "Please answer the following question:";

        public QuestionResponseView()
        {
            InitializeComponent();
            // The constructor only subscribes, so nothing is translated until the first language
            // change.
            NorviVik.Services.LanguageService.LanguageChanged += (_, _) => ApplyLanguage();
        }

        private void ApplyLanguage()
        {
            // Once SetQuestion has replaced the message with other text, this check fails and the
            // message is left untouched.
            if (MessageText.Text == _promptText)
            {
                // Stores the translated prompt so that a later language change recognizes it.
                MessageText.Text = _promptText = NorviVik.Services.LanguageService.Get("PleaseAnswerQuestion");
            }
        }


        /// <summary>
        /// Set up the view with question and buttons
        /// </summary>
        public void SetQuestion(string message, string questionText, string buttonText1, string? buttonText2 = null, string? buttonText3 = null)
        {
            MessageText.Text = message;
            QuestionText.Text = questionText;
            Button1.Content = buttonText1;
            // Button 1 is always shown, even when its text is empty.
            Button1.Visibility = Visibility.Visible;
            System.Windows.Automation.AutomationProperties.SetName(Button1, $"Answer option 1: {buttonText1}");

            // For example, SetQuestion(message, question, "Yes", "No") shows two buttons and
            // collapses the third.
            if (!string.IsNullOrWhiteSpace(buttonText2))
            {
                Button2.Content = buttonText2;
                Button2.Visibility = Visibility.Visible;
                System.Windows.Automation.AutomationProperties.SetName(Button2, $"Answer option 2: {buttonText2}");
            }
            else
            {
                Button2.Visibility = Visibility.Collapsed;
            }

            if (!string.IsNullOrWhiteSpace(buttonText3))
            {
                Button3.Content = buttonText3;
                Button3.Visibility = Visibility.Visible;
                System.Windows.Automation.AutomationProperties.SetName(Button3, $"Answer option 3: {buttonText3}");
            }
            else
            {
                Button3.Visibility = Visibility.Collapsed;
            }

            // Update accessibility label for the entire question screen
            System.Windows.Automation.AutomationProperties.SetName(this, $"Question: {questionText} - {message}");
        }

        /// <summary>
        /// Additional message content is not displayed by this view.
        /// </summary>
        public void SetAdditionalMessage(string htmlContent)
        {
        }

        /// <summary>
        /// Returns the element itself, so callers act on the live border.
        /// </summary>
        public Border GetFeedbackBorder() => FeedbackBorder;

        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            // Each handler sends its button's position, so subscribers tell the choices apart by
            // 1, 2 or 3.
            ButtonSelected?.Invoke(this, new ButtonSelectedEventArgs(1));
        }

        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            ButtonSelected?.Invoke(this, new ButtonSelectedEventArgs(2));
        }

        private void Button3_Click(object sender, RoutedEventArgs e)
        {
            ButtonSelected?.Invoke(this, new ButtonSelectedEventArgs(3));
        }

    }

    /// <summary>
    /// Carries the position of the chosen button, as set by the click handlers.
    /// </summary>
    public class ButtonSelectedEventArgs : EventArgs
    {
        public int ButtonNumber { get; }

        public ButtonSelectedEventArgs(int buttonNumber)
        {
            ButtonNumber = buttonNumber;
        }
    }
}
