// Stand-in for Unity's Localization package: the game's selected locale and its change.
using System;

namespace UnityEngine.Localization {
    public struct LocaleIdentifier {
        public LocaleIdentifier(string code) {
            Code = code;
        }

        public string Code { get; }
    }

    public class Locale : ScriptableObject {
        public LocaleIdentifier Identifier { get; private set; }

        public static Locale CreateLocale(string code) {
            return new Locale { Identifier = new LocaleIdentifier(code), name = code };
        }
    }
}

namespace UnityEngine.Localization.Settings {
    public static class LocalizationSettings {
        private static Locale _selected;

        public static event Action<Locale> SelectedLocaleChanged;

        public static Locale SelectedLocale {
            get { return _selected; }
            set {
                if (_selected == value) return;
                _selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }
    }
}
