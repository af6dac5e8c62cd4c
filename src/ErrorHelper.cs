/*
 * Builds a readable multi-line message from a map of parameter names to their error lists. For
 * each parameter with at least one error, it writes a heading, then each error on a tab-indented
 * line starting with "- " and ending with ";", then a blank line. The type string chooses which
 * class's _paramRuNames table turns the key into the heading, and any other type uses the raw key.
 */
using System;
using System.Collections.Generic;

namespace PG04Console
{
    class ErrorHelper
    {
        public static string getMessageByErrors(Dictionary<string, List<string>> errors, string type)
        {
            string message = "";
            foreach (KeyValuePair<string, List<string>> entry in errors) {
                // A parameter with an empty list adds nothing at all, neither a heading nor a
                // trailing blank line.
                if (entry.Value.Count > 0) {
                    switch (type) {
                        case "PowerGrid":
                            message += PowerGrid._paramRuNames[entry.Key] + ":" + Environment.NewLine;
                            break;
                        case "PGLine":
                            message += PGLine._paramRuNames[entry.Key] + ":" + Environment.NewLine;
                            break;
                        case "PGNode":
                            message += PGNode._paramRuNames[entry.Key] + ":" + Environment.NewLine;
                            break;
                        case "PGLoad":
                            message += PGLoad._paramRuNames[entry.Key] + ":" + Environment.NewLine;
                            break;
                        default:
                            message += entry.Key + ":" + Environment.NewLine;
                            break;
                    }
                }
                
                foreach (string s in entry.Value)
                    message += "\t- " + s + ";" + Environment.NewLine;
                
                if (entry.Value.Count > 0) {
                    message += Environment.NewLine;
                }
            }
            
            return message;
        }
    }
}
