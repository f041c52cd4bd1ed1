/*
 * Shows a success message after a fingerprint capture, with a header logo and two localized texts.
 * The texts are set in the constructor and refreshed on every LanguageChanged event. The logo
 * comes from a file beside the executable if present, otherwise from an application resource, and
 * any load error is ignored.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using NorviVik.Services;

namespace NorviVik.Views;

/// <summary>
/// View shown in the Work Area after a fingerprint is captured successfully.
/// Displays a success message.
/// </summary>
public partial class FingerprintCapturedView : UserControl
{
    public FingerprintCapturedView()
    {
        InitializeComponent();
        LoadCompanyLogo();

        LanguageService.LanguageChanged += (_, _) => ApplyLanguage();
        // Applies the current language immediately; the subscription above only covers later
        // changes.
        ApplyLanguage();
    }

    private void ApplyLanguage()
    {
        FingerprintCapturedText.Text = LanguageService.Get("FingerprintCaptured");
        ProceedingToAuthText.Text = LanguageService.Get("ProceedingToAuthenticate");
    }

    private void LoadCompanyLogo()
    {
        try
        {
            string logoPath = Path.Combine(AppContext.BaseDirectory, "Resources", "AldeRo-icon.ico");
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
}
