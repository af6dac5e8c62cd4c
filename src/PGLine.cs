/*
 * Represents a line section between two nodes with its length, conductor cross-sections and
 * inductive resistance, stored through the typed parameter table of the base class. It can be
 * built from positional values, copied from another line, read from the attributes of an XML
 * element, or built from form input that setParamVal parses. Four Phase slots, indexed 0 to 3 for
 * phases A, B, C and N, hold calculated voltage, current and losses for the section; clearLoses
 * resets them before a new calculation.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace PG04Console
{
    class PGLine : PGElement
    {
        /// <summary>
        /// Declares the parameters a line accepts and their types; the base class reads this table
        /// by reflection for parsing, validation and listing, so a new parameter must be added here
        /// and given a display name below.
        /// </summary>
        public static Dictionary<string, string> _paramTypes = new Dictionary<string, string>
        {
            { "id", "string" },
            { "startNode", "string" },
            { "finishNode", "string" },
            { "length", "double" },
            { "intersection", "double" },
            { "intersectionNeutral", "double" },
            { "inductiveResistance", "double" }
        };

        public static Dictionary<string, string> _paramRuNames = new Dictionary<string, string>
        {
            { "id", "ID" },
            { "startNode", "Нач. опора" },
            { "finishNode", "Конеч. опора" },
            { "length", "Длина, км" },
            { "intersection", "Сечение, мм^2" },
            { "intersectionNeutral", "Сечение нулевого провода, мм^2" },
            { "inductiveResistance", "Удел. индук., Ом/км" }
        };

        protected Phase phaseA = null;
        protected Phase phaseB = null;
        protected Phase phaseC = null;
        protected Phase phaseN = null;

        /// <summary>
        /// Stores the values already typed and adds no id, so a line built this way has no "id"
        /// entry.
        /// </summary>
        public PGLine(
            string startNode, 
            string finishNode, 
            double length,
            double intersection,
            double intersectionNeutral,
            double inductiveResistance
        )
        {
            _paramValues.Add("startNode", startNode);
            _paramValues.Add("finishNode", finishNode);
            _paramValues.Add("length", length);
            _paramValues.Add("intersection", intersection);
            _paramValues.Add("intersectionNeutral", intersectionNeutral);
            _paramValues.Add("inductiveResistance", inductiveResistance);
        }

        /// <summary>
        /// Copies each declared parameter through setParamVal; a parameter absent from the
        /// source, such as the id of a positionally built line, stays absent in the copy.
        /// </summary>
        public PGLine(PGLine pgline)
        {
            foreach (var pair in _paramTypes)
                if (pgline.getParamVal(pair.Key) != null)
                    setParamVal(pair.Key, pgline.getParamVal(pair.Key), this.GetType().Name);
        }

        /// <summary>
        /// Stores each declared attribute as raw text, or null when the attribute is absent,
        /// leaving parsing to getParamVal on read; the dictionary starts empty here, so Add does
        /// not meet a duplicate key.
        /// </summary>
        public PGLine(XmlTextReader reader)
        {
            foreach (var pair in _paramTypes)
            {
                try
                {
                    _paramValues.Add(pair.Key, reader.GetAttribute(pair.Key));
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Every key must be a declared line parameter, otherwise setParamVal throws; values are
        /// parsed to their declared types as they are stored.
        /// </summary>
        public PGLine(Dictionary<string, string> dict)
        {
            foreach (KeyValuePair<string, string> entry in dict)
            {
                setParamVal(entry.Key, entry.Value, "PGLine");
            }
        }

        /// <summary>
        /// Returns the display name, the raw name when a declared parameter has no display name, or
        /// null for an undeclared name.
        /// </summary>
        static public string getParamRuName(string paramName)
        {
            if (_paramTypes.ContainsKey(paramName))
            {
                try
                {
                    return _paramRuNames[paramName];
                }
                catch (KeyNotFoundException)
                {
                    return paramName;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Indices outside 0 to 3 are ignored, matching the order of Phase.Names.
        /// </summary>
        public void setLoses(int phaseNum, Phase phase)
        {

            switch(phaseNum)
            {
                case 0:
                    phaseA = phase;
                    break;

                case 1:
                    phaseB = phase;
                    break;

                case 2:
                    phaseC = phase;
                    break;

                case 3:
                    phaseN = phase;
                    break;
            }
        }

        /// <summary>
        /// Returns null for a phase that has not been set since the last clearLoses, and for any
        /// index outside 0 to 3.
        /// </summary>
        public Phase getLoses(int phaseNum)
        {

            switch (phaseNum)
            {
                case 0:
                    return phaseA;
                    

                case 1:
                    return phaseB;
                    

                case 2:
                    return phaseC;
                    

                case 3:
                    return phaseN;
                    

                default:
                    return null;
            }
        }


        public void clearLoses ()
        {
            phaseA = null;
            phaseB = null;
            phaseC = null;
            phaseN = null;
        }


        public override string ToString()
        {
            string str = string.Empty;

            str += "{" + Environment.NewLine;

            foreach (KeyValuePair<string, Object> entry in _paramValues)
            {
                // A null value, such as a missing XML attribute, prints as empty.
                str += "\t" + entry.Key + ": " + entry.Value?.ToString() + Environment.NewLine;
            }

            str += "\t* * * * * * * * * *" + Environment.NewLine;

            str += "\t" + (phaseA != null ? phaseA.ToString() : "NULL") + Environment.NewLine;
            str += "\t" + (phaseB != null ? phaseB.ToString() : "NULL") + Environment.NewLine;
            str += "\t" + (phaseC != null ? phaseC.ToString() : "NULL") + Environment.NewLine;
            str += "\t" + (phaseN != null ? phaseN.ToString() : "NULL") + Environment.NewLine;
            str += "}";

            return str;
        }
    }
}
