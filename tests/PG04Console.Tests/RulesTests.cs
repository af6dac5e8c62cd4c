using System;
using System.Collections.Generic;
using System.Xml;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace PG04Console.Tests
{
    /// <summary>
    /// Rules the jobs rest on, through the classes as Program joins them.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void setParamValConvertsByDeclaredType()
        {
            PGLoad load = new PGLoad(new Dictionary<string, string> { { "power", "2.5" }, { "phase", "1" }, { "node", "7" } });

            Assert.Equal(2.5, load.getParamValues()["power"]);
            Assert.Equal(1, load.getParamValues()["phase"]);
            Assert.Equal("7", load.getParamValues()["node"]);
            Assert.Throws<FormatException>(() => load.setParamVal("phase", "one", "PGLoad"));
            Assert.Throws<Exception>(() => load.setParamVal("length", "1", "PGLoad"));
        }

        [Fact]
        public void loadFromFileKeepsCurrentInstanceWhenFileIsBad()
        {
            string text = ProgramTests.sampleText();
            string truncated = ProgramTests.writeSchema(text.Substring(0, text.IndexOf("<PGLoad ")));
            PowerGrid current = new PowerGrid();
            PGApp.currentPGInstance = current;

            Assert.ThrowsAny<XmlException>(() => current.loadFromFile(truncated));
            Assert.Same(current, PGApp.currentPGInstance);
            Assert.Empty(current.getLines());
        }

        static Vector<double> sourceAmperage(string text)
        {
            PGApp.currentPGInstance.loadFromFile(ProgramTests.writeSchema(text));
            MathPG04 pg = new MathPG04(PGApp.currentPGInstance, InputedLoadType.averageLoad);
            return pg.getLinesFullAmperage().SubVector(0, 3);
        }

        [Fact]
        public void totalChangesApplyBeforeCurrents()
        {
            string sample = ProgramTests.sampleText();
            // нагрузки удвоены и Kzap = 0.3 заданы у каждой нагрузки, общие множители нейтральны
            string own = sample.Replace("power=\"4\"", "power=\"8\"").Replace("power=\"6\"", "power=\"12\"")
                .Replace("power=\"5\"", "power=\"10\"").Replace("Kzap=\"0.5\"", "Kzap=\"0.3\"")
                .Replace("Kzap=\"0.4\"", "Kzap=\"0.3\"").Replace("Kzap=\"0.6\"", "Kzap=\"0.3\"");
            string total = sample.Replace("totalLoadChange=\"1\" totalKzapChange=\"0\"", "totalLoadChange=\"2\" totalKzapChange=\"0.3\"");

            Vector<double> unchanged = sourceAmperage(sample);
            Vector<double> expected = sourceAmperage(own);
            Vector<double> actual = sourceAmperage(total);

            foreach (PGLoad load in PGApp.currentPGInstance.getLoads())
                Assert.Equal(0.3, load.getParamVal("Kzap", 0.0));
            Assert.True((expected - actual).AbsoluteMaximum() < 1e-9);
            Assert.True((unchanged - actual).AbsoluteMaximum() > 1);
        }

        [Fact]
        public void nodesCollectionStartsAtSourceWithoutRepeats()
        {
            PowerGrid grid = new PowerGrid();
            grid.addElem(new PGLine(new Dictionary<string, string> { { "startNode", "5" }, { "finishNode", "7" } }));
            grid.addElem(new PGLine(new Dictionary<string, string> { { "startNode", "0" }, { "finishNode", "5" } }));
            grid.addElem(new PGLine(new Dictionary<string, string> { { "startNode", "5" }, { "finishNode", "9" } }));

            Assert.Equal(new List<string> { "0", "5", "7", "9" }, new MathPG04(grid).getNodesCollection());
        }
    }
}
