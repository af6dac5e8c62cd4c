/*
 * Tests check the element classes, PowerGrid loading, MathPG04 results and DebugHelper printing by
 * calling them directly. Several tests load schemas into the shared PGApp.currentPGInstance, which
 * then holds whatever schema was loaded last. sourceAmperage loads a schema into that instance and
 * computes with InputedLoadType.averageLoad. It returns the first three entries of the line full
 * amperage vector.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MathNet.Numerics.LinearAlgebra;
using Xunit;
using Complex = System.Numerics.Complex;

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
            // The dictionary constructor converts each value by the type declared for its name:
            // power becomes 2.5 as double, phase becomes 1 as int, and node stays the string "7".
            PGLoad load = new PGLoad(new Dictionary<string, string> { { "power", "2.5" }, { "phase", "1" }, { "node", "7" } });

            Assert.Equal(2.5, load.getParamValues()["power"]);
            Assert.Equal(1, load.getParamValues()["phase"]);
            Assert.Equal("7", load.getParamValues()["node"]);
            // A declared int that fails to parse surfaces as FormatException.
            Assert.Throws<FormatException>(() => load.setParamVal("phase", "one", "PGLoad"));
            // A name not declared for PGLoad gives a plain Exception, and Assert.Throws demands
            // that exact type.
            Assert.Throws<Exception>(() => load.setParamVal("length", "1", "PGLoad"));
            // getAllParamNames must return the declared keys in the same order.
            Assert.Equal(PGLoad._paramTypes.Keys, PGElement.getAllParamNames("PGLoad"));
        }

        [Fact]
        public void loadFromFileKeepsCurrentInstanceWhenFileIsBad()
        {
            string text = ProgramTests.sampleText();
            // The sample is cut just before the first load, which leaves the XML unclosed.
            string truncated = ProgramTests.writeSchema(text.Substring(0, text.IndexOf("<PGLoad ")));
            PowerGrid current = new PowerGrid();
            PGApp.currentPGInstance = current;

            Assert.ThrowsAny<XmlException>(() => current.loadFromFile(truncated));
            // A failed load must leave the same instance in place with no lines added.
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
            // Global multipliers of 2 for power and 0.3 for Kzap must give the same currents as
            // setting those values on each load.
            string total = sample.Replace("totalLoadChange=\"1\" totalKzapChange=\"0\"", "totalLoadChange=\"2\" totalKzapChange=\"0.3\"");

            Vector<double> unchanged = sourceAmperage(sample);
            Vector<double> expected = sourceAmperage(own);
            Vector<double> actual = sourceAmperage(total);

            foreach (PGLoad load in PGApp.currentPGInstance.getLoads())
                Assert.Equal(0.3, load.getParamVal("Kzap", 0.0));
            Assert.True((expected - actual).AbsoluteMaximum() < 1e-9);
            // The changed currents must also differ from the untouched sample by more than 1, or
            // the comparison above would prove nothing.
            Assert.True((unchanged - actual).AbsoluteMaximum() > 1);
        }

        [Fact]
        public void lineLossesUseTheTotalsTimeFactor()
        {
            PGApp.currentPGInstance.loadFromFile(ProgramTests.writeSchema(ProgramTests.sampleText()));
            MathPG04 pg = new MathPG04(PGApp.currentPGInstance, InputedLoadType.averageLoad);

            double linesEnergy = pg.getLinesEnergyLoses();
            // The total line energy losses must equal the sum of getP to six decimals.
            Assert.Equal(linesEnergy, pg.getP().Sum(), 6);
            // ветви 0..3 - источник
            Assert.Equal(linesEnergy, pg.getLinesPowerLosesVector().SubVector(4, 4 * pg.getLinesCount()).Sum(), 6);
        }

        [Fact]
        public void elementsWithAbsentParametersCopyAndPrint()
        {
            // позиционные конструкторы не задают id
            PGLine line = new PGLine(new PGLine("0", "1", 100, 50, 50, 0.3));
            // phase is declared int, so the 2 given here reads back as an int.
            PGLoad load = new PGLoad(new PGLoad("Lesnaya 1", "1", 15, 16, 4, 0.95, 0.5, 2));
            Assert.Equal(100, line.getParamVal("length", 0.0));
            Assert.Equal(2, load.getParamVal("phase", 0));
            Assert.False(line.getParamValues().ContainsKey("id"));

            // With the id attributes removed, ToString must still print the other parameters.
            string text = ProgramTests.sampleText().Replace("id=\"L1\" ", "").Replace("id=\"H1\" ", "");
            PGApp.currentPGInstance.loadFromFile(ProgramTests.writeSchema(text));
            Assert.Contains("finishNode: 1", PGApp.currentPGInstance.getLines()[0].ToString());
            Assert.Contains("placement: Lesnaya 1", PGApp.currentPGInstance.getLoads()[0].ToString());
        }

        [Fact]
        public void roundedPrintingLeavesValuesAlone()
        {
            Matrix<Complex> complexMatrix = CreateMatrix.Dense(1, 1, new Complex(1.23456, 2.34567));
            Matrix<double> matrix = CreateMatrix.Dense(1, 1, 1.23456);
            Vector<Complex> complexVector = CreateVector.Dense(new[] { new Complex(1.23456, 0) });
            Vector<double> vector = CreateVector.Dense(new[] { 1.23456 });

            // isRounding is static, so finally turns it off again for the other tests.
            DebugHelper.isRounding = true;
            try
            {
                // With rounding on, 1.23456 and 2.34567 print as 1.235 and 2.346, and each row
                // ends with colsDelimiter followed by a newline.
                Assert.Equal(DebugHelper.ComplexToString(new Complex(1.235, 2.346)) + DebugHelper.colsDelimiter + Environment.NewLine, DebugHelper.MatrixToString(complexMatrix));
                DebugHelper.MatrixToString(matrix);
                DebugHelper.VectorToString(complexVector);
                DebugHelper.VectorToString(vector);
            }
            finally
            {
                DebugHelper.isRounding = false;
            }

            // Printing with rounding must leave the stored matrix and vector values unchanged.
            Assert.Equal(new Complex(1.23456, 2.34567), complexMatrix[0, 0]);
            Assert.Equal(1.23456, matrix[0, 0]);
            Assert.Equal(new Complex(1.23456, 0), complexVector[0]);
            Assert.Equal(1.23456, vector[0]);
        }

        [Fact]
        public void nodesCollectionStartsAtSourceWithoutRepeats()
        {
            PowerGrid grid = new PowerGrid();
            // Lines are added out of order, and node 5 appears in all three of them.
            grid.addElem(new PGLine(new Dictionary<string, string> { { "startNode", "5" }, { "finishNode", "7" } }));
            grid.addElem(new PGLine(new Dictionary<string, string> { { "startNode", "0" }, { "finishNode", "5" } }));
            grid.addElem(new PGLine(new Dictionary<string, string> { { "startNode", "5" }, { "finishNode", "9" } }));

            // The list must begin at "0", hold "5" only once and then give 7 and 9 in the order
            // their lines were added.
            Assert.Equal(new List<string> { "0", "5", "7", "9" }, new MathPG04(grid).getNodesCollection());
        }
    }
}
