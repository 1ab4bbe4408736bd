using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

/********************************************************************
	purpose:	Manager all the supported command operations
*********************************************************************/

partial class CaCommandProcessor : IDisposable
{
    /// <summary>
    /// Handed out by Get(). Get() returns null until this is assigned.
    /// </summary>
    private static CaCommandProcessor m_Current = null;
    /// <summary>
    /// Cycles 0, 1, 2, 3 and back to 0. Each value selects how many dots the status line shows.
    /// </summary>
    public int m_StatusUpdateStage;
    /// <summary>
    /// Time of the last status write. Writes closer together than half a second are dropped.
    /// </summary>
    public DateTime m_LastStatusUpdate;
    bool m_Complete;
    bool m_Verbose;
    bool m_FileChanges;
    string m_FolderName;

    /// <summary>
    /// Keyed by preset file path. The scans look files up with the exact path strings that
    /// Directory.GetFiles returns.
    /// </summary>
    private readonly Dictionary<string, ArturiaPreset> m_Presets;   // List of presets from the sqllite database
    int m_NumPresetFiles;
    int m_NumUserPresets;
    int m_NumTutorialPresets;

    unsafe sqlite3 *m_db;           // Sqllite database pointer

    /// <summary>
    /// Nulls the field after closing. A second call then does nothing, so Dispose can run more
    /// than once.
    /// </summary>
    private unsafe void CloseDatabase()
    {
        if (m_db != null)
        {
            SqliteCS_API.sqlite3_close(m_db);
            m_db = null;
        }
    }

    public bool StringIs(string text, string other)
    {
        // Case-insensitive comparison under the current culture. Two strings that differ only in
        // case give true.
        return String.Compare(text, other, true) == 0;
    }

