/*
 * Shows the final enrollment step: the caller passes a unique ID and a template count to
 * SetEnrollmentDetails, and clicking the finish button hands that ID to FinishAndSaveRequested
 * subscribers inside a FinishAndSaveEventArgs. The ID is kept in a field between those two calls.
 * Localized captions are set once in the constructor and again each time LanguageService raises
 * LanguageChanged.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Media.Imaging;
using NorviVik.Services;

namespace NorviVik.Views;

/// <summary>
/// Enrollment Step 3 view: finish and save.
/// Shows the generated unique ID, template counts, and a saving state.
/// </summary>
public partial class EnrollmentStep3View : UserControl
{
    public event EventHandler<FinishAndSaveEventArgs>? FinishAndSaveRequested;

    /// <summary>
    /// Starts empty, so a click before SetEnrollmentDetails is called sends an empty string rather
    /// than null.
    /// </summary>
    private string _uniqueId = string.Empty;

    public EnrollmentStep3View()
    {
        InitializeComponent();
        LoadCompanyLogo();
        LanguageService.LanguageChanged += (_, _) => ApplyLanguage();
        // Also called directly, because LanguageChanged only fires on later switches; without this
        // call the captions would not be set for the current language.
        ApplyLanguage();
    }

    private void ApplyLanguage()
    {
        EnrollmentSuccessfulText.Text = LanguageService.Get("EnrollmentSuccessful");
        UserProfileSavingText.Text = LanguageService.Get("UserProfileSaving");
        ReturningToAdminText.Text = LanguageService.Get("ReturningToAdmin");
    }

    private void LoadCompanyLogo()
    {
        // Any exception while building the image is swallowed, so the header image stays unset and
        // construction does not fail.
        try
        {
            string logoPath = Path.Combine(AppContext.BaseDirectory, "Resources", "AldeRo-icon.ico");
            // A logo file in the Resources folder beside the executable takes precedence over the
            // pack URI application resource.
            if (File.Exists(logoPath))
            {
                HeaderLogoImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(logoPath, UriKind.Absolute));
            }
            else
            {
                HeaderLogoImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/AldeRo-icon.ico", UriKind.Absolute));
            }
        }
        catch { }
    }

    /// <summary>
    /// Updates the step 3 view with enrollment summary data.
    /// Called before showing the view.
    /// </summary>
    public void SetEnrollmentDetails(string uniqueId, int templatesCreated)
    {
        _uniqueId = uniqueId;

        UniqueIdText.Text = uniqueId;
        TemplatesCreatedText.Text = templatesCreated.ToString();

        AutomationProperties.SetName(this,
            $"Enrollment successful. Unique ID: {uniqueId}. " +
            $"Templates created: {templatesCreated}. " +
            $"Press Finish and Save to commit the user profile.");
    }

    private void FinishButton_Click(object sender, RoutedEventArgs e)
    {
        // Sends the stored ID, not the text shown in UniqueIdText.
        FinishAndSaveRequested?.Invoke(this, new FinishAndSaveEventArgs(_uniqueId));
    }
}

/// <summary>
/// Event data for FinishAndSaveRequested.
/// </summary>
public class FinishAndSaveEventArgs : EventArgs
{
    public string UniqueId { get; }

    public FinishAndSaveEventArgs(string uniqueId)
    {
        UniqueId = uniqueId;
    }
}
