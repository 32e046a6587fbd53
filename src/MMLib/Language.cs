namespace MMLib
{
    /// <summary>
    /// Stored in PlayerPrefs as its int value, so the order is fixed.
    /// </summary>
    public enum Language
    {
        Chinese,
        English,
    }
}
