/*
 * Computes the steady state of a three-phase four-wire network held in a PowerGrid by nodal
 * analysis, then derives currents, voltages, losses and energy figures from it. Every grid node
 * gets four rows (phases A, B, C and neutral) plus one row per load. The branches are four source
 * branches, then four per line, then a descent branch and a load impedance branch per load.
 * getIncidenceMatrix, getResistanceVector and getEDSVector build M, Z and E; node voltages solve
 * (M·Y·Mᵀ)·U = −M·Y·E with Y = diag(1/Z), branch voltages are Mᵀ·U and branch currents Y·(Mᵀ·U +
 * E). The chain from M through the branch currents and their magnitudes is memoised per instance
 * by method name, so later grid changes are not seen unless the cache is cleared; the set* methods
 * write results back into the grid.
 */
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Complex = System.Numerics.Complex;
using System.Reflection;

namespace PG04Console
{
    class MathPG04
    {
        /// <summary>
        /// Meter accuracy in percent: getMetersPowerError divides it by 100 and by the square root
        /// of the load count.
        /// </summary>
        public const double metersError = 2.5;

        /// <summary>
        /// Grid read for every input parameter; getLinesAmperage writes load power and Kzap into
        /// it, and the set* methods write results into it.
        /// </summary>
        public PowerGrid _pg;

        /// <summary>
        /// When true, the incidence, nodal and current calculations dump their matrices and vectors
        /// as text files under PGApp.getPath(). Each dump puts its own tag before _debugFileName,
        /// and getLinesAmperage uses the bare name.
        /// </summary>
        protected bool _debug = false;
        protected string _debugFileName = "debug.txt";

        /// <summary>
        /// Results keyed by the computing method's name. No entry is ever invalidated, so edits to
        /// _pg after the first calculation do not reach this instance.
        /// </summary>
        protected Dictionary<string, object> cache = new Dictionary<string, object>();

        /// <summary>
        /// Chooses the load model in getResistanceVector: averageLoad keeps each load's Kzap in its
        /// impedance, any other value treats Kzap as 1.
        /// </summary>
        InputedLoadType inputedLoadType = InputedLoadType.averageLoad;

