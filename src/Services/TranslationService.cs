using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace NorviVik.Services
{
    /// <summary>
    /// Translation service for converting Yiddish text to English.
    /// Uses the Google Translate API for Yiddish-to-English translation.
    ///
    /// This service implements graceful fallback: if the translation API
    /// is unavailable or returns an error, the original text (Yiddish)
    /// is returned unchanged so the kiosk still operates normally.
    ///
    /// Key constraints:
    /// - Must not block the UI thread (all methods are async)
    /// - Graceful fallback: translation errors never prevent the kiosk from operating
    /// </summary>
    public class TranslationService : IDisposable
    {
        /// <summary>
        /// Owned by this instance and released in Dispose. The three-second Timeout covers the
        /// whole request, including reading the body.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly LoggerService _logger;

        // Language codes used with the Google Translate API
        private const string SOURCE_LANGUAGE = "yi";  // Yiddish
        private const string TARGET_LANGUAGE = "en";  // English

        // Timeout for the translation API call (short — operators are waiting)
        private const int TRANSLATION_TIMEOUT_SECONDS = 3;

        // Cache of translated strings so we don't call the API repeatedly
        // for the same Yiddish text within a session
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> _translationCache;

        public TranslationService()
        {
            _logger = LoggerService.Instance;
            _translationCache = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();

            // Create HTTP client with timeout configured for kiosk UX
            _httpClient = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(TRANSLATION_TIMEOUT_SECONDS)
            };
        }

        /// <summary>
        /// Checks whether a string contains Yiddish (Hebrew script) characters.
        /// Yiddish uses the Hebrew alphabet (U+0590 – U+05FF).
        /// This is used to decide whether translation is needed at all.
        /// </summary>
        /// <param name="text">The text to check</param>
        /// <returns>True if the text contains Yiddish/Hebrew characters</returns>
        public static bool ContainsYiddish(string text)
        {
            // Null, empty or whitespace text is never treated as Yiddish. The range test runs on
            // UTF-16 chars, and the whole Hebrew block lies in the BMP, so no surrogate pairs are
            // involved.
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            // Hebrew Unicode block: U+0590 to U+05FF
            // This covers Yiddish which is written in the Hebrew alphabet
            return text.Any(c => c >= '\u0590' && c <= '\u05FF');
        }

        /// <summary>
        /// Translates Yiddish text to English using the Google Translate API.
        ///
        /// If the text does not contain Yiddish characters, the original text
        /// is returned unchanged (no API call is made).
        ///
        /// If the API call fails (network error, timeout, service unavailable),
        /// the original text is returned unchanged (graceful fallback).
        ///
        /// HTML tags are stripped before translation; the translation is returned as plain text.
        /// </summary>
        /// <param name="text">Yiddish text to translate to English</param>
        /// <returns>English translation, or original text if translation fails or is not needed</returns>
        public async Task<string> TranslateToEnglishAsync(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                // Null becomes an empty string; whitespace-only text comes back unchanged.
                return text ?? string.Empty;
            }

            // Only translate if the text contains Yiddish/Hebrew characters
            if (!ContainsYiddish(text))
            {
                return text;
            }

            // Check cache first to avoid repeated API calls for the same text
            if (_translationCache.TryGetValue(text, out string? cachedTranslation))
            {
                // The cache key is the original text with its markup, so inputs that differ only
                // in tags are cached and translated separately.
                await _logger.DebugAsync("TranslationService", "Returning cached translation");
                return cachedTranslation;
            }

            // HttpClient reports its timeout as TaskCanceledException. Every failure, including
            // unexpected JSON shapes, ends at the fallback and returns the original text without
            // caching it.
            try
            {
                await _logger.InfoAsync("TranslationService", "Yiddish text detected, translating to English...");

                // Extract plain text content from the text
                string textToTranslate = StripHtmlTags(text);

                // Hebrew found only inside tags or attributes disappears here. The original text
                // is returned and nothing is cached.
                if (!ContainsYiddish(textToTranslate))
                {
                    // After stripping HTML, no Yiddish remains — return original text
                    return text;
                }

                // The result is plain text, so any markup in the input is lost from the
                // translation.
                string translatedText = await CallTranslationApiAsync(textToTranslate);

                // An empty translation is not cached and falls through to the fallback, so the
                // same text is requested again next time. If two calls race on the same text, both
                // call the API and TryAdd keeps the first result.
                if (!string.IsNullOrWhiteSpace(translatedText))
                {
                    // Cache the result for this session
                    _translationCache.TryAdd(text, translatedText);

                    await _logger.InfoAsync("TranslationService",
                        $"Translated Yiddish to English: \"{textToTranslate}\" -> \"{translatedText}\"");

                    return translatedText;
                }
            }
            catch (TaskCanceledException)
            {
                // Translation timed out — return original text gracefully
                await _logger.WarningAsync("TranslationService",
                    "Translation API timed out, returning original text");
            }
            catch (HttpRequestException httpEx)
            {
                // Network or server error — return original text gracefully
                await _logger.ErrorAsync("TranslationService",
                    "Network error during translation, returning original text", httpEx);
            }
            catch (Exception ex)
            {
                // Unexpected error — return original text gracefully
                await _logger.ErrorAsync("TranslationService",
                    "Translation failed, returning original text", ex);
            }

            // Fallback: return original text unchanged
            return text;
        }

        /// <summary>
        /// Calls the Google Translate API to translate from Yiddish to English.
        ///
        /// Uses the Google Translate HTTP API (translate.googleapis.com) without authentication.
        /// </summary>
        private async Task<string> CallTranslationApiAsync(string text)
        {
            // URL-encode the text for the query parameter
            string encodedText = Uri.EscapeDataString(text);

            // Build the API URL using GET request
            // Example: https://translate.googleapis.com/translate_a/single?client=gtx&sl=yi&tl=en&dt=t&q=TEXT
            string url = $"https://translate.googleapis.com/translate_a/single?client=gtx&sl={SOURCE_LANGUAGE}&tl={TARGET_LANGUAGE}&dt=t&q={encodedText}";

            // A non-success status throws HttpRequestException, which the caller turns into the
            // fallback.
            HttpResponseMessage response = await _httpClient.GetAsync(url);
            response.EnsureSuccessStatusCode();

            string responseBody = await response.Content.ReadAsStringAsync();

            // The Google Translate API returns a nested JSON array format:
            // [[["translated text","original text",null,null,N]], null, "yi"]
            // Parse it to extract just the translated text
            using var jsonDoc = JsonDocument.Parse(responseBody);
            // GetArrayLength and indexing throw InvalidOperationException when the JSON is not the
            // expected nested arrays; the caller's general catch handles that.
            JsonElement root = jsonDoc.RootElement;

            var translationBuilder = new StringBuilder();

            // Root is an array: [translationSegments, ...]
            if (root.GetArrayLength() > 0)
            {
                JsonElement segments = root[0];

                // Each segment is: ["translated text", "source text", ...]
                for (int i = 0; i < segments.GetArrayLength(); i++)
                {
                    JsonElement segment = segments[i];
                    // Segments are joined in order with no separator. A JSON null in the first
                    // slot yields null and is skipped.
                    string? segmentText = segment[0].GetString();

                    if (!string.IsNullOrEmpty(segmentText))
                    {
                        translationBuilder.Append(segmentText);
                    }
                }
            }

            return translationBuilder.ToString();
        }

        /// <summary>
        /// Strips HTML tags from a string to get plain text for translation.
        /// </summary>
        private static string StripHtmlTags(string html)
        {
            // <br> becomes a space before the general tag removal; otherwise the words on either
            // side of a line break would be joined together.
            string plainText = System.Text.RegularExpressions.Regex.Replace(
                html,
                "<br\\s*/?>", // Replace <br> with a space
                " ",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // A lone '<' with no closing '>' is left in place, and entities such as &amp; are not
            // decoded.
            plainText = System.Text.RegularExpressions.Regex.Replace(plainText, "<[^>]+>", ""); // Remove remaining tags

            // Collapse whitespace
            plainText = System.Text.RegularExpressions.Regex.Replace(plainText, "\\s+", " ");

            return plainText.Trim();
        }

        /// <summary>
        /// Disposes the HttpClient. Should be called when the service is no longer needed.
        /// </summary>
        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}
