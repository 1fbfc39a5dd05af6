using UnityEngine;

/// <summary>
/// Leaves a mark when the OS warns of low memory, so that the next run can tell that the last one
/// was probably ended for running out of memory. The mark is read and cleared on first use.
/// </summary>
public static class DeathMarker
{
    private const string MarkerKey = "DeathMarker::LowMemory";

    public static bool WasOOM { get; private set; }

    static DeathMarker()
    {
        WasOOM = PlayerPrefs.GetInt(MarkerKey, 0) == 1;
        PlayerPrefs.SetInt(MarkerKey, 0);
        Application.lowMemory += () =>
        {
            PlayerPrefs.SetInt(MarkerKey, 1);
            PlayerPrefs.Save();
        };
    }
}
