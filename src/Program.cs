/********************************************************************
	purpose:	Start of the program: runs the command line and gives its result
*********************************************************************/

static class Program
{
    static int Main(string[] args)
    {
        // Dispose closes the database
        using (CaCommandProcessor processor = new CaCommandProcessor())
        {
            processor.ProcessCommandLine(args);
            // The exit code is 0 only when an operation ran. Usage errors, a missing Presets
            // folder and a database that cannot be read all give 1.
            return processor.IsComplete() == true ? 0 : 1;
        }
    } // Main
}
