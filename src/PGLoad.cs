/*
 * Represents a consumer connected to a node by a descent wire, with its power, cos(fi),
 * coefficient and connection phase, stored through the base class's typed parameter table. It is
 * built from positional values, copied from another load, read from XML attributes, or built from
 * form input. Unlike a line, it holds a single Phase result for the one phase it is connected to,
 * set by setLoses and reset by clearLoses.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace PG04Console
{
    class PGLoad : PGElement
    {
        /// <summary>
        /// The base class reads this table by reflection; "phase" is the only integer parameter, so
        /// it is parsed with int rules on read and on set.
        /// </summary>
        public static Dictionary<string, string> _paramTypes = new Dictionary<string, string>
        {
            { "placement", "string" },
            { "id", "string" },
            { "node", "string" },
            { "descentLength", "double" },
            { "intersection", "double" },
            { "power", "double" },
            { "cosfi", "double" },
            { "Kzap", "double" },
            { "phase", "int" },
        };

        public static Dictionary<string, string> _paramRuNames = new Dictionary<string, string>
        {
            { "placement", "Адрес нагрузки" },
            { "id", "ID" },
            { "node", "№ опоры" },
            { "descentLength", "Длина спуска" },
            { "intersection", "Сечение провода, мм^2" },
            { "power", "Величина нагрузки, кВт" },
            { "cosfi", "cos(fi)" },
            { "Kzap", "Коэф. зап." },
            { "phase", "Фаза присоединения" }
        };

        private Phase loadPhase = null;

        /// <summary>
        /// No id is stored here.
        /// </summary>
        public PGLoad(string placement, string node,
            double descentLength, double intersection, 
            double power, double cosfi, double Kzap,
            int phase
        )
        {
            _paramValues.Add("placement", placement);
            _paramValues.Add("node", node);
            _paramValues.Add("descentLength", descentLength);
            _paramValues.Add("intersection", intersection);
            _paramValues.Add("power", power);
            _paramValues.Add("cosfi", cosfi);
            _paramValues.Add("Kzap", Kzap);
            _paramValues.Add("phase", phase);

        }

        /// <summary>
        /// A parameter missing in the source, such as the id of a positionally built load, stays
        /// missing in the copy.
        /// </summary>
        public PGLoad(PGLoad pgload)
        {
            foreach (var pair in _paramTypes)
                if (pgload.getParamVal(pair.Key) != null)
                    setParamVal(pair.Key, pgload.getParamVal(pair.Key), this.GetType().Name);
        }


        /// <summary>
        /// Missing attributes are stored as null, and values stay raw text until getParamVal parses
        /// them.
        /// </summary>
        public PGLoad(XmlTextReader reader)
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
        /// Unknown keys throw from setParamVal.
        /// </summary>
        public PGLoad(Dictionary<string, string> dict)
        {
            foreach (KeyValuePair<string, string> entry in dict)
            {
                setParamVal(entry.Key, entry.Value, "PGLoad");
            }
        }

        /// <summary>
        /// Returns null until setLoses has been called or after clearLoses.
        /// </summary>
        public Phase getLoses ()
        {
            return loadPhase;
        }

        public void setLoses (Phase phase)
        {            
            loadPhase = phase;
        }

        public void clearLoses ()
        {
            loadPhase = null;
        }

        /// <summary>
        /// Unlike PGLine.ToString, the opening brace is not followed by a newline, and the single
        /// phase result or "NULL" follows the separator line.
        /// </summary>
        public override string ToString()
        {
            string str = string.Empty;

            str += "{";

            foreach (KeyValuePair<string, Object> entry in _paramValues)
            {
                // A null stored value prints as empty.
                str += "\t" + entry.Key + ": " + entry.Value?.ToString() + Environment.NewLine;
            }

             
            str += " * * * * * * * * * * " + Environment.NewLine;               

            str += (loadPhase != null ? loadPhase.ToString() + Environment.NewLine : "NULL" + Environment.NewLine);

            str += "}";


            return str;
        }
    }
}
