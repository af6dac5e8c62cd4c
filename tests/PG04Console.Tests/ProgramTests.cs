/*
 * Tests run the console program end to end. run swaps Console.Out for a StringWriter and calls the
 * assembly entry point with the given arguments. It then restores the console and parses
 * everything printed as a single JSON object. Most tests start from the sample feeder.pgl and
 * change it by plain string replacement of attribute text. writeSchema saves the result to a temp
 * file, and the test checks result_code with the keys under calc_data, validation_errors,
 * success_data or error_data.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

// Main, Console и PGApp.currentPGInstance общие для всего процесса
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PG04Console.Tests
{
    /// <summary>
    /// Runs the program through its entry point, as a user would start it, and reads the one JSON
    /// object it prints.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// The sample is resolved against the test binaries' directory, so feeder.pgl must be
        /// copied to the build output.
        /// </summary>
        static readonly string samplePath = Path.Combine(AppContext.BaseDirectory, "feeder.pgl");

        /// <summary>
        /// Public and static because RulesTests builds its schemas from the same sample.
        /// </summary>
        public static string sampleText()
        {
            return File.ReadAllText(samplePath);
        }

        public static string writeSchema(string text)
        {
            // GetTempFileName creates an empty file with a unique name, so tests do not overwrite
            // each other's schemas.
            string fileName = Path.GetTempFileName();
            File.WriteAllText(fileName, text);
            return fileName;
        }

        static JObject run(params string[] args)
        {
            TextWriter stdout = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Main is static, so the target is null, and args is wrapped as the single
                // string[] parameter. An exception thrown by Main arrives wrapped by Invoke, and
                // finally still restores the console.
                typeof(PGApp).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(stdout);
            }
            // Parsing fails if the program prints anything besides one JSON object.
            return JObject.Parse(output.ToString());
        }

        [Fact]
        public void sampleComputesLinesAndLoads()
        {
            JObject res = run(samplePath);

            // 100 is the success code, and the other tests compare against it.
            Assert.Equal(100, (int)res["result_code"]);
            JObject powergrid = (JObject)res["calc_data"]["powergrid"];
            // The program emits loadsCount as a string, so it is compared as text.
            Assert.Equal("3", (string)powergrid["loadsCount"]);
            JObject lines = (JObject)res["calc_data"]["lines"];
            Assert.Equal(new[] { "L1", "L2", "L3" }, lines.Properties().Select(p => p.Name));
            foreach (JProperty line in lines.Properties())
                Assert.Equal(new[] { "0", "1", "2", "3" }, ((JObject)line.Value).Properties().Select(p => p.Name));
            for (int i = 0; i < 3; i++)
                Assert.Equal(double.Parse((string)powergrid["sourceAmperage" + Phase.getPhaseName(i)]), (double)lines["L1"][i.ToString()]["amperage"], 3);
            JObject loads = (JObject)res["calc_data"]["loads"];
            Assert.Equal(new[] { "H1", "H2", "H3" }, loads.Properties().Select(p => p.Name));
            foreach (JProperty load in loads.Properties())
                Assert.InRange((double)load.Value["voltage"], 150, 229.999);
            // success_data echoes the schema text, so the last load's id must appear in it.
            Assert.Contains("id=\"H3\"", (string)res["success_data"]["pg_schema"]);
        }

        [Fact]
        public void resistiveLoadAndUnnamedFeederCompute()
        {
            // cos(fi) = 1 у первой нагрузки, у сети нет имени
            string text = sampleText().Replace("cosfi=\"0.95\"", "cosfi=\"1\"").Replace("name=\"Sample feeder\" ", "");

            // Both the cosfi of 1 and the missing name attribute must still give a full
            // computation.
            JObject res = run(writeSchema(text));

            Assert.Equal(100, (int)res["result_code"]);
            Assert.InRange((double)res["calc_data"]["loads"]["H1"]["voltage"], 150, 229.999);
            Assert.Contains("id=\"H3\"", (string)res["success_data"]["pg_schema"]);
        }

        [Fact]
        public void invalidValuesGive204KeyedAsCheckData()
        {
            // Three kinds of bad value: non-numeric text, an empty string and a non-numeric
            // grid-level attribute.
            string text = sampleText().Replace("length=\"80\"", "length=\"abc\"")
                .Replace("power=\"5\"", "power=\"\"").Replace("totalDays=\"30\"", "totalDays=\"x\"");

            JObject res = run(writeSchema(text));

            Assert.Equal(204, (int)res["result_code"]);
            JObject errors = (JObject)res["validation_errors"];
            // An element's errors sit under one composite key joined with "~", while powergrid
            // errors are keyed by attribute name alone.
            Assert.Equal("1~1~2", ((JObject)errors["lines"]).Properties().Single().Name);
            Assert.NotEmpty(errors["lines"]["1~1~2"]["length"]);
            Assert.Equal("2~3~Lesnaya 3", ((JObject)errors["loads"]).Properties().Single().Name);
            Assert.NotEmpty(errors["loads"]["2~3~Lesnaya 3"]["power"]);
            Assert.Equal("totalDays", ((JObject)errors["powergrid"]).Properties().Single().Name);
        }

        [Fact]
        public void absentAttributesGive204NamingThem()
        {
            // The attributes are removed entirely rather than blanked, and must still be reported
            // by name.
            string text = sampleText().Replace("length=\"80\" ", "").Replace("totalDays=\"30\"", "");

            JObject res = run(writeSchema(text));

            Assert.Equal(204, (int)res["result_code"]);
            Assert.NotEmpty(res["validation_errors"]["lines"]["1~1~2"]["length"]);
            Assert.NotEmpty(res["validation_errors"]["powergrid"]["totalDays"]);
        }

        [Fact]
        public void fractionalSourceVoltageComputes()
        {
            JObject res = run(writeSchema(sampleText().Replace("voltageA=\"230\"", "voltageA=\"230.5\"")));

            Assert.Equal(100, (int)res["result_code"]);
            // If phases B and C stay at 230, (230.5 + 230 + 230) / 3 = 230.1667, which prints as
            // "230.167".
            Assert.Equal("230.167", (string)res["calc_data"]["powergrid"]["averageSourceVoltage"]);
        }

        [Fact]
        public void badCallsAreRefused()
        {
            string notXml = writeSchema("not a schema");

            // Running with no arguments is refused with 201.
            Assert.Equal(201, (int)run()["result_code"]);
            JObject twoArgs = run(notXml, notXml);
            Assert.Equal(201, (int)twoArgs["result_code"]);
            // With two arguments the extra one is echoed under key "1", as a bare file name
            // without its directory.
            Assert.Equal(Path.GetFileName(notXml), (string)twoArgs["error_data"]["args"]["1"]);
            // A path that does not exist gives 202, and an existing file that is not a schema
            // gives 203.
            Assert.Equal(202, (int)run(notXml + ".missing")["result_code"]);
            Assert.Equal(203, (int)run(notXml)["result_code"]);
        }

        [Fact]
        public void schemaWithoutLoadsGives205()
        {
            // Every line holding a PGLoad element is dropped, so the schema keeps its lines but
            // has no loads.
            string text = string.Join("\n", sampleText().Split('\n').Where(l => !l.Contains("<PGLoad ")));

            JObject res = run(writeSchema(text));

            Assert.Equal(205, (int)res["result_code"]);
            Assert.False(string.IsNullOrEmpty((string)res["error_details"]));
            Assert.Contains("id=\"L1\"", (string)res["error_data"]["pg_schema"]);
        }
    }
}
