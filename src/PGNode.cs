/*
 * Represents a support point that lines start and finish at and loads attach to, with a name and
 * an id. A new node and a copied node each get a freshly generated id, while a node read from XML
 * keeps the id stored in its attributes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace PG04Console
{
    class PGNode : PGElement
    {
        public static Dictionary<string, string> _paramTypes = new Dictionary<string, string>
        {
            { "name", "string" },
            { "id", "string" }
        };
        public static Dictionary<string, string> _paramRuNames = new Dictionary<string, string>
        {
            { "name", "Наименование" },
            { "id", "ID" }
        };

        public PGNode (string name)
        {
            _paramValues.Add("name", name);
            _paramValues.Add("id", getNewNodeId() );

        }

        /// <summary>
        /// Copies the name and then overwrites the copied id with a new one, so the copy never
        /// shares its source's id.
        /// </summary>
        public PGNode(PGNode pgnode)
        {
            foreach (var pair in _paramTypes)
                setParamVal(pair.Key, pgnode.getParamVal(pair.Key), this.GetType().Name);

            setParamVal("id", getNewNodeId(), this.GetType().Name);
        }


        public PGNode(XmlTextReader reader)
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
        /// Joins two random file names with their dots removed, 11 characters each, and the current
        /// Unix time in milliseconds from UnixtimeHelper.
        /// </summary>
        protected static string getNewNodeId ()
        {
            return Path.GetRandomFileName().Replace(".", "") + Path.GetRandomFileName().Replace(".", "") + UnixtimeHelper.unixtimeMilliseconds().ToString();
        }
    }
}
