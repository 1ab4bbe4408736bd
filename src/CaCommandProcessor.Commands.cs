/*
 * Parses the command line into options and one command, checks the Arturia folder, loads the
 * Presets table of Presets/db.db3 into m_Presets keyed by file path, then runs one of two scans
 * over the instrument folders and lists or deletes the presets it finds. ProcessCommandLine keeps
 * the order: options, folder check, LoadDatabase, then RunOperation, and any failure before
 * RunOperation returns early. m_FolderName, set here, is the base of every path built later.
 * m_Complete is set only at the end of RunOperation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

/********************************************************************
	purpose:	Command line, database loading and the two operations
*********************************************************************/

partial class CaCommandProcessor
{
    public CaCommandProcessor()
    {
        m_Presets = new Dictionary<string, ArturiaPreset>();
        m_Current = this;
    }

    public void ProcessCommandLine(string[] args)
    {
        // Read the options and the command
        string command = null;
        bool usage = false;
        // The loop also stops at the first argument it cannot place, so "-v sideways" gives usage;
        // a final "-f" has no value to take and falls to the else branch, as in "duplicates -f".
        for (int i = 0; i < args.Length && usage == false; i++)
        {
            if (StringIs(args[i], "-v") == true)
            {
                m_Verbose = true;
            }
            else if (StringIs(args[i], "-c") == true)
            {
                m_FileChanges = true;
            }
            else if (StringIs(args[i], "-f") == true && i + 1 < args.Length)
            {
                // The database holds full paths, so make it absolute without a trailing separator
                m_FolderName = Path.GetFullPath(args[++i]);
                // Example: "/tmp/x/" stays "/tmp/x/" after GetFullPath and is cut to "/tmp/x"
                // here, so the paths built below from the folder and a separator have no doubled
                // separator.
                if (StringEndsWith(m_FolderName, Path.DirectorySeparatorChar.ToString()) == true)
                {
                    m_FolderName = m_FolderName.Substring(0, m_FolderName.Length - 1);
                }
            }
            else if (StringIs(args[i], "duplicates") == true || StringIs(args[i], "unfavourites") == true)
            {
                // A later command word replaces an earlier one; the text is kept as typed and
                // compared again with StringIs when the operation is chosen.
                command = args[i];
            }
            else
            {
                usage = true;
            }
        }
        // Also reached when only options were given, since command then stays null.
        if (usage == true || command == null)
        {
            Console.WriteLine("Usage: Presets [-v] [-c] [-f <Arturia folder>] duplicates|unfavourites");
            Console.WriteLine("  -v            list every preset scanned");
            Console.WriteLine("  -c            delete the presets found");
            Console.WriteLine("  -f <folder>   the Arturia folder (default: ProgramData\\Arturia)");
            Console.WriteLine("  duplicates    find factory presets that a user preset repeats");
            Console.WriteLine("  unfavourites  find factory presets that are not favourites");
            return;
        }

        // Check the folder
        if (CheckFolder() == false)
        {
            Console.WriteLine("No Presets folder in " + m_FolderName);
            return;
        }

        // Load the database, then run the command
        if (LoadDatabase() == true)
        {
            // True picks the duplicates scan; any other command reaching here is unfavourites,
            // because only those two words are ever stored in command.
            RunOperation(StringIs(command, "duplicates"));
        }
    } // ProcessCommandLine

