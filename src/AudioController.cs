using Mimenia.SDK;

/// <summary>
/// Plays named sound effects while SoundManager.sfx is on. The engine here has no audio output, so
/// playing a sound means handing it over as LastPlayed.
/// </summary>
public static class AudioController
{
    /// <summary>
    /// The name of the last sound played; null until one is.
    /// </summary>
    public static string LastPlayed { get; private set; }

    public static void Play(string _sound)
    {
        if (SoundManager.sfx && !string.IsNullOrEmpty(_sound))
        {
            LastPlayed = _sound;
        }
    }
}
