/*
 * Drives CaCommandProcessor end to end as xUnit tests: each test builds a new Arturia folder with
 * a shell script, runs a command line with the console redirected into a string, and checks the
 * printed lines, the loaded rows, IsComplete and the files left on disk. The failure tests check
 * that bad usage, a missing Presets folder and a missing database each stop before a run
 * completes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// One class, so the tests that read the process-wide console run one at a time
public class CaCommandProcessorTests
{
    // A fresh copy of the stand-in Arturia folder
    static string MakeFolder()
    {
        string repo = AppContext.BaseDirectory;
        // Walks up from the test binaries' folder until a parent holds the stubs folder.
        while (Directory.Exists(Path.Combine(repo, "stubs")) == false)
        {
            repo = Path.GetDirectoryName(repo);
        }
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        // WaitForExit makes sure the folder is fully built before the test uses it; each call
        // makes a new random folder, so tests share no files.
        Process.Start("bash", new[] { Path.Combine(repo, "stubs", "make-arturia-folder.sh"), folder }).WaitForExit();
        return folder;
    }

    // Runs the command line as Main does and returns what it printed, one entry a line
    static string[] Run(CaCommandProcessor processor, params string[] args)
    {
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        try
        {
            processor.ProcessCommandLine(args);
        }
        finally
        {
            // The finally puts the old writer back even when ProcessCommandLine throws.
            Console.SetOut(console);
        }
        // Splitting on both '\r' and '\n' leaves empty entries between Windows line ends; the
        // tests only search or filter lines, so those do no harm.
        return output.ToString().Split('\r', '\n');
    }

    static string[] Run(params string[] args)
    {
        using (CaCommandProcessor processor = new CaCommandProcessor())
        {
            string[] lines = Run(processor, args);
            // Every test using this overload expects a full run.
            Assert.True(processor.IsComplete());
            return lines;
        }
    }

    static string Preset(string folder, string file)
    {
        return Path.Combine(folder, "Presets", file);
    }

    static string[] Reported(string folder, string[] lines)
    {
        // Keeps listed paths and Deleted lines, sorted, so comparisons do not depend on the order
        // the folders were scanned.
        return lines.Where(line => line.StartsWith(folder) || line.StartsWith("Deleted ")).OrderBy(line => line).ToArray();
    }

    [Theory]
    [InlineData("")]
    [InlineData("-v sideways")]
    [InlineData("duplicates -f")]
    public void BadCommandLinePrintsUsage(string commandLine)
    {
        using (CaCommandProcessor processor = new CaCommandProcessor())
        {
            // The empty line splits to no arguments, leaving command null; "sideways" is an
            // unknown word; in "duplicates -f" the -f has no value. Each prints usage first and
            // never completes.
            Assert.StartsWith("Usage: Presets", Run(processor, commandLine.Split(' ', StringSplitOptions.RemoveEmptyEntries))[0]);
            Assert.False(processor.IsComplete());
        }
    }

    [Fact]
    public void FolderWithoutPresetsIsReported()
    {
        // An empty folder with no Presets subfolder fails the folder check before the database is
        // touched.
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        using (CaCommandProcessor processor = new CaCommandProcessor())
        {
            Assert.Contains("No Presets folder in " + folder, Run(processor, "-f", folder, "duplicates"));
            Assert.False(processor.IsComplete());
        }
    }

    [Fact]
    public void MissingDatabaseIsReportedAndNotCreated()
    {
        string folder = MakeFolder();
        string dbFile = Preset(folder, "db.db3");
        File.Delete(dbFile);
        using (CaCommandProcessor processor = new CaCommandProcessor())
        {
            Assert.Contains(Run(processor, "-f", folder, "duplicates"), line => line.StartsWith("Cannot read the database " + dbFile));
            Assert.False(processor.IsComplete());
        }
        // The read-only open must not have created the file.
        Assert.False(File.Exists(dbFile));
    }

    [Fact]
    public void DatabaseRowsAreLoadedUnderTheirFilePath()
    {
        string folder = MakeFolder();
        using (CaCommandProcessor processor = new CaCommandProcessor())
        {
            Run(processor, "-f", folder, "unfavourites");
            // A row is found by its full FilePath even when it names a user preset under tmp; its
            // flags come from the integer columns.
            ArturiaPreset copy = processor.GetPresetFromDB(Preset(folder, "tmp/Deep Bass.prst"));
            Assert.Equal("Deep Bass", copy.m_Name);
            Assert.Equal("SynthOne", copy.m_Instrument);
            Assert.False(copy.m_Favourite);
            Assert.True(copy.m_HideInBrowser);
            // A file with no row gives null here and, through IsPresetFavourite, -1.
            Assert.Null(processor.GetPresetFromDB(Preset(folder, "SynthOne/Factory/Keys/Stray.prst")));
            Assert.Equal(1, processor.IsPresetFavourite(Preset(folder, "SynthOne/Factory/Bass/Sub Bass.prst")));
            Assert.Equal(0, processor.IsPresetFavourite(Preset(folder, "SynthOne/Factory/Bass/Deep Bass.prst")));
            Assert.Equal(-1, processor.IsPresetFavourite(Preset(folder, "SynthOne/Factory/Keys/Stray.prst")));
        }
    }

    [Fact]
    public void DuplicatesReportsOnlyTheRepeatedFactoryPreset()
    {
        string folder = MakeFolder();
        // The trailing separator checks that -f strips it, since the expected paths are built
        // without one.
        string[] lines = Run("-f", folder + Path.DirectorySeparatorChar, "duplicates");
        Assert.Equal(new[] { Preset(folder, "SynthOne/Factory/Bass/Deep Bass.prst") }, Reported(folder, lines));
        // Only one factory preset is repeated by a user preset; the counts are factory 5, user 4,
        // tutorial 1.
        Assert.Contains("Factory presets: 5, user presets: 4, tutorial presets: 1, duplicates found: 1", lines);
    }

    [Fact]
    public void UnfavouritesReportsOnlyFactoryPresetsWithRows()
    {
        string folder = MakeFolder();
        string[] expected = { Preset(folder, "SynthOne/Factory/Bass/Deep Bass.prst"),
            Preset(folder, "SynthOne/Factory/Keys/Soft/Warm Keys.prst"), Preset(folder, "SynthTwo/Factory/Leads/Pads/Glass Pad.prst") };
        // Stray.prst, which has no row, is not among the three reported.
        Assert.Equal(expected, Reported(folder, Run("-f", folder, "unfavourites")));
    }

    [Fact]
    public void ChangesDeleteExactlyTheFilesReported()
    {
        string folder = MakeFolder();
        string[] before = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
        // The command is given in capitals, so this also relies on StringIs matching it regardless
        // of case.
        string[] lines = Run("-c", "-f", folder, "UNFAVOURITES");
        // Deleted files are found by comparing the file lists before and after, then formatted
        // like the program's own Deleted lines.
        string[] deleted = before.Except(Directory.GetFiles(folder, "*", SearchOption.AllDirectories)).Select(file => "Deleted " + file).ToArray();
        Assert.Equal(3, deleted.Length);
        Assert.Equal(deleted.OrderBy(line => line), Reported(folder, lines));
        Assert.Contains("Factory presets: 5, user presets: 4, tutorial presets: 1, unfavourites deleted: 3", lines);
    }

    [Fact]
    public void VerboseMarksFavourites()
    {
        string folder = MakeFolder();
        string[] lines = Run("-v", "-f", folder, "duplicates");
        // Verbose output names each scanned file, adding FAVOURITE only for favourites.
        Assert.Contains("Scanning presetFile Sub Bass.prst, FAVOURITE", lines);
        Assert.Contains("Scanning presetFile Deep Bass.prst", lines);
    }
}