        public MathPG04(PowerGrid pg, InputedLoadType _inputedLoadType = InputedLoadType.averageLoad)
        {
            _pg = pg;
            inputedLoadType = _inputedLoadType;
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so a caller can read intermediate
        /// results or remove entries to force them to be recomputed.
        /// </summary>
        public Dictionary<string, object> getCache()
        {
            return cache;
        }

        /// <summary>
        /// Counts distinct node names, including "0" even when no line touches it.
        /// </summary>
        public int getNodesCount()
        {
            return getNodesCollection().Count();
        }

        public int getLinesCount()
        {
            return _pg.getLines().Count();
        }

        /// <summary>
        /// Example: 3 nodes and 2 loads give 4·3 + 2 = 14 rows, 0..11 for the node conductors and
        /// 12..13 for the internal nodes of the loads.
        /// </summary>
        public int getTotalNodesCount() // Размер матрицы коэффициентов и вектора свободных членов
        {
            return 4 * getNodesCount() + getLoadsCount();
        }

        /// <summary>
        /// Layout: 0..3 are the A, B, C and N source branches; line i owns 4·(i+1)..4·(i+1)+3; the
        /// descents start at 4·(lines+1); the load impedances follow them. Example: 2 lines and 2
        /// loads give 12 + 4 = 16 entries, descents at 12..13 and load impedances at 14..15.
        /// </summary>
        public int getTotalLinesCount() // Размер вектора сопротивлений
        {
            return 4 * (getLinesCount() + 1) + 2 * getLoadsCount();
        }

        public int getLoadsCount()
        {
            return _pg.getLoads().Count();
        }

        public List<string> getNodesCollection()
        {
            List<string> nodes = new List<string> { };
            nodes.Add("0");

            foreach (PGLine line in _pg.getLines())
            {
                if (!nodes.Contains(line.getParamVal("startNode").ToString()))
                    nodes.Add(line.getParamVal("startNode").ToString());
                if (!nodes.Contains(line.getParamVal("finishNode").ToString()))
                    nodes.Add(line.getParamVal("finishNode").ToString());
            }

            return nodes;
        }

        /// <summary>
        /// Builds the node-by-branch incidence matrix: +1 in the row a branch leaves, −1 in the row
        /// it enters.
        /// </summary>
        public Matrix<Complex> getIncidenceMatrix()
        {
            if (cache.ContainsKey(MethodInfo.GetCurrentMethod().Name))
                return (Matrix<Complex>)cache[MethodInfo.GetCurrentMethod().Name];

            List<string> nodes = getNodesCollection();
            int totalLinesCount = getTotalLinesCount();
            int totalNodesCount = getTotalNodesCount();
            int linesCount = getLinesCount();
            int loadsCount = getLoadsCount();
            int nodesCount = getNodesCount();

            Matrix<Complex> matrixM = CreateMatrix.Dense<Complex>(totalNodesCount, totalLinesCount);
            for (int i = 0; i < totalNodesCount; i++)
                for (int j = 0; j < totalLinesCount; j++)
                    matrixM[i, j] = 0;

            int lineStartNodeIterator = -1;
            int lineFinishNodeIterator = -1;
            int loadNodeIterator = -1;
            List<PGLine> lines = _pg.getLines();
            List<PGLoad> loads = _pg.getLoads();

            for (int i = 0; i < linesCount; i++)
            {
                PGLine line = lines[i];

                // Both lookups succeed for every line, because getNodesCollection built nodes from
                // these same line ends.
                if (nodes.Contains(line.getParamVal("startNode").ToString()))
                    lineStartNodeIterator = nodes.FindIndex(x => x == line.getParamVal("startNode").ToString());
                if (nodes.Contains(line.getParamVal("finishNode").ToString()))
                    lineFinishNodeIterator = nodes.FindIndex(x => x == line.getParamVal("finishNode").ToString());

                // Each conductor of the start node is joined to the same conductor of the finish
                // node; column 4(i+1)+j is conductor j of line i.
                for (int j = 0; j < 4; j++)
                {
                    matrixM[4 * lineStartNodeIterator + j, 4 * (i + 1) + j] = 1;
                    matrixM[4 * lineFinishNodeIterator + j, 4 * (i + 1) + j] = -1;
                }
            }

            for (int i = 0; i < loadsCount; i++)
            {
                PGLoad load = loads[i];

                // A load whose node appears on no line is skipped, which leaves its two columns
                // and its internal node row all zero.
                if (nodes.Contains(load.getParamVal("node").ToString()))
                    loadNodeIterator = nodes.FindIndex(x => x == load.getParamVal("node").ToString());
                else
                    continue;

                // phase selects which of the node's four rows the descent starts from, so it has
                // to lie in 0..3.
                int phase = Convert.ToInt32(load.getParamVal("phase"));

                // The descent runs from the chosen phase row to the load's own row 4·nodesCount+i.
                // Example with 3 nodes, 2 lines and 2 loads: load 1 at node "2", phase 1, gets +1
                // at row 9 and −1 at row 13 in column 13.
                matrixM[4 * loadNodeIterator + phase, 4 * (linesCount + 1) + i] = 1;
                matrixM[4 * nodesCount + i, 4 * (linesCount + 1) + i] = -1;

                // The load impedance closes the path from the load's row to the neutral row of the
                // same node; in that example it gets +1 at row 13 and −1 at row 11 in column 15.
                matrixM[4 * nodesCount + i, 4 * (linesCount + 1) + loadsCount + i] = 1;
                matrixM[4 * loadNodeIterator + 3, 4 * (linesCount + 1) + loadsCount + i] = -1;
            }

            // Source branches touch node "0" with −1 only and have no other end, which ties the
            // system to ground. Every other column has one +1 and one −1, so without these M·Y·Mᵀ
            // would have rows summing to zero and be singular.
            for (int j = 0; j < 4; j++)
            {
                matrixM[j, j] = -1;
            }

            // Real-part copy of M, written out only when _debug is set.
            Matrix<double> matrixMdouble = CreateMatrix.Dense<double>(totalNodesCount, totalLinesCount);
            for (int i = 0; i < totalNodesCount; i++)
                for (int j = 0; j < totalLinesCount; j++)
                    matrixMdouble[i, j] = matrixM[i, j].Real;
            if (_debug)
                File.WriteAllText(Path.Combine(PGApp.getPath(), "Mdouble_" + _debugFileName), "Mdouble_" + Environment.NewLine + DebugHelper.MatrixToString(matrixMdouble) + Environment.NewLine + Environment.NewLine);


            // Later calls return this same object, so any change a caller makes to it shows up in
            // later results.
            if (cache.ContainsKey(MethodInfo.GetCurrentMethod().Name))
                cache[MethodInfo.GetCurrentMethod().Name] = matrixM;
            else
                cache.Add(MethodInfo.GetCurrentMethod().Name, matrixM);

            return matrixM;
        }

        /// <summary>
        /// Builds the branch impedance vector Z in ohms, in M's column order. Lines and descents
        /// get R from resistivity·length/cross-section and X from a reactance per length; loads get
        /// a parallel R and X derived from their power, cosfi and Kzap.
        /// </summary>
        public Vector<Complex> getResistanceVector()
        {
            // Conductor resistivity, Ohm*mm^2/km: the multiplier on length/cross-section for the
            // real part.
            double resistivity = 30;

            if (cache.ContainsKey(MethodInfo.GetCurrentMethod().Name))
                return (Vector<Complex>)cache[MethodInfo.GetCurrentMethod().Name];

            int totalLinesCount = getTotalLinesCount();
            int linesCount = getLinesCount();
            int loadsCount = getLoadsCount();

            List<PGLine> lines = _pg.getLines();
            List<PGLoad> loads = _pg.getLoads();
            Vector<Complex> vectorR = CreateVector.Dense<Complex>(totalLinesCount);

            for (int i = 0; i < totalLinesCount; i++)
                vectorR[i] = 0;

            for (int i = 0; i < linesCount; i++)
            {
                PGLine line = lines[i];
                // The 0.000001 terms keep a zero cross-section from dividing by zero. 0.001f is a
                // float, so the factor is about 0.001000000047 rather than exactly 0.001. Example:
                // L = 500, intersection 50 and inductiveResistance 0.3 give 30·500/50·0.001 = 0.3
                // real and 0.3·500·0.001 = 0.15 imaginary, 0.3 + j0.15 ohm.
                double L = Convert.ToDouble(line.getParamVal("length"));
                double up = Convert.ToDouble(line.getParamVal("intersection"));
                double upn = Convert.ToDouble(line.getParamVal("intersectionNeutral"));
                double xp = Convert.ToDouble(line.getParamVal("inductiveResistance"));

                for (int j = 0; j < 4; j++)
                {
                    // Conductors 0..2 use the phase cross-section and conductor 3 the neutral one;
                    // the reactance is the same for all four.
                    if (j != 3)
                        vectorR[4 * (i + 1) + j] = new Complex(resistivity * ((L + 0.000001) / (up + 0.000001)), xp * L) * 0.001f;
                    else
                        vectorR[4 * (i + 1) + j] = new Complex(resistivity * ((L + 0.000001) / (upn + 0.000001)), xp * L) * 0.001f;
                }
            }

            for (int i = 0; i < loadsCount; i++)
            {
                PGLoad load = loads[i];
                double l = Convert.ToDouble(load.getParamVal("descentLength"));
                double up = Convert.ToDouble(load.getParamVal("intersection"));
                double powerPhase = Convert.ToDouble(load.getParamVal("power"));
                // A zero power becomes 0.000001, which makes the load impedance very large, so the
                // load draws almost nothing instead of causing a division by zero.
                if(powerPhase == 0) powerPhase = 0.000001;
                double cosfi = Convert.ToDouble(load.getParamVal("cosfi"));
                double Kzap = Convert.ToDouble(load.getParamVal("Kzap"));

                // Descent impedance uses 2·l + 5 in place of a length and adds 1 to the real part
                // before scaling. Example: l = 10 and intersection 16 give (30·25/16 + 1)·0.001 ≈
                // 0.0479 and 0.3·25·0.001 = 0.0075, so 0.0479 + j0.0075 ohm.
                vectorR[4 * (linesCount + 1) + i] = new Complex(resistivity * (2 * l + 5) / (up + 0.000001) + 1, 0.3 * (2 * l + 5)) * 0.001f;

                // Only averageLoad keeps the load's Kzap; every other input type forces Kzap to 1,
                // so the load draws its stated power.
                if(inputedLoadType == InputedLoadType.averageLoad)
                {

                }
                else
                {
                    Kzap = 1;
                }

                // Across voltageA, Zc draws power·1000/Kzap active and Zr draws tan(phi) times
                // that reactive. voltageA is used for every load whatever its phase. Example: 220
                // V, Kzap 0.8, power 1.25 and cosfi 0.8 give Zc = 48400·0.8/1250 ≈ 30.98 and Zr =
                // 38720/(1250·0.75) ≈ 41.31, so the load branch is about 19.8 + j14.9 ohm.
                double Zc = Math.Pow(_pg.getParamVal("voltageA", 0.0), 2) * Kzap / (powerPhase * 1000);
                double Zr = Math.Pow(_pg.getParamVal("voltageA", 0.0), 2) * Kzap / (powerPhase * 1000 * (Math.Sqrt(1 - cosfi * cosfi)/cosfi));

                // Zc and jZr are combined in parallel, 1/(1/Zc - j/Zr) = Zc*Zr^2/(Zc^2+Zr^2) +
                // j*Zc^2*Zr/(Zc^2+Zr^2). With the numbers above this gives about 31.0 + j23.2 ohm;
                // with cosfi = 1 Zr is infinite and the load is Zc alone.
                vectorR[4 * (linesCount + 1) + loadsCount + i] = 1 / new Complex(1 / Zc, -1 / Zr);
            }

            // Source branches get 0.00001 ohm so their admittance in Y stays finite while they
            // drop almost no voltage.
            for (int j = 0; j < 4; j++)
            {
                vectorR[j] = new Complex(0.00001f, 0);
            }

            if (cache.ContainsKey(MethodInfo.GetCurrentMethod().Name))
                cache[MethodInfo.GetCurrentMethod().Name] = vectorR;
            else
                cache.Add(MethodInfo.GetCurrentMethod().Name, vectorR);

            return vectorR;
        }

        /// <summary>
        /// Source EMFs: phase A at 0°, B at +120° and C at −120° with the grid's voltageA..C
        /// magnitudes. Complex.Pow(e, jθ) is e^(jθ). Entry 3 (neutral) and every line and load
        /// entry stay zero.
        /// </summary>
        public Vector<Complex> getEDSVector()
        {
            if (cache.ContainsKey(MethodInfo.GetCurrentMethod().Name))
                return (Vector<Complex>)cache[MethodInfo.GetCurrentMethod().Name];

            int totalLinesCount = getTotalLinesCount();
            Vector<Complex> vectorEnergs = CreateVector.Dense<Complex>(totalLinesCount, 0);
            double ampTensionA = Convert.ToDouble(_pg.getParamVal("voltageA"));
            double ampTensionB = Convert.ToDouble(_pg.getParamVal("voltageB"));
            double ampTensionC = Convert.ToDouble(_pg.getParamVal("voltageC"));
            vectorEnergs[0] = new Complex(ampTensionA, 0);
            vectorEnergs[1] = ampTensionB * Complex.Pow(new Complex(Math.E, 0), new Complex(0, (2.0 / 3.0) * Math.PI));
            vectorEnergs[2] = ampTensionC * Complex.Pow(new Complex(Math.E, 0), new Complex(0, -(2.0 / 3.0) * Math.PI));

            if (cache.ContainsKey(MethodInfo.GetCurrentMethod().Name))
                cache[MethodInfo.GetCurrentMethod().Name] = vectorEnergs;
            else
                cache.Add(MethodInfo.GetCurrentMethod().Name, vectorEnergs);

            return vectorEnergs;
        }

        /// <summary>
        /// Branch admittance matrix, diagonal with Y[i,i] = 1/Z[i] in Z's branch order. It takes Z
        /// from getResistanceVector, which caches Z if it is not cached yet.
        /// </summary>
        public Matrix<Complex> getConductivityMatrix()
        {
            if (cache.ContainsKey(MethodInfo.GetCurrentMethod().Name))
                return (Matrix<Complex>)cache[MethodInfo.GetCurrentMethod().Name];

            int totalLinesCount = getTotalLinesCount();
            Matrix<Complex> Y = CreateMatrix.Dense<Complex>(totalLinesCount, totalLinesCount);

            for (int i = 0; i < totalLinesCount; i++)
                for (int j = 0; j < totalLinesCount; j++)
                    Y[i, j] = 0;

            Vector<Complex> vectorR = getResistanceVector();

            for (int i = 0; i < totalLinesCount; i++)
                Y[i, i] = 1 / vectorR[i];

            if (cache.ContainsKey(MethodInfo.GetCurrentMethod().Name))
                cache[MethodInfo.GetCurrentMethod().Name] = Y;
            else
                cache.Add(MethodInfo.GetCurrentMethod().Name, Y);

            return Y;
        }

        /// <summary>
        /// Nodal admittance matrix M·Y·Mᵀ, square, with one row per node conductor and per load
        /// node. It does not check the cache before computing, so each call rebuilds the product
        /// from the cached M and Y and overwrites the stored entry.
        /// </summary>
        public Matrix<Complex> getNodesConductivityMatrix()
        {
            Matrix<Complex> incidenceMatrix = getIncidenceMatrix();
            Matrix<Complex> conductivityMatrix = getConductivityMatrix();
            Matrix<Complex> incidenceMatrixT = incidenceMatrix.Transpose();
            Matrix<Complex> nodesConductivityMatrix = incidenceMatrix * conductivityMatrix * incidenceMatrixT;

            if (cache.ContainsKey(MethodInfo.GetCurrentMethod().Name))
                cache[MethodInfo.GetCurrentMethod().Name] = nodesConductivityMatrix;
            else
                cache.Add(MethodInfo.GetCurrentMethod().Name, nodesConductivityMatrix);

            return nodesConductivityMatrix;
        }

        /// <summary>
        /// Right-hand side M·Y·E. Since Y is diagonal and only E[0..2] are nonzero, and columns
        /// 0..2 of M hold −1 only in rows 0..2, Ey[i] = −E[i]/0.00001 for i = 0..2 and every other
        /// entry is zero.
        /// </summary>
        public Vector<Complex> getEy()
        {
            if (cache.ContainsKey(MethodInfo.GetCurrentMethod().Name))
                return (Vector<Complex>)cache[MethodInfo.GetCurrentMethod().Name];

            Matrix<Complex> incidenceMatrix = getIncidenceMatrix();
            Matrix<Complex> conductivityMatrix = getConductivityMatrix();
            Vector<Complex> vectorEnergs = getEDSVector();
            Vector<Complex> Ey = (incidenceMatrix * conductivityMatrix).Multiply(vectorEnergs);

            if (cache.ContainsKey(MethodInfo.GetCurrentMethod().Name))
                cache[MethodInfo.GetCurrentMethod().Name] = Ey;
            else
                cache.Add(MethodInfo.GetCurrentMethod().Name, Ey);

            return Ey;
        }

        /// <summary>
        /// Solves (−M·Y·Mᵀ)·U = M·Y·E, which is the current balance M·Y·(Mᵀ·U + E) = 0 at every
        /// row. U[4k+j] is conductor j of node k against ground, and U[4·nodes+i] is the internal
        /// node of load i.
        /// </summary>
        public Vector<Complex> getNodesVoltage()
        {
            if (cache.ContainsKey(MethodInfo.GetCurrentMethod().Name))
                return (Vector<Complex>)cache[MethodInfo.GetCurrentMethod().Name];

            Matrix<Complex> nodesConductivityMatrix = getNodesConductivityMatrix();
            Vector<Complex> Ey = getEy();

            if (_debug)
                File.WriteAllText(Path.Combine(PGApp.getPath(), "y_ey_" + _debugFileName), "y" + Environment.NewLine + DebugHelper.MatrixToString(nodesConductivityMatrix) + Environment.NewLine + Environment.NewLine 
                + "ey" + Environment.NewLine + DebugHelper.VectorToString(Ey) + Environment.NewLine + Environment.NewLine);

            Vector<Complex> nodesVoltage = (-nodesConductivityMatrix).Solve(Ey);

            if (cache.ContainsKey(MethodInfo.GetCurrentMethod().Name))
                cache[MethodInfo.GetCurrentMethod().Name] = nodesVoltage;
            else
                cache.Add(MethodInfo.GetCurrentMethod().Name, nodesVoltage);


            return nodesVoltage;
        }

        /// <summary>
        /// Branch voltages Mᵀ·U. A line branch gets start minus finish, a load impedance gets its
        /// load node minus its node's neutral, and a source branch gets −U of node "0".
        /// </summary>
        public Vector<Complex> getLinesVoltage()
        {
            if (cache.ContainsKey(MethodInfo.GetCurrentMethod().Name))
                return (Vector<Complex>)cache[MethodInfo.GetCurrentMethod().Name];

            Matrix<Complex> incidenceMatrix = getIncidenceMatrix();
            Vector<Complex> nodesVoltage = getNodesVoltage();

            if (_debug)
                File.WriteAllText(Path.Combine(PGApp.getPath(), "M_u_" + _debugFileName), "M" + Environment.NewLine + DebugHelper.MatrixToString(incidenceMatrix) + Environment.NewLine + Environment.NewLine 
                + "u" + Environment.NewLine + DebugHelper.VectorToString(nodesVoltage) + Environment.NewLine + Environment.NewLine);

            Vector<Complex> result = incidenceMatrix.Transpose() * nodesVoltage;

            if (cache.ContainsKey(MethodInfo.GetCurrentMethod().Name))
                cache[MethodInfo.GetCurrentMethod().Name] = result;
            else
                cache.Add(MethodInfo.GetCurrentMethod().Name, result);

            return result;
        }

        /// <summary>
        /// Branch currents I = Y·(Uv + E). For a source branch Uv = −U0, so its current is (E −
        /// U0)/Z.
        /// </summary>
        public Vector<Complex> getLinesAmperage()
        {
            if (cache.ContainsKey(MethodInfo.GetCurrentMethod().Name))
                return (Vector<Complex>)cache[MethodInfo.GetCurrentMethod().Name];

            // totalLoadChange scales every load's power in place in the grid, after a zero power
            // is turned into 0.000001; a value of 1 leaves powers alone. Example: a factor of 1.2
            // turns power 5 into 6. The scaled powers reach the solution only if Z is not cached
            // yet, so this has to run before anything else builds Z.
            double totalLoadChange = Convert.ToDouble(_pg.getParamVal("totalLoadChange"));

            if (totalLoadChange != 1)
            {
                foreach (PGLoad load in _pg.getLoads())
                {
                    double powerVal = Convert.ToDouble(load.getParamVal("power"));
                    if(powerVal == 0) powerVal = 0.000001;
                    load.setParamVal("power", powerVal * totalLoadChange, "PGLoad");
                }
            }

            // A nonzero totalKzapChange overwrites every load's Kzap, and zero keeps the per-load
            // values; getGraphFillFactor and the energy methods apply the same rule.
            double totalKzapChange = Convert.ToDouble(_pg.getParamVal("totalKzapChange"));

            if (totalKzapChange != 0)
            {
                foreach (PGLoad load in _pg.getLoads())
                {
                    load.setParamVal("Kzap", totalKzapChange, "PGLoad");
                }
            }

            Matrix<Complex> conductivityMatrix = getConductivityMatrix();
            Vector<Complex> linesVoltage = getLinesVoltage();
            Vector<Complex> EDSVector = getEDSVector();
            // Uv.Add(E) returns a new vector, so the cached branch voltages stay as they are.
            Vector<Complex> result = conductivityMatrix.Multiply(linesVoltage.Add(EDSVector));

            if (_debug)
                File.WriteAllText(Path.Combine(PGApp.getPath(), _debugFileName),
                    "EDSVector" + Environment.NewLine + DebugHelper.VectorToString(EDSVector) + Environment.NewLine + Environment.NewLine
                    + "Z" + Environment.NewLine + DebugHelper.VectorToString(getResistanceVector()) + Environment.NewLine + Environment.NewLine
                    + "Y" + Environment.NewLine + DebugHelper.MatrixToString(conductivityMatrix) + Environment.NewLine + Environment.NewLine
                    + "Uv" + Environment.NewLine + DebugHelper.VectorToString(linesVoltage) + Environment.NewLine + Environment.NewLine
                    + "Uv + E" + Environment.NewLine + DebugHelper.VectorToString(linesVoltage.Add(EDSVector)) + Environment.NewLine + Environment.NewLine
                    + "Iv" + Environment.NewLine + DebugHelper.VectorToString(result) + Environment.NewLine + Environment.NewLine
                );

            if (cache.ContainsKey(MethodInfo.GetCurrentMethod().Name))
                cache[MethodInfo.GetCurrentMethod().Name] = result;
            else
                cache.Add(MethodInfo.GetCurrentMethod().Name, result);

            return result;
        }

        /// <summary>
        /// Magnitudes |I| of the branch currents, in the same branch order.
        /// </summary>
        public Vector<double> getLinesFullAmperage()
        {
            if (cache.ContainsKey(MethodInfo.GetCurrentMethod().Name))
                return (Vector<double>)cache[MethodInfo.GetCurrentMethod().Name];

            Vector<Complex> linesAmperage = getLinesAmperage();
            Vector<double> linesFullAmperage = CreateVector.Dense<double>(linesAmperage.Count, 0);
            for(int i = 0; i < linesAmperage.Count; i++)
                linesFullAmperage[i] = Complex.Abs(linesAmperage[i]);

            if (cache.ContainsKey(MethodInfo.GetCurrentMethod().Name))
                cache[MethodInfo.GetCurrentMethod().Name] = linesFullAmperage;
            else
                cache.Add(MethodInfo.GetCurrentMethod().Name, linesFullAmperage);

            return linesFullAmperage;
        }

        /// <summary>
        /// Magnitudes of the branch voltages, computed as sqrt(re² + im²).
        /// </summary>
        public Vector<double> getLinesFullVoltage()
        {
            if (cache.ContainsKey(MethodInfo.GetCurrentMethod().Name))
                return (Vector<double>)cache[MethodInfo.GetCurrentMethod().Name];

            Vector<Complex> linesVoltage = getLinesVoltage();
            Vector<double> linesFullVoltage = CreateVector.Dense<double>(linesVoltage.Count, 0);
            for(int i = 0; i < linesVoltage.Count; i++)
                linesFullVoltage[i] = Math.Sqrt(linesVoltage[i].Real * linesVoltage[i].Real + linesVoltage[i].Imaginary * linesVoltage[i].Imaginary);

            if (cache.ContainsKey(MethodInfo.GetCurrentMethod().Name))
                cache[MethodInfo.GetCurrentMethod().Name] = linesFullVoltage;
            else
                cache.Add(MethodInfo.GetCurrentMethod().Name, linesFullVoltage);

            return linesFullVoltage;
        }

        /// <summary>
        /// Power-weighted mean Kzap of the loads, unless a nonzero totalKzapChange replaces it.
        /// Example: loads (Kzap 0.5, power 2) and (0.8, 1) give (1.0 + 0.8)/3 = 0.6. A zero power
        /// counts as 0.000001, and with no loads sumP is 0 and the result is 0.
        /// </summary>
        public double getGraphFillFactor()
        {
            List<PGLoad> loads = _pg.getLoads();
            double totalKzapChange = Convert.ToDouble(_pg.getParamVal("totalKzapChange"));
            if(totalKzapChange != 0) return totalKzapChange;

            double sumKP = 0;
            double sumP = 0;
            for (int i = 0; i < loads.Count; i++)
            {
                PGLoad currentLoad = loads[i];
                double currentK = Convert.ToDouble(currentLoad.getParamVal("Kzap"));
                double currentP = Convert.ToDouble(currentLoad.getParamVal("power"));
                if(currentP == 0) currentP = 0.000001;
                sumKP += currentK * currentP;
                sumP += currentP;
            }

            if(sumP == 0) return 0;

            return sumKP / sumP;
        }

        /// <summary>
        /// (1 + 2K)/(3K) for the fill factor K: K = 0.6 gives 2.2/1.8 ≈ 1.222, and K = 0 gives
        /// positive infinity.
        /// </summary>
        public double getKf2()
        {
            double graphFillFactor = getGraphFillFactor();
            return (1 + 2 * graphFillFactor) / (3 * graphFillFactor);
        }

        /// <summary>
        /// Time factor K(2K + 1)/3, equal to K²·getKf2(): K = 0.6 gives 0.6·2.2/3 = 0.44 and K = 1
        /// gives 1. The energy methods multiply power by 24·days·this·0.001.
        /// </summary>
        public double getTay()
        {
            double graphFillFactor = getGraphFillFactor();
            return graphFillFactor * (2 * graphFillFactor + 1) / 3;
        }

        /// <summary>
        /// Complex power delivered by the source, the sum of E·conj(I) over the phase A, B and C
        /// source branches. The neutral branch is not included, and its E is zero anyway.
        /// </summary>
        public Complex getSourcePower()
        {
            Vector<Complex> EDSVector = getEDSVector();
            Vector<Complex> linesAmperage = getLinesAmperage();
            Vector<Complex> full = CreateVector.Dense<Complex>(linesAmperage.Count, 0);
            for (int i = 0; i < 3; i++)
            {
                full[i] = EDSVector[i] * Complex.Conjugate(linesAmperage[i]);
            }

            return full.Sum();
        }

        /// <summary>
        /// Source energy over totalDays, |P|·24·days·tay·0.001. Example: P = 3000, 30 days and tay
        /// 0.44 give 3000·720·0.44·0.001 = 950.4.
        /// </summary>
        public double getWsis()
        {
            Complex S = getSourcePower();
            double days = Convert.ToDouble(_pg.getParamVal("totalDays"));
            return Math.Abs(S.Real) * (24 * days * getTay() * 0.001);
        }

        /// <summary>
        /// Power factor P/|S| of the source; S = 0 gives NaN.
        /// </summary>
        public double getTotalPowerCoefficient()
        {
            Complex SIS = getSourcePower();
            return SIS.Real / Complex.Abs(SIS);
        }

        /// <summary>
        /// Sum of |I|²·R over the line branches only, from index 4 to 4·(lines+1) − 1, so the
        /// source branches are skipped.
        /// </summary>
        public double getLinesPowerLoses()
        {
            Vector<double> result = CreateVector.Dense<double>(4 * (getLinesCount() + 1), 0);
            Vector<Complex> linesAmperage = getLinesAmperage();
            Vector<Complex> resistanceVector = getResistanceVector();

            for (int i = 4; i < 4 * (getLinesCount() + 1); i++)
            {
                result[i] = (Complex.Abs(linesAmperage[i]) * Complex.Abs(linesAmperage[i])) * resistanceVector[i].Real;
            }

            return result.Sum();
        }

        /// <summary>
        /// Per-branch line energy losses in kWh, with the Tay time factor K(2K+1)/3. Entries
        /// 0..3 belong to the source branches; callers use indices from 4.
        /// </summary>
        public Vector<double> getLinesPowerLosesVector()
        {
            Vector<double> result = CreateVector.Dense<double>(4 * (getLinesCount() + 1), 0);
            double tay = getTay();
            double T_day = Convert.ToDouble(_pg.getParamVal("totalDays"));
            Vector<Complex> linesAmperage = getLinesAmperage();
            Vector<Complex> resistanceVector = getResistanceVector();

            for (int i = 0; i < 4 * (getLinesCount() + 1); i++)
            {
                result[i] = (Complex.Abs(linesAmperage[i]) * Complex.Abs(linesAmperage[i])) * resistanceVector[i].Real * (24 * T_day * tay * 0.001);
            }

            return result;
        }

        /// <summary>
        /// Applies the getWsis time factor to getLinesPowerLoses; the result equals the sum of
        /// getLinesPowerLosesVector from index 4.
        /// </summary>
        public double getLinesEnergyLoses()
        {
            double T_day = Convert.ToDouble(_pg.getParamVal("totalDays"));

            return getLinesPowerLoses() * (24 * T_day * getTay() * 0.001);
        }

        /// <summary>
        /// Sum of |I|²·R over the descent branches, the block that starts right after the line
        /// branches.
        /// </summary>
        public double getDescentsPowerLoses()
        {
            int totalLinesCount = getTotalLinesCount();
            int loadsCount = getLoadsCount();

            Vector<Complex> linesAmperage = getLinesAmperage();
            Vector<Complex> resistanceVector = getResistanceVector();
            Vector<double> result = CreateVector.Dense<double>(totalLinesCount, 0);

            for (int i = 4 * (getLinesCount() + 1); i < 4 * (getLinesCount() + 1) + loadsCount; i++)
            {
                result[i] = (Complex.Abs(linesAmperage[i]) * Complex.Abs(linesAmperage[i])) * resistanceVector[i].Real;
            }

            return result.Sum();
        }

        /// <summary>
        /// Descent energy with each load's own factor K(2K+1)/3, or the shared totalKzapChange when
        /// that is nonzero, instead of the weighted getTay. loads[i − 4·(lines+1)] maps a branch
        /// back to its load, which relies on descents being in load order.
        /// </summary>
        public double getDescentsEnergyLoses()
        {
            int totalLinesCount = getTotalLinesCount();
            int loadsCount = getLoadsCount();

            List<PGLoad> loads = _pg.getLoads();
            Vector<Complex> linesAmperage = getLinesAmperage();
            Vector<Complex> resistanceVector = getResistanceVector();
            double totalKzapChange = Convert.ToDouble(_pg.getParamVal("totalKzapChange"));
            double T_day = Convert.ToDouble(_pg.getParamVal("totalDays"));
            Vector<double> result = CreateVector.Dense<double>(totalLinesCount, 0);

            for (int i = 4 * (getLinesCount() + 1); i < 4 * (getLinesCount() + 1) + loadsCount; i++)
            {
                PGLoad load = loads[i - 4 * (getLinesCount() + 1)];
                double currentK = Convert.ToDouble(load.getParamVal("Kzap"));
                double K_e;
                if (totalKzapChange == 0) K_e = currentK;
                else K_e = totalKzapChange;
                result[i] = (Complex.Abs(linesAmperage[i]) * Complex.Abs(linesAmperage[i])) * resistanceVector[i].Real * (24 * T_day * (K_e * (2 * K_e + 1) / 3) * 0.001);
            }

            return result.Sum();
        }

        /// <summary>
        /// A fixed amount per load, independent of the solution; 10 loads give about 21.0.
        /// </summary>
        public double getMetersPowerLoses()
        {
            return getLoadsCount()*2.1004566210045663;
        }

        /// <summary>
        /// Unlike the other energy methods this has no tay factor, only 24·days·0.001. Example: 10
        /// loads over 30 days give 21.0046·720·0.001 ≈ 15.12.
        /// </summary>
        public double getMetersEnergyLoses()
        {
            double T_day = Convert.ToDouble(_pg.getParamVal("totalDays"));

            return getMetersPowerLoses() * (24 * T_day * 0.001);
        }

        /// <summary>
        /// Active power taken by the load impedances, the sum of |I|²·R over the last loadsCount
        /// branches. It is the base for the meter error and the loss percentages.
        /// </summary>
        public double getLoadsMaxActivePower()
        {
            int totalLinesCount = getTotalLinesCount();
            int loadsCount = getLoadsCount();

            Vector<Complex> linesAmperage = getLinesAmperage();
            Vector<Complex> resistanceVector = getResistanceVector();
            Vector<double> result = CreateVector.Dense<double>(totalLinesCount, 0);

            for (int i = 4 * (getLinesCount() + 1) + loadsCount; i < 4 * (getLinesCount() + 1) + 2 * loadsCount; i++)
            {
                result[i] = (Complex.Abs(linesAmperage[i]) * Complex.Abs(linesAmperage[i])) * resistanceVector[i].Real;
            }

            return result.Sum();
        }

        /// <summary>
        /// Load energy with the per-load time factor, by the same rule as getDescentsEnergyLoses.
        /// loads[i − 4·(lines+1) − loadsCount] maps the branch back to its load.
        /// </summary>
        public double getLoadsMaxActiveEnergy()
        {
            int totalLinesCount = getTotalLinesCount();
            int loadsCount = getLoadsCount();
            int linesCount = getLinesCount();

            double T_day = Convert.ToDouble(_pg.getParamVal("totalDays"));
            double totalKzapChange = Convert.ToDouble(_pg.getParamVal("totalKzapChange"));
            List<PGLoad> loads = _pg.getLoads();
            Vector<Complex> linesAmperage = getLinesAmperage();
            Vector<Complex> resistanceVector = getResistanceVector();
            Vector<double> result = CreateVector.Dense<double>(totalLinesCount, 0);

            for (int i = 4 * (linesCount + 1) + loadsCount; i < 4 * (linesCount + 1) + 2 * loadsCount; i++)
            {
                PGLoad currentLoad = loads[i - 4 * (linesCount + 1) - loadsCount];
                double currentK = Convert.ToDouble(currentLoad.getParamVal("Kzap"));
                double K_e;
                if (totalKzapChange == 0) K_e = currentK;
                else K_e = totalKzapChange;
                result[i] = (Complex.Abs(linesAmperage[i]) * Complex.Abs(linesAmperage[i])) * resistanceVector[i].Real * (24 * T_day * (K_e * (2 * K_e + 1) / 3) * 0.001);
            }

            return result.Sum();
        }

        /// <summary>
        /// metersError percent divided by sqrt(loads): 4 loads give 2.5/(100·2) = 0.0125, so 1.25%
        /// of load power. With no loads the factor is infinite, and multiplied by the zero sum it
        /// gives NaN.
        /// </summary>
        public double getMetersPowerError()
        {
            return metersError / (100 * Math.Sqrt(getLoadsCount()))*getLoadsMaxActivePower();
        }

        /// <summary>
        /// Energy counterpart, applying the same factor to getLoadsMaxActiveEnergy.
        /// </summary>
        public double getMetersEnergyError()
        {
            return metersError / (100 * Math.Sqrt(getLoadsCount()))*getLoadsMaxActiveEnergy();
        }

        /// <summary>
        /// Each call reruns the loss sums, but the currents and impedances under them come from the
        /// cache.
        /// </summary>
        public double getActivePowerLoses()
        {
            return getDescentsPowerLoses() + getLinesPowerLoses() + getMetersPowerLoses() + getMetersPowerError();
        }

        public double getActiveEnergyLoses()
        {
            return getDescentsEnergyLoses() + getLinesEnergyLoses() + getMetersEnergyLoses() + getMetersEnergyError();
        }

        /// <summary>
        /// Losses over the power entering the network (loads, descents, lines and meters); the
        /// meter error is counted only in the numerator. Example: 10000 load, 300 lines, 50
        /// descents, 8.4 meters (4 loads) and 125 error give 483.4/10358.4·100 ≈ 4.67%.
        /// </summary>
        public double getActivePowerLosesPercentage()
        {
            return (getDescentsPowerLoses() + getLinesPowerLoses() + getMetersPowerLoses() + getMetersPowerError()) / (getLoadsMaxActivePower() + getDescentsPowerLoses() + getLinesPowerLoses() + getMetersPowerLoses()) * 100 ;
        }

        /// <summary>
        /// Same ratio built from energies; meter energy has no tay factor, while lines, descents
        /// and loads do.
        /// </summary>
        public double getActiveEnergyLosesPercentage()
        {
            return (getDescentsEnergyLoses() + getLinesEnergyLoses() + getMetersEnergyLoses() + getMetersEnergyError()) / (getLoadsMaxActiveEnergy() + getDescentsEnergyLoses() + getLinesEnergyLoses() + getMetersEnergyLoses()) * 100;
        }

        /// <summary>
        /// Looks only at the load impedance block, so these are voltages across each load, from
        /// load node to its node's neutral. The position in that block is the load index, and the
        /// key is that load's node name.
        /// </summary>
        public KeyValuePair<string, double> getMinimumLinesVoltage()
        {
            int loadsCount = getLoadsCount();
            List<PGLoad> loads = _pg.getLoads();
            Vector<double> linesFullVoltage = getLinesFullVoltage().SubVector(4 * (getLinesCount() + 1) + loadsCount, loadsCount);
            return new KeyValuePair<string, double>(loads[linesFullVoltage.MinimumIndex()].getParamVal("node").ToString(), linesFullVoltage.Minimum());
        }

        /// <summary>
        /// Uses the same block as getMinimumLinesVoltage and returns the highest load voltage and
        /// its node.
        /// </summary>
        public KeyValuePair<string, double> getMaximumLinesVoltage()
        {
            int loadsCount = getLoadsCount();
            List<PGLoad> loads = _pg.getLoads();
            Vector<double> linesFullVoltage = getLinesFullVoltage().SubVector(4 * (getLinesCount() + 1) + loadsCount, loadsCount);
            return new KeyValuePair<string, double>(loads[linesFullVoltage.MaximumIndex()].getParamVal("node").ToString(), linesFullVoltage.Maximum());
        }

        /// <summary>
        /// Line energy losses per conductor in kWh: index 0..2 for phases A..C, 3 for neutral.
        /// These are summed over all lines and use the Tay time factor K(2K+1)/3, as
        /// getLinesEnergyLoses does.
        /// </summary>
        public Vector<double> getP()
        {
            Vector<double> vectorASumEnergyLoses = CreateVector.Dense<double>(4, 0);
            Vector<Complex> linesAmperage = getLinesAmperage();
            Vector<Complex> resistanceVector = getResistanceVector();

            // i % 4 folds each line's four branches into per-conductor totals; starting at 4
            // leaves out the source branches.
            for (int i = 4; i < 4 * (getLinesCount() + 1); i++)
            {
                vectorASumEnergyLoses[i % 4] += (Complex.Abs(linesAmperage[i]) * Complex.Abs(linesAmperage[i])) * resistanceVector[i].Real;
            }

            double T = Convert.ToDouble(_pg.getParamVal("totalDays"));
            double tay = getTay();

            for(int j = 0; j < 4; j++)
                vectorASumEnergyLoses[j] *= (24 * T * tay);

            return vectorASumEnergyLoses / 1000;   // кВт*ч для фазы => *3 = для системы
        }

        /// <summary>
        /// Collects the headline results as strings, rounded to
        /// AppSettings.outputCalculationPrecision and formatted by ToString in the current culture.
        /// getWsis comes first among the calculations, so on a fresh instance it triggers
        /// getLinesAmperage and its load scaling before anything else builds Z. Dictionary.Add
        /// throws on a repeated key, so each key here must stay distinct.
        /// </summary>
        public Dictionary<string, string> getCalculationResults()
        {
            Dictionary<string, string> calcResults = new Dictionary<string, string>();

            double voltageA = Convert.ToDouble(_pg.getParamVal("voltageA"));
            double voltageB = Convert.ToDouble(_pg.getParamVal("voltageB"));
            double voltageC = Convert.ToDouble(_pg.getParamVal("voltageC"));

            calcResults.Add("averageSourceVoltage", Math.Round((voltageA + voltageB + voltageC) / 3, AppSettings.outputCalculationPrecision).ToString());
            calcResults.Add("loadsCount", getLoadsCount().ToString());
            calcResults.Add("fiderConsumption", Math.Round(getWsis(), AppSettings.outputCalculationPrecision).ToString());
            calcResults.Add("loadsConsumption", Math.Round(getLoadsMaxActiveEnergy(), AppSettings.outputCalculationPrecision).ToString());

            Vector<double> linesFullAmperage = getLinesFullAmperage();
            // Entries 0..3 are the source branches, so these are the feeder currents of phases A,
            // B, C and the neutral.
            calcResults.Add("sourceAmperageA", Math.Round(linesFullAmperage[0], AppSettings.outputCalculationPrecision).ToString());
            calcResults.Add("sourceAmperageB", Math.Round(linesFullAmperage[1], AppSettings.outputCalculationPrecision).ToString());
            calcResults.Add("sourceAmperageC", Math.Round(linesFullAmperage[2], AppSettings.outputCalculationPrecision).ToString());
            calcResults.Add("sourceAmperageN", Math.Round(linesFullAmperage[3], AppSettings.outputCalculationPrecision).ToString());

            KeyValuePair<string, double> maximumLinesVoltage = getMaximumLinesVoltage();
            KeyValuePair<string, double> minimumLinesVoltage = getMinimumLinesVoltage();
            calcResults.Add("maximumLinesVoltage", Math.Round(maximumLinesVoltage.Value, AppSettings.outputCalculationPrecision).ToString());
            calcResults.Add("mimimumLinesVoltage", Math.Round(minimumLinesVoltage.Value, AppSettings.outputCalculationPrecision).ToString());

            calcResults.Add("minimumVoltageNodeIndex", minimumLinesVoltage.Key);

            calcResults.Add("totalLoadChange", Math.Round(Convert.ToDouble(_pg.getParamVal("totalLoadChange")), AppSettings.outputCalculationPrecision).ToString());
            calcResults.Add("totalKzapChange", Math.Round(Convert.ToDouble(_pg.getParamVal("totalKzapChange")), AppSettings.outputCalculationPrecision).ToString());

            calcResults.Add("csf", Math.Round(getTotalPowerCoefficient(), AppSettings.outputCalculationPrecision).ToString());

            Vector<double> getPResult = getP();
            calcResults.Add("losesSum", Math.Round(getPResult.Sum(), AppSettings.outputCalculationPrecision).ToString());
            calcResults.Add("losesA", Math.Round(getPResult[0], AppSettings.outputCalculationPrecision).ToString());
            calcResults.Add("losesB", Math.Round(getPResult[1], AppSettings.outputCalculationPrecision).ToString());
            calcResults.Add("losesC", Math.Round(getPResult[2], AppSettings.outputCalculationPrecision).ToString());
            calcResults.Add("losesN", Math.Round(getPResult[3], AppSettings.outputCalculationPrecision).ToString());
            calcResults.Add("losesDescents", Math.Round(getDescentsEnergyLoses(), AppSettings.outputCalculationPrecision).ToString());
            calcResults.Add("losesTotal", Math.Round(getActiveEnergyLoses(), AppSettings.outputCalculationPrecision).ToString());

            calcResults.Add("losesTotalPercentage", Math.Round(getActiveEnergyLosesPercentage(), AppSettings.outputCalculationPrecision).ToString());

            return calcResults;
        }

        public void setLosesToLines()
        {
            Vector<double> linesFullVoltage = getLinesFullVoltage();
            Vector<double> linesFullAmperage = getLinesFullAmperage();
            Vector<double> linesPowerLosesVector = getLinesPowerLosesVector();
            for (int i = 4; i < 4 * (getLinesCount() + 1); i++)
            {
                int lineIndex = i / 4 - 1;
                _pg.setLosesToLine(lineIndex, i % 4, new Phase(linesFullVoltage[i], linesFullAmperage[i], linesPowerLosesVector[i]));
            }
        }

        /// <summary>
        /// Writes each load's voltage and current from the load impedance block with zero loss.
        /// Both vectors are already cut down to that block, so they are indexed by loadIndex, not
        /// by i.
        /// </summary>
        public void setLosesToLoads()
        {
            int linesCount = getLinesCount();
            int loadsCount = getLoadsCount();
            Vector<double> linesFullAmperage = getLinesFullAmperage().SubVector(4 * (linesCount + 1) + loadsCount, loadsCount);
            Vector<double> linesFullVoltage = getLinesFullVoltage().SubVector(4 * (linesCount + 1) + loadsCount, loadsCount);
            for (int i = 4 * (getLinesCount() + 1) + loadsCount; i < 4 * (getLinesCount() + 1) + 2 * loadsCount; i++)
            {
                int loadIndex = i - 4 * (getLinesCount() + 1) - loadsCount;
                _pg.setLosesToLoad(loadIndex, new Phase(linesFullVoltage[loadIndex], linesFullAmperage[loadIndex], 0));
            }
        }

        /// <summary>
        /// Passes the given results dictionary to the grid unchanged.
        /// </summary>
        public void setCalcResults(Dictionary<string, string> calcResults)
        {
            _pg.setCalcResults(calcResults);
        }
    }
}
