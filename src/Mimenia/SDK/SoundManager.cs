using UnityEngine;

namespace Mimenia.SDK
{
    /// <summary>
    /// Sound effects and music switches, kept in PlayerPrefs "sfx" and "music" (on by default).
    /// </summary>
    public static class SoundManager
    {
        private const string SfxKey = "sfx";
        private const string MusicKey = "music";

        public static bool sfx => IsOn(SfxKey);

        public static bool music => IsOn(MusicKey);

        public static void ToggleSound(bool _on)
        {
            PlayerPrefs.SetInt(SfxKey, _on ? 1 : 0);
        }

        public static void ToggleMusic(bool _on)
        {
            PlayerPrefs.SetInt(MusicKey, _on ? 1 : 0);
        }

        private static bool IsOn(string _key)
        {
            return !PlayerPrefs.HasKey(_key) || PlayerPrefs.GetInt(_key) != 0;
        }
    }
}
