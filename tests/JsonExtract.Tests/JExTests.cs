/*
 * Drives the JEx converter the way the runtime would, by invoking its assembly entry point, and
 * captures what it prints by swapping Console.Out. The tests check the usage text, the class files
 * generated from one sample JSON, the printed exception for a missing input, and the refusal of a
 * class name that climbs out of the output directory. xunit builds a new instance for each test,
 * so each test gets its own temp directory, which Dispose deletes recursively afterwards.
 */
using System;
using System.IO;
using Xunit;

namespace JsonExtract.Tests
{
    /// <summary>
    /// Runs the program's own Main as the runtime does; the tests that capture Console stay in this
    /// one class, since xunit runs classes in parallel.
    /// </summary>
    public class JExTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("jex").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        private static string RunMain(params string[] args)
        {
            // The real writer is kept so the finally block can restore it even when Main throws;
            // otherwise later tests would print into this test's StringWriter.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            // Main's single string[] parameter must be wrapped in an object[], or Invoke would
            // treat the strings themselves as the argument list.
            try { typeof(JEx).Assembly.EntryPoint.Invoke(null, new object[] { args }); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        [Fact]
        public void OtherArgumentCountPrintsUsage()
        {
            // Two arguments is a count the program does not accept, so only the usage text is
            // expected.
            string output = RunMain("only", "two");

            Assert.Contains("JEx [JsonPath] [OutputDir] [ClassName]", output);
            Assert.Contains("JsonPath      Path to the Json object on disk.", output);
            Assert.Contains("OutputDir     Directory where the classes will be created in.", output);
            Assert.Contains("ClassName     Name of the main class.", output);
        }

        [Fact]
        public void ThreeArgumentsWriteOneClassFilePerObject()
        {
            string jsonPath = Path.Combine(_dir, "in.json");
            string outDir = Path.Combine(_dir, "out");
            File.WriteAllText(jsonPath, "{\"name\":\"Ada\",\"age\":36,\"height\":1.65,\"active\":true,\"born\":\"1815-12-10T00:00:00\"," +
                "\"address\":{\"city\":\"London\"},\"phones\":[{\"number\":\"123\"}],\"tags\":[1,\"a\"],\"notes\":[],\"spouse\":null," +
                "\"grid\":[[1,2]],\"work\":{\"address\":{\"zip\":\"N1\"}}}");

            Assert.StartsWith("Conversion done.", RunMain(jsonPath, outDir, "Person"));

            // Integers map to long, decimals to float, an ISO timestamp string to DateTime, and a
            // nested object to its own class. An array of objects becomes a class array, a mixed
            // array becomes string[], and an array of arrays becomes a jagged array. An empty
            // array or a null gives an ExtractError comment line instead of a property.
            Assert.Equal(new[] {
                "public class jx_Person", "{",
                "public string jx_name { get; set; }",
                "public long jx_age { get; set; }",
                "public float jx_height { get; set; }",
                "public bool jx_active { get; set; }",
                "public DateTime jx_born { get; set; }",
                "public jx_address jx_address { get; set; }",
                "public jx_phones[] jx_phones { get; set; }",
                "public string[] jx_tags { get; set; }",
                "// ExtractError: Type 'Array' for object 'notes' was not found. { get; set; }",
                "// ExtractError: Type 'Null' for object 'spouse' was not found. { get; set; }",
                "public long[][] jx_grid { get; set; }",
                "public jx_work jx_work { get; set; }",
                "}" }, File.ReadAllLines(Path.Combine(outDir, "jx_Person.cs")));
            Assert.Equal(new[] { "public class jx_address", "{", "public string jx_city { get; set; }", "}" },
                File.ReadAllLines(Path.Combine(outDir, "jx_address.cs")));
            Assert.Equal(new[] { "public class jx_phones", "{", "public string jx_number { get; set; }", "}" },
                File.ReadAllLines(Path.Combine(outDir, "jx_phones.cs")));
            // A second object named address gets the suffix 2, so its file does not overwrite
            // jx_address.cs.
            Assert.Equal(new[] { "public class jx_work", "{", "public jx_address2 jx_address { get; set; }", "}" },
                File.ReadAllLines(Path.Combine(outDir, "jx_work.cs")));
            Assert.Equal(new[] { "public class jx_address2", "{", "public string jx_zip { get; set; }", "}" },
                File.ReadAllLines(Path.Combine(outDir, "jx_address2.cs")));
        }

        [Fact]
        public void MissingJsonFilePrintsTheException()
        {
            // Main must catch and print the exception; if it threw, Invoke would rethrow it and
            // the test would fail.
            string output = RunMain(Path.Combine(_dir, "missing.json"), Path.Combine(_dir, "out"), "Person");

            Assert.Contains("FileNotFoundException", output);
            Assert.DoesNotContain("Conversion done.", output);
        }

        [Fact]
        public void ClassNameLeavingTheOutputDirIsRefused()
        {
            string jsonPath = Path.Combine(_dir, "in.json");
            File.WriteAllText(jsonPath, "{\"a\":1}");

            // Extract is called directly because here it throws. With the jx_ prefix the name
            // resolves from out to out/jx_a/../../evil.cs, which is x/evil.cs, outside the output
            // directory.
            Assert.Throws<InvalidDataException>(() => new JEx().Extract(jsonPath, Path.Combine(_dir, "x", "out"), "a/../../evil"));
            // Confirms the refusal happens before anything is written at that escaped path.
            Assert.False(File.Exists(Path.Combine(_dir, "x", "evil.cs")));
        }
    }
}