    public bool StringEndsWith(string text, string endsWith)
    {
        return text.EndsWith(endsWith, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Only the last segment after a directory separator counts. "User", "tmp" and "FactoryEdit", in any
    /// case, are rejected and every other name is accepted. For example, "...\Presets\User" gives
    /// false.
    /// </summary>
    public bool IsValidPresetFolder(string folder)
    {
        // Get the folder name
        int lastSep = folder.LastIndexOf(Path.DirectorySeparatorChar);
        string folderName;
        if (lastSep >= 0)
        {
            folderName = folder.Substring(lastSep + 1);
        }
        else
        {
            folderName = folder;
        }

        // Check for those that should be skipped
        if (String.Compare(folderName, "User", true) != 0)
        {
            if (String.Compare(folderName, "tmp", true) != 0)
            {
                if (String.Compare(folderName, "FactoryEdit", true) != 0)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public void UpdateOperationStatus()
    {
        DateTime now = DateTime.Now;
        // Rate limit of half a second. While m_LastStatusUpdate still holds its default value, the
        // first call always writes.
        if ((now - m_LastStatusUpdate).TotalSeconds > 0.5)
        {
            m_LastStatusUpdate = now;
            // Every text is 11 characters ending in a carriage return, so the next write
            // overwrites the line in place. This default covers stage 0.
            string pStr = "Working    \r";
            switch (m_StatusUpdateStage)
            {
                case 1:
                    pStr = "Working .  \r";
                    break;
                case 2:
                    pStr = "Working .. \r";
                    break;
                case 3:
                    pStr = "Working ...\r";
                    break;
            }
            m_StatusUpdateStage++;
            if (m_StatusUpdateStage == 4)
            {
                m_StatusUpdateStage = 0;
            }
            Console.Write(pStr);
        }
    }

    public void ClearOperationStatus()
    {
        // Eleven spaces, the same width as the status texts, so no dots are left behind.
        Console.Write("           \r");
    }

    public ArturiaPreset GetPresetFromDB(string fileName)
    {
        if (m_Presets.ContainsKey(fileName) == true)
        {
            return m_Presets[fileName];
        }
        return null;
    }

    public bool CheckFolder()
    {
        // Use the default folder if none is set
        if (m_FolderName == null || m_FolderName.Length == 0)
        {
            // m_FolderName keeps the root folder. Only its Presets subfolder has to exist for the
            // check to pass.
            m_FolderName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + "Arturia";
        }

        // Verify the folder exists
        if (Directory.Exists(m_FolderName + Path.DirectorySeparatorChar + "Presets") == true)
        {
            return true;
        }

        // Folder is not valid
        return false;
    } // CheckFolder

    /// <summary>
    /// For example, "a\b\c.x" gives "c.x". A trailing separator gives an empty string, and a path
    /// without a separator comes back unchanged.
    /// </summary>
    public string GetFileName(string fileName)
    {
        int lastSep = fileName.LastIndexOf(Path.DirectorySeparatorChar);
        if (lastSep >= 0)
        {
            return fileName.Substring(lastSep + 1);
        }
        return fileName;
    }

    public void ScanForUserPresets(string folder, List<string> userPresets)
    {
        // Scan the User folders under each sub folder
        string[] subFolders = Directory.GetDirectories(folder);
        for (int i = 0; i < subFolders.Length; i++)
        {
            // Get the user folder path
            string userFolder = subFolders[i] + Path.DirectorySeparatorChar + "User";    // User folder is a special case

            // Verify it exists
            if (Directory.Exists(userFolder) == true)
            {
                // Get the folders within the User folder
                string[] userSubFolders = Directory.GetDirectories(userFolder);
                for (int j = 0; j < userSubFolders.Length; j++)
                {
                    // For each presetFile in the folder
                    string[] presetFiles = Directory.GetFiles(userSubFolders[j], "*.*");
                    for (int k = 0; k < presetFiles.Length; k++)
                    {
                        string presetFile = presetFiles[k];

                        // Dots are drawn only when verbose is off, so they never mix with the
                        // per-file lines.
                        if (!m_Verbose)
                        {
                            UpdateOperationStatus();
                        }

                        // Check it's in the database
                        if (m_Presets.ContainsKey(presetFile) == true)
                        {
                            userPresets.Add(presetFile);
                            if (m_Verbose == true)
                            {
                                Console.WriteLine("Found user presetFile " + presetFile);
                            }
                        }
                    }
                }
            }
        }

    } // ScanForUserPresets

    /// <summary>
    /// Children are scanned before the folder's own files. Children named User or Tutorials are
    /// skipped at every depth, but the starting folder itself is always scanned. numPresets counts
    /// every file found in the table, not just duplicates, and must point to a valid int.
    /// </summary>
    public unsafe void ScanForPresetDuplicates(string folder, List<string> userPresets, List<string> duplicates, int* numPresets)
    {
        // Do any child folders first
        string[] subFolders = Directory.GetDirectories(folder);
        for (int i = 0; i < subFolders.Length; i++)
        {
            // Ignore User and Tutorials (special case)
            string f = subFolders[i];
            int lastSep = f.LastIndexOf(Path.DirectorySeparatorChar);
            string folderName;
            if (lastSep >= 0)
            {
                folderName = f.Substring(lastSep + 1);
            }
            else
            {
                folderName = f;
            }
            if (String.Compare(folderName, "User", true) != 0)
            {
                if (String.Compare(folderName, "Tutorials", true) != 0)
                {
                    ScanForPresetDuplicates(f, userPresets, duplicates, numPresets);
                }
            }
        }

        // For each presetFile
        bool factoryPrinted = false;
        string[] presetFiles = Directory.GetFiles(folder, "*.*");
        for (int i = 0; i < presetFiles.Length; i++)
        {
            string presetFile = presetFiles[i];

            if (!m_Verbose)
            {
                UpdateOperationStatus();
            }

            // Check it's in the database
            if (m_Presets.ContainsKey(presetFile) == true)
            {
                // Get the fileName
                int lastSep = presetFile.LastIndexOf(Path.DirectorySeparatorChar);
                string presetFileName;
                if (lastSep >= 0)
                {
                    presetFileName = presetFile.Substring(lastSep + 1);
                }
                else
                {
                    presetFileName = presetFile;
                }

                // The folder header is printed at most once per folder, and only when that folder
                // holds at least one preset from the table.
                if (factoryPrinted == false)
                {
                    // Output the path
                    factoryPrinted = true;
                    if (m_Verbose == true)
                    {
                        Console.WriteLine("Scanning factory folder " + folder);
                    }
                }
                if (m_Verbose == true)
                {
                    string favText = "";
                    if (IsPresetFavourite(presetFile) == 1)
                    {
                        favText = ", FAVOURITE";
                    }
                    Console.WriteLine("Scanning presetFile " + presetFileName + favText);
                }

                // Find the presetFile name
                ArturiaPreset pFactory = GetPresetFromDB(presetFile);
                if (pFactory != null)
                {
                    // Check that the user presetFile name and instrument doesn't already exist in the user collection
                    foreach (string userPresetFile in userPresets)
                    {
                        // Get the preset object from the database
                        ArturiaPreset pUser = GetPresetFromDB(userPresetFile);
                        if (pUser != null)
                        {
                            // Got both presetFiles from the database,next get the presetFile name
                            lastSep = userPresetFile.LastIndexOf(Path.DirectorySeparatorChar);
                            string userPresetFileName;
                            if (lastSep >= 0)
                            {
                                userPresetFileName = userPresetFile.Substring(lastSep + 1);
                            }
                            else
                            {
                                userPresetFileName = userPresetFile;
                            }

                            // Next compare the text in name within the prst file
                            if (pFactory.m_Name.Equals(pUser.m_Name) == true &&
                                    pFactory.m_Instrument.Equals(pUser.m_Instrument) == true)
                            {
                                // That is more than enough we can now make sure the names don't conflict
                                if (presetFileName.Equals(userPresetFileName) == true)
                                {
                                    // Found a match
                                    duplicates.Add(presetFile);
                                    // Stops at the first match, so each factory file is added at
                                    // most once.
                                    break;
                                }
                            }
                        }
                    }
                }

                // Update progress indication
                (*numPresets)++;
            }
        }

    } // ScanForPresetDuplicates

    /// <summary>
    /// Unlike the other scans, this one descends into every subfolder, User and Tutorials included.
    /// It also adds files whether or not they are in the database.
    /// </summary>
    public void ScanForPresets(string folder, List<string> ignorePresets, List<string> outputList)
    {
        // First get an array of all the sub folders
        string[] subFolders = Directory.GetDirectories(folder);
        for (int i = 0; i < subFolders.Length; i++)
        {
            // Scan it for presets
            ScanForPresets(subFolders[i], ignorePresets, outputList);
        }

        // Next get array of files in that directory
        string[] presetFiles = Directory.GetFiles(folder, "*.*");
        for (int i = 0; i < presetFiles.Length; i++)
        {
            string presetFile = presetFiles[i];
            bool ignore = false;

            // Update progress indication
            UpdateOperationStatus();

            // Check it isn't in the ignore list
            if (ignorePresets != null)
            {
                int lastSep = presetFile.LastIndexOf(Path.DirectorySeparatorChar);
                string presetFileName;
                if (lastSep >= 0)
                {
                    presetFileName = presetFile.Substring(lastSep + 1);
                }
                else
                {
                    presetFileName = presetFile;
                }

                // Check list of ignore presets
                foreach (string ignorePresetFile in ignorePresets)
                {
                    // Find the presetFile name
                    int lastSep2 = ignorePresetFile.LastIndexOf(Path.DirectorySeparatorChar);
                    string ignorePresetFileName;
                    if (lastSep2 >= 0)
                    {
                        ignorePresetFileName = ignorePresetFile.Substring(lastSep2 + 1);
                    }
                    else
                    {
                        ignorePresetFileName = ignorePresetFile;
                    }

                    // Compare it for equally, if they are they match
                    if (presetFileName.Equals(ignorePresetFileName) == true)
                    {
                        // They match so skip this one
                        ignore = true;
                        break;
                    }
                }
            }

            // If we got here add it to the output list
            if (!ignore)
            {
                outputList.Add(presetFile);
            }
        }

    } // ScanForPresets

    /// <summary>
    /// Walks the tree the same way as ScanForPresetDuplicates. Children named User or Tutorials are
    /// skipped, but the starting folder is always scanned.
    /// </summary>
    public unsafe void ScanForUnfavourites(string folder, List<string> unfavoured, int* numPresets)
    {
        // Do any child folders first
        string[] subFolders = Directory.GetDirectories(folder);
        for (int i = 0; i < subFolders.Length; i++)
        {
            // Ignore User and Tutorials (special case)
            string f = subFolders[i];
            int lastSep = f.LastIndexOf(Path.DirectorySeparatorChar);
            string folderName;
            if (lastSep >= 0)
            {
                folderName = f.Substring(lastSep + 1);
            }
            else
            {
                folderName = f;
            }
            if (String.Compare(folderName, "User", true) != 0)
            {
                if (String.Compare(folderName, "Tutorials", true) != 0)
                {
                    ScanForUnfavourites(f, unfavoured, numPresets);
                }
            }
        }

        // For each presetFile
        bool factoryPrinted = false;
        string[] presetFiles = Directory.GetFiles(folder, "*.*");
        for (int i = 0; i < presetFiles.Length; i++)
        {
            string presetFile = presetFiles[i];

            // If verbose is off do status updates
            if (!m_Verbose)
            {
                UpdateOperationStatus();
            }

            // Check it's in the database
            if (m_Presets.ContainsKey(presetFile) == true)
            {
                // Get the fileName
                int lastSep = presetFile.LastIndexOf(Path.DirectorySeparatorChar);
                string presetFileName;
                if (lastSep >= 0)
                {
                    presetFileName = presetFile.Substring(lastSep + 1);
                }
                else
                {
                    presetFileName = presetFile;
                }

                // Check whether it's a favourite
                int isFavourite = IsPresetFavourite(presetFile);

                // If this is the first, print the folder name
                if (factoryPrinted == false)
                {
                    // Output the path
                    factoryPrinted = true;
                    if (m_Verbose == true)
                    {
                        Console.WriteLine("Scanning factory folder " + folder);
                    }
                }
                if (m_Verbose == true)
                {
                    string favText = "";
                    if (isFavourite == 1)
                    {
                        favText = ", FAVOURITE";
                    }
                    Console.WriteLine("Scanning presetFile " + presetFileName + favText);
                }

                // If it's not favourited add it to the unfavoured list
                if (isFavourite == 0)
                {
                    unfavoured.Add(presetFile);
                }

                // Update progress indication
                (*numPresets)++;
            }
        }

    } // ScanForUnfavourites

    public bool IsComplete()
    {
        return m_Complete;
    }

    public bool PresetExistsInDB(string fileName)
    {
        return m_Presets.ContainsKey(fileName);
    }

    /// <summary>
    /// Returns null when no instance has been stored.
    /// </summary>
    public static CaCommandProcessor Get()
    {
        return m_Current;
    }

    /// <summary>
    /// The database is closed only when disposing is true, which is the case on the path through
    /// Dispose().
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            CloseDatabase();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
