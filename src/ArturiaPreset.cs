/// <summary>
/// One preset row from the database, held in the processor's table under the preset file path used
/// by the scans.
/// </summary>
class ArturiaPreset
{
    public ArturiaPreset(string keyId, string name, string filePath, bool favourite, bool hideInBrowser, string instrument)
    {
        m_KeyId = keyId;
        m_Name = name;
        m_FilePath = filePath;
        m_Favourite = favourite;
        m_HideInBrowser = hideInBrowser;
        m_Instrument = instrument;
    }

    /// <summary>
    /// Stored as given. No lookup goes through this value.
    /// </summary>
    public string m_KeyId;        // KeyId in the database
    public string m_Name;         // Preset name
    public string m_FilePath;     // Path to the preset file
    public bool m_Favourite;      // Favourite flag
    public bool m_HideInBrowser;  // HideInBrowser flag
    public string m_Instrument;   // Instrument
};