    private unsafe bool LoadDatabase()
    {
        // Open the database read-only, so that a missing one is not created
        string dbFile = m_FolderName + Path.DirectorySeparatorChar + "Presets" + Path.DirectorySeparatorChar + "db.db3";
        sqlite3 *db;
        // With SQLITE_OPEN_READONLY SQLite fails on a missing file instead of creating it, and it
        // still hands back a handle on most failures, which is why the error text below is read
        // from m_db.
        int result = SqliteCS_API.sqlite3_open_v2(dbFile, &db, SqliteCS_API.SQLITE_OPEN_READONLY, null);
        m_db = db;

        // Prepare the query of every preset
        sqlite3_stmt *stmt = null;
        if (result == SqliteCS_API.SQLITE_OK)
        {
            // The length -1 makes SQLite read the SQL up to its terminator; the column order here
            // is the order the row loop reads, 0 to 5.
            result = SqliteCS_API.sqlite3_prepare_v2(m_db, "SELECT KeyId, Name, FilePath, Favourite, HideInBrowser, Instrument FROM Presets", -1, &stmt, null);
        }
        if (result != SqliteCS_API.SQLITE_OK)
        {
            Console.WriteLine("Cannot read the database " + dbFile + ": " + Marshal.PtrToStringUTF8((IntPtr)SqliteCS_API.sqlite3_errmsg(m_db)));
            return false;
        }

        // One preset a row, under its file path
        while (SqliteCS_API.sqlite3_step(stmt) == SqliteCS_API.SQLITE_ROW)
        {
            // Favourite and HideInBrowser are read as integers, any non-zero value counting as
            // true. The loop ends at the first step that yields no row.
            ArturiaPreset preset = new ArturiaPreset(ColumnText(stmt, 0), ColumnText(stmt, 1), ColumnText(stmt, 2),
                SqliteCS_API.sqlite3_column_int(stmt, 3) != 0, SqliteCS_API.sqlite3_column_int(stmt, 4) != 0, ColumnText(stmt, 5));
            // The indexer, unlike Add, does not throw on a repeated path: a later row with the
            // same FilePath replaces the earlier one.
            m_Presets[preset.m_FilePath] = preset;
        }
        // Finalizing frees the statement only; the database handle stays open in m_db.
        SqliteCS_API.sqlite3_finalize(stmt);
        return true;
    } // LoadDatabase

    private unsafe string ColumnText(sqlite3_stmt *stmt, int column)
    {
        // The pointer is only good until the next step, so the text is copied into a managed
        // string now; a NULL column gives a null pointer and so a null string.
        return Marshal.PtrToStringUTF8((IntPtr)SqliteCS_API.sqlite3_column_text(stmt, column));
    }

    /// <summary>
    /// 1 when the file's row is a favourite, 0 when it is not, -1 when the file has no row.
    /// </summary>
    public int IsPresetFavourite(string presetFile)
    {
        ArturiaPreset preset = GetPresetFromDB(presetFile);
        if (preset == null)
        {
            return -1;
        }
        return preset.m_Favourite == true ? 1 : 0;
    }

    private unsafe void RunOperation(bool duplicates)
    {
        string presetsFolder = m_FolderName + Path.DirectorySeparatorChar + "Presets";
        List<string> userPresets = new List<string>();
        List<string> found = new List<string>();
        List<string> tutorialPresets = new List<string>();
        // numPresets is passed by address so the scan methods can add to it; its final value is
        // reported as the factory preset count.
        int numPresets = 0;

        // Collect the user presets
        ScanForUserPresets(presetsFolder, userPresets);

        // Scan each instrument folder, and count its tutorials, which the scans skip
        string[] subFolders = Directory.GetDirectories(presetsFolder);
        for (int i = 0; i < subFolders.Length; i++)
        {
            // Only folders that pass IsValidPresetFolder are scanned, and only those have their
            // Tutorials counted.
            if (IsValidPresetFolder(subFolders[i]) == true)
            {
                if (duplicates == true)
                {
                    ScanForPresetDuplicates(subFolders[i], userPresets, found, &numPresets);
                }
                else
                {
                    ScanForUnfavourites(subFolders[i], found, &numPresets);
                }
                string tutorials = subFolders[i] + Path.DirectorySeparatorChar + "Tutorials";
                if (Directory.Exists(tutorials) == true)
                {
                    // A null second argument and a fresh list: the tutorial files are gathered
                    // only so their number can be reported.
                    ScanForPresets(tutorials, null, tutorialPresets);
                }
            }
        }
        ClearOperationStatus();
        m_NumPresetFiles = numPresets;
        m_NumUserPresets = userPresets.Count;
        m_NumTutorialPresets = tutorialPresets.Count;

        // Report each preset found, deleting it when file changes are on
        foreach (string presetFile in found)
        {
            // Files are deleted only after every scan has finished, so no scan meets a file
            // removed mid-run. A File.Delete that throws ends the run here, leaving m_Complete
            // false.
            if (m_FileChanges == true)
            {
                File.Delete(presetFile);
                Console.WriteLine("Deleted " + presetFile);
            }
            else
            {
                Console.WriteLine(presetFile);
            }
        }
        Console.WriteLine("Factory presets: " + m_NumPresetFiles + ", user presets: " + m_NumUserPresets +
            ", tutorial presets: " + m_NumTutorialPresets + ", " + (duplicates == true ? "duplicates" : "unfavourites") +
            (m_FileChanges == true ? " deleted: " : " found: ") + found.Count);
        // Set only here, so Main returns 0 only after a full run; usage, folder and database
        // failures all return before this line.
        m_Complete = true;
    } // RunOperation
}
