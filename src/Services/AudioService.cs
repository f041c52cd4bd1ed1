/*
 * Plays short Windows system sounds for access granted, access denied and notification events. The
 * combined feedback methods add a haptic hook and an optional flash on a WPF element through
 * VisualFeedbackService. Tone playback is decided once at construction: when tones are disabled or
 * the probe sound throws, each tone method returns at once for the life of the instance.
 * Exceptions from sounds and flashes are swallowed, so feedback never fails the caller.
 */
using System.Media;
using System.Windows;
using NorviVik.Models;

namespace NorviVik.Services;

public class AudioService
{
    private readonly AppConfiguration _config;
    /// <summary>
    /// Set only in the constructor, so a later change to EnableAudioTones cannot turn tones on if
    /// they were off or unavailable at startup.
    /// </summary>
    private bool _audioAvailable;
    private readonly VisualFeedbackService _visualFeedback;

    public AudioService(AppConfiguration config)
    {
        _config = config ?? throw new ArgumentNullException(nameof(config));
        // The visual feedback service is owned by this instance and used only by the two combined
        // feedback methods.
        _visualFeedback = new VisualFeedbackService();
        
        // Test if we can play a simple system sound
        _audioAvailable = _config.EnableAudioTones && CheckAudioAvailability();
    }

    /// <summary>
    /// The sound plays on a pool thread, and exceptions are caught both inside that work and around
    /// the await, so none reaches the caller.
    /// </summary>
    public async Task PlayAccessGrantedToneAsync()
    {
        if (!_config.EnableAudioTones || !_audioAvailable)
            return;

        try
        {
            await Task.Run(() =>
            {
                try
                {
                    SystemSounds.Asterisk.Play();
                }
                catch (Exception)
                {
                }
            });
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Uses the Hand sound with the same guard and exception handling as the granted tone.
    /// </summary>
    public async Task PlayAccessDeniedToneAsync()
    {
        if (!_config.EnableAudioTones || !_audioAvailable)
            return;

        try
        {
            await Task.Run(() =>
            {
                try
                {
                    SystemSounds.Hand.Play();
                }
                catch (Exception)
                {
                }
            });
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Uses the Beep sound, the same one the availability probe plays during construction.
    /// </summary>
    public async Task PlayNotificationToneAsync()
    {
        if (!_config.EnableAudioTones || !_audioAvailable)
            return;

        try
        {
            await Task.Run(() =>
            {
                try
                {
                    SystemSounds.Beep.Play();
                }
                catch (Exception)
                {
                }
            });
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Play audio tone combined with visual feedback on UI element
    /// </summary>
    public async Task PlayAccessGrantedFeedbackAsync(FrameworkElement? visualTarget = null)
    {
        // Play audio first
        await PlayAccessGrantedToneAsync();

        // Trigger haptic feedback hook
        TriggerAccessGrantedHaptic();

        // Trigger visual feedback asynchronously
        if (visualTarget != null)
        {
            try
            {
                // Exceptions from the flash are discarded, so the method completes even if the
                // animation fails; the audio and haptic steps have already run by then.
                await _visualFeedback.ShowSuccessFlashAsync(visualTarget);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Play audio tone combined with visual feedback on UI element
    /// </summary>
    public async Task PlayAccessDeniedFeedbackAsync(FrameworkElement? visualTarget = null)
    {
        // Play audio first
        await PlayAccessDeniedToneAsync();

        // Trigger haptic feedback hook
        TriggerAccessDeniedHaptic();

        // Trigger visual feedback asynchronously
        if (visualTarget != null)
        {
            try
            {
                // Mirrors the granted path with the error flash; a null target skips only the
                // flash, not the sound or haptic hook.
                await _visualFeedback.ShowErrorFlashAsync(visualTarget);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Haptic feedback hook for access granted
    /// </summary>
    public void TriggerAccessGrantedHaptic()
    {
        if (!_config.EnableHapticFeedback)
            return;

        try
        {
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Haptic feedback hook for access denied
    /// </summary>
    public void TriggerAccessDeniedHaptic()
    {
        if (!_config.EnableHapticFeedback)
            return;

        try
        {
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Probes by actually playing the Beep sound, so it is heard at construction whenever tones are
    /// enabled; any exception marks audio as unavailable.
    /// </summary>
    private bool CheckAudioAvailability()
    {
        try
        {
            SystemSounds.Beep.Play();
            return true;
        }
        catch
        {
            return false;
        }
    }
}
