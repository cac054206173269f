/*
 * Runs the extractor from the command line: exactly three arguments go, in order, to JEx.Extract
 * as JSON path, output directory and main class name, any exception is printed rather than thrown,
 * and any other argument count shows the usage help.
 */
using System;

namespace JsonExtract
{
    internal class Program
    {
        /// <summary>
        /// Command line interface for the utilization of the 'JsonExtract.JEx' library.
        /// </summary>
        static void Main(string[] args)
        {
            // Check for the correct number of parameters.
            if(args.Length == 3)
            {
                // Errors such as a missing JSON file, input that is not a JSON object, or a class
                // name resolving outside the output directory are printed here.
                try
                {
                    JEx jEx = new JEx();
                    jEx.Extract(args[0], args[1], args[2]);
                    Console.WriteLine("Conversion done.");
                    Console.WriteLine();
                }
                catch(Exception ex) { Console.Write(ex.ToString()); }
            }
            else
                ShowHelp();
        }

        #region Methods

        private static void ShowHelp()
        {
            Console.WriteLine();
            Console.WriteLine("JEx version 1.0");
            Console.WriteLine();
            Console.WriteLine("Extracts the structure of a JSON object into C# classes.");
            Console.WriteLine();
            // The bracketed names give the positional order that Main passes to Extract.
            Console.WriteLine("JEx [JsonPath] [OutputDir] [ClassName]");
            Console.WriteLine();
            Console.WriteLine("  JsonPath      Path to the Json object on disk.");
            Console.WriteLine("  OutputDir     Directory where the classes will be created in.");
            Console.WriteLine("  ClassName     Name of the main class.");
            Console.WriteLine();
        }

        #endregion
    }
}
