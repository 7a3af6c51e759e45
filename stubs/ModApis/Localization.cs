// Stand-in for the localization mod's API (not served by any registry here): per-mod localizers
// that read a JSON file of locale -> key -> text and look keys up by the current locale, falling
// back to English and then to the key itself.
using System.Text.Json;
using ModSettingsMenu.Api;

namespace RomesteadLocalizationAPI.Api
{
    public static class RomesteadLocalization
    {
        public const string DefaultLocale = "en";

        private static readonly Dictionary<string, RomesteadLocalizer> Localizers = new();
        private static string _currentLocale = DefaultLocale;

        /// <summary>The game's language; changing it asks the settings menu to refresh.</summary>
        public static string CurrentLocale
        {
            get => _currentLocale;
            set
            {
                var locale = string.IsNullOrWhiteSpace(value) ? DefaultLocale : value;
                if (locale == _currentLocale)
                    return;
                _currentLocale = locale;
                ModSettingsRegistry.RequestRefresh();
            }
        }

        public static RomesteadLocalizer For(string modId)
        {
            if (!Localizers.TryGetValue(modId, out var localizer))
                Localizers[modId] = localizer = new RomesteadLocalizer();
            return localizer;
        }
    }

    public sealed class RomesteadLocalizer
    {
        private readonly Dictionary<string, Dictionary<string, string>> _texts = new(StringComparer.OrdinalIgnoreCase);

        internal RomesteadLocalizer()
        {
        }

        public string CurrentLocale => RomesteadLocalization.CurrentLocale;

        /// <summary>Reads {"locale": {"key": "text"}}; keys of a later file replace earlier ones.</summary>
        public void RegisterJson(string path)
        {
            var locales = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path));
            foreach (var (locale, texts) in locales)
            {
                if (!_texts.TryGetValue(locale, out var known))
                    _texts[locale] = known = new Dictionary<string, string>();
                foreach (var (key, text) in texts)
                    known[key] = text;
            }
        }

        public string Text(string key)
        {
            if (_texts.TryGetValue(CurrentLocale, out var texts) && texts.TryGetValue(key, out var text))
                return text;
            return _texts.TryGetValue(RomesteadLocalization.DefaultLocale, out var english) && english.TryGetValue(key, out text)
                ? text
                : key;
        }
    }
}
