/*
 * Looks up UI text by key in one of two in-memory string tables, chosen by a process-wide current
 * language, and lets views subscribe to a change notification so they can fetch their text again.
 * The English table is fixed. The Yiddish table starts from built-in entries, and Initialize
 * merges string entries from a JSON file beside the executable into it. SetLanguage is the only
 * place the current language is assigned after startup, and LoadPreference goes through it, so
 * restoring a saved choice raises the same notification as a user toggle. SavePreference and
 * LoadPreference share one per-user JSON file, and the expected startup order is Initialize, then
 * LoadPreference. Each disk-touching method swallows its own exceptions, so a bad or absent file
 * leaves the earlier state in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace NorviVik.Services
{
    /// <summary>
    /// Central localization service for all kiosk UI text.
    /// - English uses the hardcoded fallback dictionary (no external dependency).
    /// - Yiddish uses the built-in dictionary, overridden by Resources/yi.json when Initialize is called.
    /// - LanguageChanged fires when the user toggles language so views can re-render.
    /// </summary>
    public static class LanguageService
    {
        /// <summary>
        /// Starts as English on every process start. The private setter means only this class can
        /// change it, and SetLanguage is the one method that does, so every change passes through
        /// its equality check and notification. Static field initializers run before any static
        /// field is first read, so Get never sees an unset language or an unfilled table.
        /// </summary>
        public static AppLanguage CurrentLanguage { get; private set; } = AppLanguage.English;

        /// <summary>
        /// Computed from CurrentLanguage on every read rather than cached, so it already reflects a
        /// switch inside a LanguageChanged handler, because SetLanguage stores the new value before
        /// raising the event.
        /// </summary>
        public static bool IsYiddish => CurrentLanguage == AppLanguage.Yiddish;

        /// <summary>
        /// Raised with a null sender, since the class is static and has no instance to pass, and
        /// with EventArgs.Empty, so handlers learn only that the language changed and must call Get
        /// again for the new text. Handlers run synchronously on the thread that called
        /// SetLanguage. A handler that throws stops the handlers after it and the exception leaves
        /// SetLanguage. The static event holds its subscribers for the life of the process unless
        /// they unsubscribe.
        /// </summary>
        public static event EventHandler? LanguageChanged;

        /// <summary>Switch the active UI language and notify all listening views.</summary>
        public static void SetLanguage(AppLanguage language)
        {
            // Setting the language already in effect returns here without raising LanguageChanged,
            // so repeated toggles to the same value, or a LoadPreference that restores the current
            // language, cause no needless re-render. For example, calling SetLanguage with English
            // right after startup, while the English default is still current, does nothing at
            // all.
            if (CurrentLanguage == language) return;
            // The new value is stored before the event fires, so handlers that call Get or read
            // IsYiddish already see the new language; swapping these two lines would make every
            // view redraw in the old language. Nothing here writes to disk, so SavePreference must
            // be called separately for the choice to survive a restart.
            CurrentLanguage = language;
            // The null-conditional invoke skips the call when nothing has subscribed yet, so
            // switching language before any view exists only updates the stored value.
            LanguageChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>Load Yiddish strings from Resources/yi.json. Call once at startup.</summary>
        public static void Initialize()
        {
            // The whole load sits inside a catch-all. An unreadable file, malformed JSON, or a
            // root that is not a JSON object (EnumerateObject throws on any other kind) all leave
            // YiddishStrings as it was, holding either the built-in entries or an earlier load,
            // and nothing is reported to the caller.
            try
            {
                // The file is located relative to the application's base directory, in a Resources
                // subfolder, rather than the current working directory, so it is found the same
                // way however the process was launched.
                string path = Path.Combine(
                    AppDomain.CurrentDomain.BaseDirectory, "Resources", "yi.json");

                // An absent file is not an error: returning here keeps the built-in Yiddish table
                // unchanged and avoids the exception path entirely.
                if (!File.Exists(path)) return;

                // The file is read whole as UTF-8 so non-ASCII text survives. ReadAllText also
                // detects and drops a leading byte order mark, so files saved with or without one
                // parse the same way. The parsed document is disposed when the try block ends,
                // after every value has been copied out as a string.
                string json = File.ReadAllText(path, Encoding.UTF8);
                using JsonDocument doc = JsonDocument.Parse(json);

                // Each top-level property is taken as one key/value pair, so the file must be a
                // flat JSON object whose names are the same keys Get uses; nested objects are not
                // searched. Entries are merged, not replaced: keys absent from the file keep their
                // built-in text, and keys unknown to the built-in table are added and become
                // reachable through Get.
                foreach (var prop in doc.RootElement.EnumerateObject())
                {
                    // Only string values are taken. Numbers, booleans, nulls, arrays and objects
                    // are skipped silently, so an entry such as "Ready": 5 leaves the built-in
                    // Ready text in place instead of failing the whole load.
                    if (prop.Value.ValueKind == JsonValueKind.String)
                    {
                        // The indexer adds or overwrites, so a property name that appears twice
                        // ends with its later value. Names must match Get's keys by exact,
                        // case-sensitive spelling, because the table uses the default string
                        // comparer. The null-forgiving operator is backed by the String check
                        // above, since GetString returns null only for a JSON null.
                        YiddishStrings[prop.Name] = prop.Value.GetString()!;
                    }
                }
            }
            catch (Exception)
            {
                // Non-critical: the built-in Yiddish strings stay in use if the file is invalid.
            }
        }

        /// <summary>Persist the chosen language to %LOCALAPPDATA%\AldeRo\BioGate\language.json.</summary>
        public static void SavePreference()
        {
            // Any failure while creating the folder, serializing or writing is swallowed by the
            // empty catch below. The in-memory language is unaffected either way, and the caller
            // cannot tell whether the choice was stored.
            try
            {
                // The folder sits under the per-user local application data directory, so each
                // user account keeps its own language choice. The two fixed subfolder names must
                // match the ones LoadPreference builds, or a saved choice would never be read
                // back.
                string dir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "AldeRo", "BioGate");
                // CreateDirectory creates any absent parent folders and does nothing when the
                // folder already exists, so it only has real work to do on the first save for a
                // user and is harmless afterward.
                Directory.CreateDirectory(dir);

                // The same file name is what LoadPreference looks for, so the two must change
                // together.
                string file = Path.Combine(dir, "language.json");
                // The enum is stored by name, not number, through an anonymous object, so with
                // Yiddish selected the file holds an indented object whose single property is
                // language with the value "Yiddish". Storing the name is what lets LoadPreference
                // turn it back with Enum.TryParse. Renaming an enum member would make files
                // written earlier no longer match, leaving the language at its default.
                string json = JsonSerializer.Serialize(new { language = CurrentLanguage.ToString() },
                    new JsonSerializerOptions { WriteIndented = true });
                // WriteAllText replaces the whole file each time, so only the latest choice is
                // kept. With Encoding.UTF8 it writes a byte order mark, which File.ReadAllText in
                // LoadPreference strips before parsing.
                File.WriteAllText(file, json, Encoding.UTF8);
            }
            catch (Exception) { }
        }

        /// <summary>Restore the last saved language from disk (call after Initialize).</summary>
        public static void LoadPreference()
        {
            // A corrupt file, or a root that is not a JSON object (TryGetProperty throws on other
            // kinds), leaves the language unchanged. An exception from a LanguageChanged handler
            // is also caught here, after the new language has already been stored. The call
            // belongs after Initialize because Initialize raises no event; restoring Yiddish first
            // would make views redraw with the built-in table and not redraw again once the file's
            // overrides are merged.
            try
            {
                // This path must stay identical to the one SavePreference builds: local
                // application data, the same two subfolders, and language.json.
                string file = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "AldeRo", "BioGate", "language.json");

                // With no saved file, for example before the first SavePreference for this user,
                // the language stays at whatever is current, normally the English default, and no
                // event is raised.
                if (!File.Exists(file)) return;

                // The document is disposed when the try block ends, after the language name has
                // been turned into an enum value.
                string json = File.ReadAllText(file, Encoding.UTF8);
                using JsonDocument doc = JsonDocument.Parse(json);
                // Both checks must pass before any parsing. A missing language property, or a
                // non-string value such as a number or null, leaves the current language untouched
                // instead of throwing.
                if (doc.RootElement.TryGetProperty("language", out var el) &&
                    el.ValueKind == JsonValueKind.String)
                {
                    // This Enum.TryParse overload matches names case-sensitively, so a file
                    // containing "Yiddish" switches the UI while "yiddish" is ignored. A
                    // successful parse goes through SetLanguage, so a saved value that differs
                    // from the current one raises LanguageChanged, and a saved value equal to it
                    // does nothing.
                    if (Enum.TryParse<AppLanguage>(el.GetString() ?? "English", out var lang))
                        SetLanguage(lang);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Retrieve a localized string by key. Falls back to English, then returns
        /// the key itself so a missing translation is visible but never crashes.
        /// </summary>
        public static string Get(string key)
        {
            // Only Yiddish gets the two-step lookup; English and any other AppLanguage value take
            // the else branch and use the English table directly. A null key makes TryGetValue
            // throw ArgumentNullException, which Get does not catch.
            if (CurrentLanguage == AppLanguage.Yiddish)
            {
                // A Yiddish entry, whether built in or merged from the file by Initialize, wins
                // whenever its exact key exists.
                if (YiddishStrings.TryGetValue(key, out var yi)) return yi;
                // A key absent from the Yiddish table falls back to English, so the Yiddish UI
                // shows English text for an untranslated entry rather than the raw key. For
                // example, a key added only to EnglishStrings still reads correctly while Yiddish
                // is selected.
                if (EnglishStrings.TryGetValue(key, out var fallback)) return fallback;
            }
            else
            {
                // Format templates come back unformatted. Get("ScanNof3") returns "Scan {0} of 3",
                // and the caller fills the placeholder, for example with string.Format, so a value
                // of 2 displays as Scan 2 of 3. Translations must keep the same placeholders so
                // one piece of calling code works in both languages.
                if (EnglishStrings.TryGetValue(key, out var en)) return en;
            }
            // Reached from either branch when neither table holds the key, so Get never returns
            // null. An unknown or misspelled key such as "Redy" comes back as the text "Redy",
            // which makes the gap visible on screen. Matching is case-sensitive, so "ready" also
            // ends here instead of finding "Ready".
            return key;
        }

        // ── English strings – hardcoded as authoritative English fallback ──────
        private static readonly Dictionary<string, string> EnglishStrings = new()
        {
            // ── GENERAL
            ["LangToggleLabel"] = "EN | יי",
            ["Ready"] = "READY",
            ["NotReady"] = "NOT READY",
            ["Paused"] = "PAUSED",
            ["ClockIn"] = "CLOCK IN",
            ["ClockOut"] = "CLOCK OUT",
            ["ClockInArrow"] = "▶  Place your finger",
            ["ClockOutArrow"] = "◀  Place your finger",
            ["TodaysScheduleChecking"] = "Today's Schedule: Checking...",
            ["TodaysSchedulePrefix"] = "Today's Schedule: ",
            ["FingerprintReaderConnected"] = "Fingerprint Reader Connected",
            ["ScannerNotConnectedBase"] = "Scanner Not Connected - Please Contact Support",
            ["SecureKioskTerminal"] = "SECURE KIOSK TERMINAL",
            ["ModeSelectClockInOrOut"] = "MODE: SELECT CLOCK IN OR CLOCK OUT",
            ["ModeClockIn"] = "MODE: CLOCK IN",
            ["ModeClockOut"] = "MODE: CLOCK OUT",
            ["Success"] = "SUCCESS",
            ["Denied"] = "DENIED",
            ["Warning"] = "WARNING",
            ["PleasePlaceFingerBelow"] = "Please place your finger on the scanner below...",
            ["ClockingInPlaceFinger"] = "Clocking in — place your finger on the scanner below",
            ["ClockingOutPlaceFinger"] = "Clocking out — place your finger on the scanner below",
            ["ScheduleServerUnreachable"] = "No schedule available",
            ["ScheduleNoSchedules"] = "No active schedule now",

            // ── ACTIVATION
            ["ActivateBiogate"] = "ACTIVATE BIOGATE",
            ["EnterOrgIdToBeginSetup"] = "Enter your Organizational ID to begin setup",
            ["VerifyAndContinue"] = "VERIFY & CONTINUE  →",
            ["PleaseEnterValidOrgId"] = "Please enter a valid organizational ID",
            ["ActivatingKiosk"] = "Activating kiosk...",

            // ── ADMIN PANEL
            ["Administration"] = "Administration",
            ["AdminEnrollNewUser"] = "Enroll New User",
            ["ApiConfiguration"] = "API Configuration",
            ["ResetApp"] = "Reset App",
            ["ExitAdminPanel"] = "Exit Admin Panel",
            ["AdminPrefix"] = "Admin: ",
            ["SessionExpires"] = "SESSION EXPIRES",
            ["StatusAuthenticated"] = "STATUS: AUTHENTICATED ✓",
            ["AdminPanelAuthenticated"] = "ADMIN PANEL - AUTHENTICATED",

            // ── USER ENROLLMENT
            ["UserEnrollment"] = "User Enrollment",
            ["EnrollDescription"] = "Please enter user details and capture biometric data to create a new identity record.",
            ["IdentityInformation"] = "Identity Information",
            ["PhoneNumber"] = "PHONE NUMBER",
            ["BiometricEnrollment"] = "Biometric Enrollment",
            ["PlaceUserFingerLine1"] = "Place the user's primary finger on the scanner",
            ["PlaceUserFingerLine2"] = "and click start capture.",
            ["FingerprintCapturedSuccess"] = "Fingerprint captured successfully!",
            ["StartCapture"] = "Start Capture",
            ["QualityNA"] = "QUALITY: N/A",
            ["ScannerReady"] = "SCANNER READY",
            ["PhoneInputHint"] = "Enter phone number (e.g., (212) 555-1234)",
            ["StepEnterPhoneNumber"] = "Enter phone number",
            ["StepPhoneCompleteSection1"] = "User must complete Section 1.",
            ["StepPlaceFingerOnScanner"] = "Place finger on scanner",

            // ── APP UPDATE SETTINGS
            ["ApplicationUpdates"] = "Application Updates",
            ["UpdateDescription"] = "Paste the latest installer URL from your cloud storage, then install the update now.",
            ["UpdateInstallerUrl"] = "INSTALLER URL",
            ["UpdateInstallerUrlHint"] = "Example: updates.example or https://updates.example/AldeRo-BioGate-Setup-latest.exe",
            ["InstallLatestUpdate"] = "Install Latest Update",
            ["UpdateApp"] = "Update App",
            ["UpdateInstallingNow"] = "Installing Update...",
            ["UpdateUrlInvalid"] = "Please enter a valid installer address, for example updates.example or a full HTTPS URL.",
            ["UpdateDownloading"] = "Downloading the latest application update. The kiosk will close and update when the download finishes.",
            ["UpdateFailed"] = "Update failed: {0}",

            // ── VALIDATION MESSAGES
            ["PhoneTooShort"] = "Phone number is too short. Please enter at least 7 digits.",
            ["PhoneRequiredBeforeCapture"] = "Please enter a phone number before starting fingerprint capture.",
            ["PhoneInvalidRange"] = "Phone number must be between 7 and 15 digits. Please enter a valid phone number.",
            ["OrgIdNotConfigured"] = "Organization ID is not configured. Please set it in device activation.",
            ["FingerprintScannerNotConnected"] = "Fingerprint scanner is not connected. Please check the device.",

            // ── API CONFIGURATION
            ["ApiConfigTitle"] = "API CONFIGURATION",
            ["ServerEndpoints"] = "Server Endpoints",
            ["PrimaryServerUrl"] = "PRIMARY SERVER URL",
            ["EnrollmentEndpoint"] = "ENROLLMENT ENDPOINT",
            ["ClockInEndpoint"] = "CLOCK-IN ENDPOINT",
            ["ClockOutEndpoint"] = "CLOCK-OUT ENDPOINT",
            ["TimeoutAndRetry"] = "Timeout & Retry",
            ["RequestTimeout"] = "REQUEST TIMEOUT",
            ["MaxRetryAttempts"] = "MAX RETRY ATTEMPTS",
            ["TestConnection"] = "TEST CONNECTION",
            ["SaveSettings"] = "SAVE SETTINGS",
            ["ResetToDefaults"] = "RESET TO DEFAULTS",
            ["Cancel"] = "CANCEL",
            ["Administrator"] = "Administrator",

            // ── ENROLLMENT STEPS
            ["Step1FirstScan"] = "Step 1: First Scan",
            ["CurrentFirstScan"] = "Current: First Scan",
            ["NextVerification"] = "Next: Verification",
            ["PlaceRightIndexFinger"] = "PLACE YOUR RIGHT INDEX FINGER",
            ["WaitingForFinger"] = "WAITING FOR FINGER...",
            ["EnsureFingerFlat"] = "Ensure your finger is flat on the scanner surface",
            ["Scanning"] = "SCANNING...",
            ["HoldFingerSteady"] = "Hold your finger steady on the scanner",
            ["Captured"] = "CAPTURED",
            ["HardwareStatus"] = "Hardware Status:",
            ["Connected"] = "Connected",
            ["ScanLabel1"] = "Scan 1",
            ["ScanLabel2"] = "Scan 2",
            ["ScanLabel3"] = "Scan 3",
            ["ScanNof3"] = "Scan {0} of 3",
            ["Step2Verification"] = "Step 2: Verification",
            ["VerificationActive"] = "VERIFICATION ACTIVE",
            ["InitialScan"] = "Initial Scan",
            ["Verification"] = "Verification",
            ["Finalize"] = "Finalize",
            ["ScanOneMoreTime"] = "SCAN ONE MORE TIME",
            ["LiftAndReplaceFinger"] = "Please lift and replace your finger to verify the template.",
            ["Verifying"] = "VERIFYING...",
            ["ComparingWithFirstScan"] = "Comparing with first scan template",
            ["EnrollmentSuccessful"] = "ENROLLMENT SUCCESSFUL",
            ["UniqueId"] = "UNIQUE ID",
            ["TemplatesCreated"] = "TEMPLATES CREATED",
            ["UserProfileSaving"] = "User profile is being saved automatically...",
            ["ReturningToAdmin"] = "Returning to admin panel in a moment.",
            ["Step1Label"] = "Step 1",
            ["Step2Label"] = "Step 2",
            ["Step3Label"] = "STEP 3",
            ["EnrollmentFailed"] = "ENROLLMENT FAILED",
            ["CouldNotCaptureTemplate"] = "Could not capture a high-quality template",

            // ── TIME CLOCK / VERIFICATION
            ["Authenticating"] = "AUTHENTICATING...",
            ["ConnectingToServer"] = "Connecting to secure server...",
            ["PleaseWait"] = "Please wait...",
            ["AccessGranted"] = "ACCESS GRANTED",
            ["AuthSuccessful"] = "Authentication successful",
            ["Verified"] = "VERIFIED",
            ["ClockedInSuccessfully"] = "Clocked in successfully",
            ["AccessDenied"] = "ACCESS DENIED",
            ["NoMatch"] = "NO MATCH",
            ["FingerprintNotRecognized"] = "Your fingerprint was not recognized. Please try placing another finger on the reader, or contact the front desk for assistance.",
            ["NeedHelp"] = "Need help?",
            ["ContactFrontDesk"] = "Contact the front desk",
            ["FingerprintCaptured"] = "FINGERPRINT CAPTURED",
            ["ProceedingToAuthenticate"] = "Proceeding to authenticate...",
            ["PleaseAnswerQuestion"] = "Please answer the following question:",
            ["ThisIsTakingAMoment"] = "This is taking a moment...",
            ["ElapsedSecondsFormat"] = "Elapsed: {0} seconds",
            ["SendingFingerprintData"] = "Sending fingerprint data...",
            ["ProcessingVerification"] = "Processing verification...",
            ["WaitingForResponse"] = "Waiting for response...",
            ["ReceivingResult"] = "Receiving result...",
            ["AuthComplete"] = "Complete!",
            ["EstablishingEncryptedConn"] = "Establishing encrypted connection",
            ["UploadingEncryptedBiometric"] = "Uploading encrypted biometric data",
            ["ServerAnalyzingFingerprint"] = "Server is analyzing fingerprint",
            ["ServerPreparingResponse"] = "Server is preparing response",
            ["ProcessingServerResponse"] = "Processing server response",
            ["SecureKioskTerminalFooter2"] = "SECURE KIOSK TERMINAL",
            ["WelcomePrefix"] = "Welcome, ",
            ["AuthenticatedAtFormat"] = "Authenticated at {0} on {1}",
            ["ClockedInAtFormat"] = "Clocked in at {0}",
            ["FailedAtFormat"] = "Failed at {0} on {1}",
            ["AttemptOfFormat"] = "Attempt {0} of {1}",
            ["FinalAttemptOfFormat"] = "Final attempt ({0} of {1})",
            ["TechnicalDetails"] = "Technical details:",

            // ── ERROR MESSAGES (HTTP)
            ["ErrorMsg400"] = "There was a problem with your fingerprint scan. Please try again with a clean, dry finger.",
            ["ErrorMsg401"] = "Your account is not authorized for this terminal. Please contact your administrator.",
            ["ErrorMsg403"] = "Your fingerprint was not recognized. Please try placing another finger on the reader, or contact the front desk for assistance.",
            ["ErrorMsg404"] = "Your fingerprint was not found in the system. If you're new, please visit the front desk to register.",
            ["ErrorMsg408"] = "The server took too long to respond. Please try again in a moment.",
            ["ErrorMsg500"] = "There was a server error. Please try again. If this continues, contact technical support.",
            ["ErrorMsg502"] = "Unable to connect to the authentication server. Please try again later.",
            ["ErrorMsg503"] = "The authentication service is temporarily unavailable. Please try again in a few minutes.",
            ["ErrorMsgNoMatch"] = "Your fingerprint was not recognized. Please try placing another finger on the reader, or contact the front desk for assistance.",
            ["ErrorMsgDefault"] = "Authentication failed. Please try again or contact the front desk for assistance.",

            // ── MISC UI
            ["LiftAndReplaceFingerShort"] = "LIFT AND REPLACE YOUR FINGER",
            ["SecureKioskTerminalFooter"] = "SECURE KIOSK TERMINAL",
            ["SecureEnrollmentFooter"] = "© 2026 AldeRo BioGate Secure Enrollment",
            ["SecureEnrollmentModuleFooter"] = "AldeRo BioGate Secure Enrollment Module v3.4.2",
            ["ScannerOffline"] = "SCANNER OFFLINE",
            ["QualityScoreLabel"] = "Quality",
            ["HoldFingerVerify"] = "Hold your finger steady while we verify...",

            // ── POPUP MESSAGES
            ["PopupTitleAlreadyRunning"] = "Application Already Running",
            ["PopupTitleAppError"] = "Application Error",
            ["PopupTitleCriticalError"] = "Critical Application Error",
            ["PopupTitleRestartLoop"] = "Restart Loop Detected",
            ["PopupTitleRestartFailed"] = "Restart Failed",
            ["PopupTitleInitError"] = "Initialization Error",
            ["PopupTitleActivationError"] = "Activation Error",
            ["PopupTitleScannerError"] = "Scanner Connection Error",
            ["PopupTitleResetFailed"] = "Reset Failed",
            ["PopupTitleResetComplete"] = "Reset Complete",
            ["PopupTitleResetError"] = "Reset Error",
            ["PopupTitleAdminBlocked"] = "Admin Panel Access Blocked",
            ["PopupTitleAdminAccess"] = "Admin Panel Access",
            ["PopupTitleSessionExpired"] = "Session Expired",
            ["PopupTitleResetConfirm"] = "Reset Application Confirmation",
            ["PopupTitleUpdateConfirm"] = "Install Update",
            ["PopupTitleUpdateInstalling"] = "Updating Application",

            ["PopupAlreadyRunning"] = "AldeRo BioGate is already running.\n\nOnly one instance of this application can run at a time.\nPlease check your taskbar for the existing window.",
            ["PopupAppError"] = "An unexpected error occurred:\n\n{0}\n\nThe application will continue running, but some functionality may be impaired.\nPlease contact technical support if this problem persists.",
            ["PopupCriticalError"] = "A critical error has occurred:\n\n{0}\n\nThe application will attempt to restart automatically.\nIf this problem persists, please contact technical support.",
            ["PopupRestartLoop"] = "The application has crashed multiple times in rapid succession.\n\nAutomatic restart has been disabled to prevent an infinite restart loop.\n\nPlease contact technical support before restarting the application manually.\n\nThe application will now close.",
            ["PopupRestartFailed"] = "Failed to restart the application automatically.\n\nPlease restart the application manually.\n\nIf this problem persists, contact technical support.",
            ["PopupInitFailed"] = "Failed to initialize the application:\n\n{0}\n\nPlease contact technical support.",
            ["PopupActivationFailed"] = "Failed to display activation screen:\n\n{0}\n\nPlease contact technical support.",
            ["PopupActivationSuccessInitFailed"] = "Activation was successful, but failed to initialize the application:\n\n{0}\n\nPlease restart the application. If the problem persists, contact technical support.",
            ["PopupScannerError"] = "Failed to connect to the fingerprint scanner.\n\nPlease ensure:\n- The SecuGen scanner is plugged into a USB port\n- The device drivers are installed\n- No other application is using the scanner\n\nThe application will continue running, but fingerprint scanning will not work.",
            ["PopupServiceInitFailed"] = "Failed to initialize application services:\n\n{0}\n\nPlease contact technical support if this problem persists.",
            ["PopupResetFailed"] = "Failed to reset the application.\n\nThere was an error clearing the activation data.\nPlease try again or contact technical support.",
            ["PopupResetSuccess"] = "Application reset successfully.\n\nThe organizational ID has been erased.\nThe activation screen will now appear.",
            ["PopupResetError"] = "An error occurred while resetting the application:\n\n{0}\n\nPlease contact technical support.",
            ["PopupAdminBlocked"] = "Admin Panel access is currently blocked.\n\nReason: The scanner is paused.\n\nThis occurs when:\n• The server is not reachable, OR\n• No work schedules are available, OR\n• Current time is outside scheduled work hours\n\nThe app must remain on the startup screen until the scanner is enabled.\n\nWhat to do:\n• Wait for the server to come back online, OR\n• Wait until scheduled work hours begin\n\nThe system checks every 1 minute for schedule availability.",
            ["PopupAdminAccess"] = "You are about to access the Admin Panel.\n\nThis area is restricted to authorized administrators only.\n\nDo you want to continue?",
            ["PopupSessionExpired"] = "Your admin session has expired due to inactivity.\n\nYou will be returned to the main kiosk screen.",
            ["PopupResetConfirm"] = "Are you sure you want to reset this application?\n\nThis will:\n• Erase the organizational ID from this device\n• Return to the activation screen\n• Require you to re-enter the organizational ID\n\nNote: Existing user enrollments (fingerprints) will NOT be deleted.\n\nDo you want to continue?",
            ["PopupUpdateConfirm"] = "Install the latest application update now?\n\nThis will:\n• Download the installer from the secure update server\n• Close the kiosk application\n• Run the installer silently\n• Reopen the kiosk after the installation completes\n\nWindows may still ask for administrator approval.",
            ["PopupUpdateInstalling"] = "The update package is ready. The kiosk will close now, install the update, and reopen automatically when finished."
        };

        // ── Yiddish strings – built-in defaults, overridden from Resources/yi.json by Initialize ─────────
        private static Dictionary<string, string> YiddishStrings = new()
        {
            ["LangToggleLabel"] = "יי | EN",

            ["Ready"] = "גרייט",
            ["NotReady"] = "נישט גרייט",
            ["Paused"] = "פויזירט",
            ["ClockIn"] = "אריין שטעמפלן",
            ["ClockOut"] = "ארויס שטעמפלן",
            ["ClockInArrow"] = "▶  לייג דיין פינגער",
            ["ClockOutArrow"] = "◀  לייג דיין פינגער",
            ["TodaysScheduleChecking"] = "היינטיקע סדר: טשעקן...",
            ["TodaysSchedulePrefix"] = "היינטיקע סדר: ",
            ["FingerprintReaderConnected"] = "פינגערדרוק לייענער פארבונדן",
            ["ScannerNotConnectedBase"] = "סקאנער נישט פארבונדן - ביטע קאנטאקטיר סאפארט",
            ["SecureKioskTerminal"] = "זיכערע קיאסק טערמינאל",
            ["ModeSelectClockInOrOut"] = "מאד: קלויבט אריין אדר ארויס שטעמפלן",
            ["ModeClockIn"] = "מאד: אריין שטעמפלן",
            ["ModeClockOut"] = "מאד: ארויס שטעמפלן",
            ["Success"] = "הצלחה",
            ["Denied"] = "פארווארפן",
            ["Warning"] = "ווארענונג",
            ["PleasePlaceFingerBelow"] = "ביטע לייג דיין פינגער אויפן סקאנער...",
            ["ClockingInPlaceFinger"] = "שטעמפלט אריין — לייג דיין פינגער אויפן סקאנער אונטן",
            ["ClockingOutPlaceFinger"] = "שטעמפלט ארויס — לייג דיין פינגער אויפן סקאנער אונטן",
            ["ScheduleServerUnreachable"] = "קיין סדרים נישטא",
            ["ScheduleNoSchedules"] = "קיין סדרים נישטא",

            ["ActivateBiogate"] = "אקטיווירן ביאגייט",
            ["EnterOrgIdToBeginSetup"] = "גיט אריין אייערן ארגאניזאציאנס-אייד צו אנהייבן",
            ["VerifyAndContinue"] = "באשטעטיקן & ווייטער →",
            ["PleaseEnterValidOrgId"] = "ביטע גיט אריין א גילטיקן ארגאניזאציאנס-אייד",
            ["ActivatingKiosk"] = "אקטיווירט קיאסק...",

            ["Administration"] = "אדמיניסטראציע",
            ["AdminEnrollNewUser"] = "רעגיסטרירן נייעם באניצער",
            ["ApiConfiguration"] = "API קאנפיגוראציע",
            ["ResetApp"] = "ריסעטן אפ",
            ["ExitAdminPanel"] = "ארויסגיין פון אדמין פאנעל",
            ["AdminPrefix"] = "אדמין: ",
            ["SessionExpires"] = "סעסיע ענדיקט",
            ["StatusAuthenticated"] = "סטאטוס: אויסגעהאלטן ✓",
            ["AdminPanelAuthenticated"] = "אדמין פאנעל - אויסגעהאלטן",

            ["UserEnrollment"] = "באניצער רעגיסטראציע",
            ["EnrollDescription"] = "ביטע גיט אריין באניצער-פרטים און כאפט ביאמעטריק דאטן.",
            ["IdentityInformation"] = "אידענטיטעט אינפארמאציע",
            ["PhoneNumber"] = "טעלעפאן נומער",
            ["BiometricEnrollment"] = "ביאמעטריק רעגיסטראציע",
            ["PlaceUserFingerLine1"] = "לייג דעם באניצערס הויפט פינגער אויפן סקאנער",
            ["PlaceUserFingerLine2"] = "און דרוקט אן אנהייבן.",
            ["FingerprintCapturedSuccess"] = "פינגערדרוק כאפט מיט הצלחה!",
            ["StartCapture"] = "אנהייבן קאפטשורן",
            ["QualityNA"] = "קוואליטעט: ניט דא",
            ["ScannerReady"] = "סקאנער גרייט",
            ["PhoneInputHint"] = "גיט אריין א טעלעפאן נומער (צ.ב.: (212) 555-1234)",
            ["StepEnterPhoneNumber"] = "גיט אריין טעלעפאן נומער",
            ["StepPhoneCompleteSection1"] = "דער באניצער דארף פארענדיקן אפטייל 1.",
            ["StepPlaceFingerOnScanner"] = "לייג פינגער אויפן סקאנער",

            // ── APP UPDATE SETTINGS
            ["ApplicationUpdates"] = "אפליקאציע אפדעיטס",
            ["UpdateDescription"] = "קלעבט אריין דעם לעצטן אינסטאלער URL פון אייער קלאוד-סטארעדזש, און אינסטאלירט גלייך דעם אפדעיט.",
            ["UpdateInstallerUrl"] = "אינסטאלער URL",
            ["UpdateInstallerUrlHint"] = "ביישפיל: updates.example אדער https://updates.example/AldeRo-BioGate-Setup-latest.exe",
            ["InstallLatestUpdate"] = "אינסטאליר לעצטן אפדעיט",
            ["UpdateApp"] = "אפדעיט אפליקאציע",
            ["UpdateInstallingNow"] = "אינסטאלירט אפדעיט...",
            ["UpdateUrlInvalid"] = "ביטע גיבט אריין א גילטיגע אינסטאלער אדרעס, למשל updates.example אדער א פולן HTTPS URL.",
            ["UpdateDownloading"] = "מען לאדט אראפ דעם לעצטן אפליקאציע אפדעיט. דער קיאסק וועט זיך פארמאכן און אפדעיטן ווען דער אראפלאָד ענדיגט זיך.",
            ["UpdateFailed"] = "אפדעיט מיסלונגען: {0}",

            ["PhoneTooShort"] = "דער טעלעפאן נומער איז צו קורץ. ביטע גיט אריין מינדעסטנס 7 ציפערן.",
            ["PhoneRequiredBeforeCapture"] = "ביטע גיט אריין א טעלעפאן נומער איידער אנהייבן פינגערדרוק-קאפטשור.",
            ["PhoneInvalidRange"] = "דער טעלעפאן נומער מוז זיין צווישן 7 און 15 ציפערן. ביטע גיט אריין א גילטיקן נומער.",
            ["OrgIdNotConfigured"] = "דער ארגאניזאציאנס-אייד איז נישט קאנפיגורירט. ביטע שטעלט עס איין אין אקטיווירונג.",
            ["FingerprintScannerNotConnected"] = "דער פינגערדרוק-סקאנער איז נישט פארבונדן. ביטע קאנטראלירט דעם מיטל.",

            ["ApiConfigTitle"] = "API קאנפיגוראציע",
            ["ServerEndpoints"] = "סערווער ענדפוינטס",
            ["PrimaryServerUrl"] = "הויפט סערווער URL",
            ["EnrollmentEndpoint"] = "רעגיסטראציע ענדפוינט",
            ["ClockInEndpoint"] = "אריין שטעמפלן ענדפוינט",
            ["ClockOutEndpoint"] = "ארויס שטעמפלן ענדפוינט",
            ["TimeoutAndRetry"] = "טיימאוט & ווידערהאל",
            ["RequestTimeout"] = "באקשע טיימאוט",
            ["MaxRetryAttempts"] = "מאקסימאל ווידערהאל פרווון",
            ["TestConnection"] = "טעסטן קאנעקציע",
            ["SaveSettings"] = "ספייכערן סעטינגס",
            ["ResetToDefaults"] = "שטעלן צוריק אויף שטאנדארד",
            ["Cancel"] = "אפזאגן",
            ["Administrator"] = "אדמיניסטראטאר",

            ["Step1FirstScan"] = "שריט 1: ערשטע סקאן",
            ["CurrentFirstScan"] = "קעגנווערטיק: ערשטע סקאן",
            ["NextVerification"] = "נעקסט: באשטעטיקונג",
            ["PlaceRightIndexFinger"] = "לייג דיין רעכטן צייגפינגער",
            ["WaitingForFinger"] = "ווארטן אויפן פינגער...",
            ["EnsureFingerFlat"] = "זארגט אז דיין פינגער ליגט פלאך אויפן סקאנער",
            ["Scanning"] = "סקאנירן...",
            ["HoldFingerSteady"] = "האלט דיין פינגער שטיל אויפן סקאנער",
            ["Captured"] = "כאפט",
            ["HardwareStatus"] = "הארדוווערע סטאטוס:",
            ["Connected"] = "פארבונדן",
            ["ScanLabel1"] = "סקאן 1",
            ["ScanLabel2"] = "סקאן 2",
            ["ScanLabel3"] = "סקאן 3",
            ["ScanNof3"] = "סקאן {0} פון 3",
            ["Step2Verification"] = "שריט 2: באשטעטיקונג",
            ["VerificationActive"] = "באשטעטיקונג אקטיוו",
            ["InitialScan"] = "אנהייב סקאן",
            ["Verification"] = "באשטעטיקונג",
            ["Finalize"] = "פארענדיקן",
            ["ScanOneMoreTime"] = "סקאנירן נאך איין מאל",
            ["LiftAndReplaceFinger"] = "ביטע הייבט אויף און שטעלט אריין אייער פינגער.",
            ["Verifying"] = "באשטעטיקן...",
            ["ComparingWithFirstScan"] = "פארגלייכן מיטן ערשטן סקאן",
            ["EnrollmentSuccessful"] = "רעגיסטראציע מיט הצלחה",
            ["UniqueId"] = "יונישע אייד",
            ["TemplatesCreated"] = "טעמפלייטס דערשאפן",
            ["UserProfileSaving"] = "באניצער פראפיל ווערט אויטאמאטיש ספייכערט...",
            ["ReturningToAdmin"] = "קומט צוריק צום אדמין פאנעל.",
            ["Step1Label"] = "שריט 1",
            ["Step2Label"] = "שריט 2",
            ["Step3Label"] = "שריט 3",
            ["EnrollmentFailed"] = "רעגיסטראציע האט מיסלונגען",
            ["CouldNotCaptureTemplate"] = "האט נישט קענען כאפן א הויכקוואליטעטיקן טעמפלייט",

            ["Authenticating"] = "אויטענטיפיצירן...",
            ["ConnectingToServer"] = "קאנעקטירט צום זיכערן סערווער...",
            ["PleaseWait"] = "ביטע ווארט...",
            ["AccessGranted"] = "צוטריט דערלויבט",
            ["AuthSuccessful"] = "אויטענטיפיקאציע מיט הצלחה",
            ["Verified"] = "באשטעטיקט",
            ["ClockedInSuccessfully"] = "שטעמפלט אריין מיט הצלחה",
            ["AccessDenied"] = "צוטריט פארווארפן",
            ["NoMatch"] = "קיין שייכות נישט",
            ["FingerprintNotRecognized"] = "אייער פינגערדרוק איז נישט דערקענט. ביטע פרווט לייגן א אנדער פינגער אויפן לייענער.",
            ["NeedHelp"] = "דארפט הילף?",
            ["ContactFrontDesk"] = "קאנטאקטיר דעם פראנט דעסק",
            ["FingerprintCaptured"] = "פינגערדרוק כאפט",
            ["ProceedingToAuthenticate"] = "גייט אויטענטיפיצירן...",
            ["PleaseAnswerQuestion"] = "ביטע ענטפערט דעם פראגן:",
            ["ThisIsTakingAMoment"] = "דאס נעמט א מאמענט...",
            ["ElapsedSecondsFormat"] = "פארגאנגען: {0} סעקונדן",
            ["SendingFingerprintData"] = "שיקט פינגערדרוק דאטן...",
            ["ProcessingVerification"] = "פראצעסירט באשטעטיקונג...",
            ["WaitingForResponse"] = "ווארט אויף ענטפער...",
            ["ReceivingResult"] = "נעמט אנטקעגן רעזולטאט...",
            ["AuthComplete"] = "גרייט!",
            ["EstablishingEncryptedConn"] = "שאפט פארשליסלטע פארבינדונג",
            ["UploadingEncryptedBiometric"] = "לאדט ארויף פארשליסלטע ביאמעטריק דאטן",
            ["ServerAnalyzingFingerprint"] = "סערווער אנאליזירט פינגערדרוק",
            ["ServerPreparingResponse"] = "סערווער גרייט פאר ענטפער",
            ["ProcessingServerResponse"] = "פראצעסירט סערווער ענטפער",
            ["SecureKioskTerminalFooter2"] = "זיכערע קיאסק טערמינאל",
            ["WelcomePrefix"] = "ברוכים הבאים, ",
            ["AuthenticatedAtFormat"] = "אויטענטיפיצירט ביי {0} אויף {1}",
            ["ClockedInAtFormat"] = "שטעמפלט אריין ביי {0}",
            ["FailedAtFormat"] = "מיסלונגען ביי {0} אויף {1}",
            ["AttemptOfFormat"] = "פרווו {0} פון {1}",
            ["FinalAttemptOfFormat"] = "לעצטע פרווו ({0} פון {1})",
            ["TechnicalDetails"] = "טעכנישע פרטים:",

            ["ErrorMsg400"] = "עס איז פארגעקומען א פראבלעם מיטן פינגערדרוק. ביטע פרווט נאך מאל.",
            ["ErrorMsg401"] = "אייער חשבון איז נישט אויטאריזירט פאר דעם טערמינאל. ביטע קאנטאקטיר אייער אדמין.",
            ["ErrorMsg403"] = "אייער פינגערדרוק איז נישט דערקענט. ביטע פרווט לייגן א אנדער פינגער.",
            ["ErrorMsg404"] = "אייער פינגערדרוק איז נישט געפונען. ביטע באזוכט דעם פראנט דעסק.",
            ["ErrorMsg408"] = "דעם סערווער האט צו לאנג גענומען. ביטע פרווט נאך א מאל.",
            ["ErrorMsg500"] = "עס איז פארגעקומען א סערווער טעות. ביטע פרווט נאך מאל.",
            ["ErrorMsg502"] = "קען זיך נישט פארבינדן מיטן סערווער. ביטע פרווט שפעטער.",
            ["ErrorMsg503"] = "דער סערוויס איז זייטיק נישט פאראן. ביטע פרווט שפעטער.",
            ["ErrorMsgNoMatch"] = "אייער פינגערדרוק איז נישט דערקענט. ביטע פרווט לייגן א אנדער פינגער.",
            ["ErrorMsgDefault"] = "אויטענטיפיקאציע האט מיסלונגען. ביטע פרווט נאך מאל.",

            ["LiftAndReplaceFingerShort"] = "הייב אויף און שטעל אריין דיין פינגער",
            ["SecureKioskTerminalFooter"] = "זיכערע קיאסק טערמינאל",
            ["SecureEnrollmentFooter"] = "© 2026 AldeRo BioGate זיכערע רעגיסטראציע",
            ["SecureEnrollmentModuleFooter"] = "AldeRo BioGate זיכערע רעגיסטראציע מאדול v3.4.2",
            ["ScannerOffline"] = "סקאנער אפליין",
            ["QualityScoreLabel"] = "קוואליטעט",
            ["HoldFingerVerify"] = "האלט דיין פינגער שטיל בעת מיר באשטעטיקן...",

            ["PopupTitleAlreadyRunning"] = "אפליקאציע לויפט שוין",
            ["PopupTitleAppError"] = "אפליקאציע טעות",
            ["PopupTitleCriticalError"] = "קריטישע אפליקאציע טעות",
            ["PopupTitleRestartLoop"] = "ניי-שטארטן שלייף דערקענט",
            ["PopupTitleRestartFailed"] = "ניי-שטארטן מיסלונגען",
            ["PopupTitleInitError"] = "ינישיאליזאציע טעות",
            ["PopupTitleActivationError"] = "אקטיווירונג טעות",
            ["PopupTitleScannerError"] = "סקאנער קאנעקציע טעות",
            ["PopupTitleResetFailed"] = "ריסעט מיסלונגען",
            ["PopupTitleResetComplete"] = "ריסעט גרייט",
            ["PopupTitleResetError"] = "ריסעט טעות",
            ["PopupTitleAdminBlocked"] = "אדמין פאנעל צוגריף פארשפארט",
            ["PopupTitleAdminAccess"] = "אדמין פאנעל צוגריף",
            ["PopupTitleSessionExpired"] = "סעסיע פארפאלן",
            ["PopupTitleResetConfirm"] = "ריסעט אפליקאציע באשטעטיקונג",
            ["PopupTitleUpdateConfirm"] = "אינסטאליר אפדעיט",
            ["PopupTitleUpdateInstalling"] = "אפליקאציע ווערט אפדעיטעד",

            ["PopupAlreadyRunning"] = "AldeRo BioGate לויפט שוין.\n\nנאר איין אינסטאנץ פון דעם פראגראם קאן לויפן אויף א מאל.\nביטע קוקט אין אייערן טאסקבאר פאר דעם עקזיסטירנדן פענצטער.",
            ["PopupAppError"] = "עס איז פארגעקומען אן אומגעריכטע טעות:\n\n{0}\n\nדי אפליקאציע וועט ווייטערלויפן, אבער עטלעכע פונקציעס קענען אנגעשאפן ווערן.\nביטע קאנטאקטיר טעכנישן סאפארט אויב דאס גייט ווייטער.",
            ["PopupCriticalError"] = "עס איז פארגעקומען א קריטישע טעות:\n\n{0}\n\nדי אפליקאציע וועט פרווון זיך אטאמאטיש ניי צו שטארטן.\nאויב דאס גייט ווייטער, ביטע קאנטאקטיר טעכנישן סאפארט.",
            ["PopupRestartLoop"] = "די אפליקאציע האט זיך א פאר מאל הינטערנאנד אפגעשטורצט.\n\nאטאמאטישן ניי-שטארטן איז אפגעשטעלט צו פארמיידן א אומענדלעכן שלייף.\n\nביטע קאנטאקטיר טעכנישן סאפארט פאר ביז מאנועל ניי-שטארטן.\n\nדי אפליקאציע וועט איצט פארמאכן.",
            ["PopupRestartFailed"] = "מיסלונגען אטאמאטיש ניי צו שטארטן.\n\nביטע שטארט די אפליקאציע מאנועל ניי.\n\nאויב דאס גייט ווייטער, קאנטאקטיר טעכנישן סאפארט.",
            ["PopupInitFailed"] = "מיסלונגען ינישיאליזירן די אפליקאציע:\n\n{0}\n\nביטע קאנטאקטיר טעכנישן סאפארט.",
            ["PopupActivationFailed"] = "מיסלונגען ווייזן דעם אקטיווירונג-בילד:\n\n{0}\n\nביטע קאנטאקטיר טעכנישן סאפארט.",
            ["PopupActivationSuccessInitFailed"] = "אקטיווירונג איז מיט הצלחה, אבער מיסלונגען ינישיאליזירן:\n\n{0}\n\nביטע שטארט ניי. אויב דאס גייט ווייטער, קאנטאקטיר טעכנישן סאפארט.",
            ["PopupScannerError"] = "מיסלונגען פארבינדן מיטן פינגערדרוק סקאנער.\n\nביטע זארגט:\n- דעם SecuGen סקאנער איז פארבונדן צו א USB פארט\n- דיווייס דריווערס זיינען אינסטאלירט\n- קיין אנדער אפליקאציע נוצט נישט דעם סקאנער\n\nדי אפליקאציע לויפט ווייטער, אבער פינגערדרוק סקאנירן וועט נישט ארבעטן.",
            ["PopupServiceInitFailed"] = "מיסלונגען ינישיאליזירן אפליקאציע סערוויסעס:\n\n{0}\n\nביטע קאנטאקטיר טעכנישן סאפארט אויב דאס גייט ווייטער.",
            ["PopupResetFailed"] = "מיסלונגען ריסעטן די אפליקאציע.\n\nעס איז פארגעקומען א טעות ביים ויסמעקן די אקטיווירונג-דאטן.\nביטע פרווט נאכאמאל אדר קאנטאקטיר טעכנישן סאפארט.",
            ["PopupResetSuccess"] = "אפליקאציע ריסעט מיט הצלחה.\n\nדאס ארגאניזאציאנס-אייד איז אויסגעמעקט.\nדעם אקטיווירונג-בילד וועט איצט אויפטרעטן.",
            ["PopupResetError"] = "עס איז פארגעקומען א טעות ביים ריסעטן:\n\n{0}\n\nביטע קאנטאקטיר טעכנישן סאפארט.",
            ["PopupAdminBlocked"] = "אדמין פאנעל צוגריף איז פארשפארט.\n\nסיבה: דאס סקאנירן איז פויזירט.\n\nדאס פאסירט ווען:\n• דעם סערווער איז נישט דערגרייכבאר, אדר\n• עס זיינען נישטא קיין ארבעטס-סדרים, אדר\n• איצטיקע צייט איז אויסער פארשריבענע ארבעטסשעות\n\nדי אפ מוז בלייבן אויפן שטארטבילד ביז דאס סקאנירן ווערט אנגעשאלט.\n\nוואס צו טאן:\n• ווארט ביז דעם סערווער קומט צוריק, אדר\n• ווארט ביז פארשריבענע ארבעטסשעות הייבן אן\n\nדאס סיסטעם טשעקט יעדע 1 מינוט פאר סדר-פארפיגבארקייט.",
            ["PopupAdminAccess"] = "איר גייט צוגרייפן צום אדמין פאנעל.\n\nדאס גביט איז נאר פאר אויטאריזירטע אדמינסטראטארן.\n\nווילט איר ווייטערגיין?",
            ["PopupSessionExpired"] = "אייערע אדמין סעסיע האט זיך פארלאזט ווייל פון אינאקטיוויטעט.\n\nאיר וועט צוריקגעשיקט ווערן צום הויפט קיאסק-בילד.",
            ["PopupResetConfirm"] = "זייט איר זיכער אז איר ווילט ריסעטן די אפליקאציע?\n\nדאס וועט:\n• ויסמעקן דאס ארגאניזאציאנס-אייד פון דעם מיטל\n• צוריקקומען צום אקטיווירונג-בילד\n• בעדארפן ווידער אריינגעבן דאס ארגאניזאציאנס-אייד\n\nהערה: עקזיסטירנדע באניצער-רעגיסטראציעס (פינגערדרוקן) וועלן נישט אויסגעמעקט ווערן.\n\nווילט איר ווייטערגיין?",
            ["PopupUpdateConfirm"] = "ווילט איר יעצט אינסטאלירן דעם לעצטן אפליקאציע אפדעיט?\n\nדאס וועט:\n• אראפלאדן דעם אינסטאלער פון דעם זיכערן אפדעיט סערווער\n• פארמאכן דעם קיאסק\n• לויפן דעם אינסטאלער שטילערהייט\n• נאכאמאל עפענען דעם קיאסק ווען די אינסטאלירונג ענדיגט זיך\n\nWindows קען נאך אלץ בעטן אדמיניסטראטאר באשטעטיגונג.",
            ["PopupUpdateInstalling"] = "דער אפדעיט פעקעדזש איז גרייט. דער קיאסק וועט זיך יעצט פארמאכן, אינסטאלירן דעם אפדעיט, און זיך נאכאמאל עפענען ווען עס ענדיגט זיך."
        };
    }
}
