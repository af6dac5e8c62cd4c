/*
 * Gives grid elements a string-keyed store of parameter values, where each subclass declares its
 * allowed names and their types in public static tables that this class finds by reflection.
 * Values go in through setParamVal, which parses them to the declared type, or through the
 * subclass constructors, and come out through getParamVal, which reparses them on every read.
 * Dynamic member access (element.length = 0.5) routes through the same two methods. validate
 * checks raw string input against the same tables before an element is built from it, and toJSON
 * and toXML serialize the stored values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Dynamic;

namespace PG04Console
{
    class PGElement: DynamicObject
    {
        protected Dictionary<string, Object> _paramValues = new Dictionary<string, Object>();

        static string[] _allowedParamTypes = new string[] { "bool", "int", "double", "string" };
        static string defaultParamType = "string"; // если не указан тип поля, то считается, что это строка

        /// <summary>
        /// This base-class table is a separate, empty field from the subclasses' public ones, so
        /// getParamVal and getAllParamNames read the subclass's table by reflection instead.
        /// </summary>
        protected static Dictionary<string, string> _paramTypes = new Dictionary<string, string>();
        protected static Dictionary<string, string> _paramRuNames = new Dictionary<string, string>();

        /// <summary>
        /// Reads the value at the given position in the dictionary's enumeration; any failure,
        /// including an index outside the stored count, returns an empty string instead of
        /// throwing.
        /// </summary>
        public object this[int indx] // индексатор
        {
            get {
                try
                {
                    string tKey = _paramValues.ElementAt(indx).Key;
                    return getParamVal(tKey);
                }
                catch (Exception)
                {
                    return "";
                }


            }
        }

        /// <summary>
        /// The second argument only selects this overload by its type and is never read; Convert
        /// turns a null result into an empty string, so a missing or unparseable parameter reads as
        /// "".
        /// </summary>
        public string getParamVal(string paramName, string x)
        {

            return Convert.ToString(getParamVal(paramName));
        }

        /// <summary>
        /// A null result from getParamVal converts to 0, so a missing or unparseable value is
        /// indistinguishable from zero.
        /// </summary>
        public double getParamVal(string paramName, double x)
        {

            return Convert.ToDouble(getParamVal(paramName));
        }

        /// <summary>
        /// A null result converts to 0.
        /// </summary>
        public int getParamVal(string paramName, int x)
        {
            return Convert.ToInt32(getParamVal(paramName));
        }

        /// <summary>
        /// A null result converts to false.
        /// </summary>
        public bool getParamVal(string paramName, bool x)
        {
            return Convert.ToBoolean(getParamVal(paramName));
        }

        /// <summary>
        /// Returns the stored value parsed to the type declared by the concrete subclass, or null
        /// when the name is not stored, the stored value is null, or it does not parse as the
        /// declared type.
        /// </summary>
        public object getParamVal(string paramName)
        {
            string tParamType;


            try
            {
                try
                {
                    // Looks up the public static table on the runtime type, such as PGLine,
                    // because the protected base table of the same name is empty.
                    tParamType = ((Dictionary<string, string>)GetType().GetField("_paramTypes").GetValue(null))[paramName];
                }
                catch (KeyNotFoundException)
                {
                    // A name the subclass does not declare is treated as a string; if it is also
                    // absent from the stored values, the outer catch returns null.
                    tParamType = defaultParamType;
                }



                if (!_allowedParamTypes.Contains(tParamType))
                {
                    return null;
                }



                switch (tParamType)
                {
                    case "string":
                        return _paramValues[paramName]?.ToString();



                    case "int":
                        int parInt;
                        // The stored value is turned back into text and reparsed, so values loaded
                        // from XML as raw strings and values already stored as numbers both come
                        // out typed.
                        bool resParInt = int.TryParse(_paramValues[paramName]?.ToString(), out parInt);

                        if (resParInt)
                        {
                            return parInt;
                        }
                        else
                        {
                            return null;
                        }

                    case "bool":
                        bool parBool;
                        bool resParBool = bool.TryParse(_paramValues[paramName]?.ToString(), out parBool);

                        if (resParBool)
                        {
                            return parBool;
                        }
                        else
                        {
                            return null;
                        }

                    case "double":
                        double parDouble;
                        bool resParDouble = double.TryParse(_paramValues[paramName]?.ToString(), out parDouble);

                        if (resParDouble)
                        {
                            return parDouble;
                        }
                        else
                        {
                            return null;
                        }



                    default:
                        return null;
                }
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }
        /// <summary>
        /// Converts the value to the type the named class declares for this parameter and stores
        /// it, overwriting any earlier value; a parse failure throws FormatException, a null value
        /// throws on ToString, and an undeclared name throws with a message naming the parameter
        /// and class.
        /// </summary>
        public void setParamVal(string paramName, Object value, string childClassName)
        {

            // Accepts a full type name as passed by TrySetMember: "PG04Console.PGLine" becomes
            // "PGLine".
            if (childClassName.IndexOf(".") > -1) childClassName = childClassName.Split('.')[1];

            Type elementType = Type.GetType("PG04Console." + childClassName);
            Dictionary<string, string> paramTypes = (Dictionary<string, string>)elementType.GetField("_paramTypes").GetValue(null);

            if (paramTypes.ContainsKey(paramName))
            {
                switch (paramTypes[paramName])
                {
                    case "int":
                        value = int.Parse(value.ToString());
                        break;

                    case "double":
                        value = double.Parse(value.ToString());
                        break;

                    case "bool":
                        value = bool.Parse(value.ToString());
                        break;

                    case "string":
                    default:
                        value = value.ToString();
                        break;
                }


                _paramValues[paramName] = value;

            }
            else throw new Exception("Параметр " + paramName + " отсутствует у элемента " + childClassName + "!");

        }

        public string toJSON()
        {
            List<string> JSONParts = new List<string>();            

            foreach(var pair in _paramValues)
            {
                // Each value is quoted as a string whatever its type, so a length of 0.5 is
                // written as "length" : "0.5", and a null value as "".
                JSONParts.Add("\"" + pair.Key + "\" : \"" + pair.Value +"\"");
            }

            string res = "{" + String.Join(", ", JSONParts) + "}";

            return res;
        }

        public string toXML()
        {
            string res = "";
            // Trace for a PGLine: the type name "PG04Console.PGLine" loses two characters to
            // "04Console.PGLine", and the split then leaves "PGLine" as the tag name.
            string elementName = this.GetType().ToString().Substring(2);
            if (elementName.IndexOf(".") > -1) elementName = elementName.Split('.')[1];

            List<string> XMLParts = new List<string>();

            foreach (var pair in _paramValues)
            {
                XMLParts.Add(pair.Key + "=\"" + ((pair.Value != null) ? pair.Value.ToString() : "") + "\"");
            }

            res = "<" + elementName + " " + String.Join(" ", XMLParts) + "/>";            

            return res;
        }

        /// <summary>
        /// Lists the declared parameter names of the class, not the ones stored on an instance; the
        /// argument must be the short class name, since no namespace prefix is stripped here.
        /// </summary>
        public static List<string> getAllParamNames (string childClassName)
        {
            List<string> res = new List<string>();
            Dictionary<string, string> paramTypes = (Dictionary<string, string>)Type.GetType("PG04Console." + childClassName).GetField("_paramTypes").GetValue(null);

            foreach (KeyValuePair<string, string> entry in paramTypes)
            {
                res.Add(entry.Key);
            }

            return res;
        }

        /// <summary>
        /// Returns the live dictionary, so changes a caller makes to it change this element.
        /// </summary>
        public Dictionary<string, Object> getParamValues ()
        {
            return _paramValues;
        }

        /// <summary>
        /// Checks raw form input before an element is built from it; string parameters are never
        /// checked, and the input must hold a key for every declared non-string parameter,
        /// otherwise the lookup throws KeyNotFoundException.
        /// </summary>
        static public bool validate (Dictionary<string, string> dict, string childClassName, out Dictionary<string, List<string> > _errors)
        {
            if (childClassName.IndexOf(".") > -1) childClassName = childClassName.Split('.')[1];

            Type elementType = Type.GetType("PG04Console." + childClassName);
            Dictionary<string, string> paramTypes = (Dictionary<string, string>)elementType.GetField("_paramTypes").GetValue(null);
            Dictionary<string, string> paramRuNames = (Dictionary<string, string>)elementType.GetField("_paramRuNames").GetValue(null);

            // Always assigned, so the caller gets an empty dictionary when the input is valid;
            // messages are grouped under the parameter name and use the class's display name.
            _errors = new Dictionary<string, List<string> >();


            bool isValid = true;




            foreach (KeyValuePair<string, string> entry in paramTypes)
            {
                switch (entry.Value)
                {
                    case "int":
                        if (!PGValidator.validateInt( dict[entry.Key] ) )
                        {
                            isValid = false;

                            if (!_errors.ContainsKey(entry.Key)) _errors.Add(entry.Key, new List<string>() );
                            _errors[entry.Key].Add("Параметр \"" + paramRuNames[entry.Key] + "\" должен представлять собой целое число");
                        }

                        break;

                    case "double":
                        if (!PGValidator.validateDouble(dict[entry.Key]))
                        {
                            isValid = false;

                            if (!_errors.ContainsKey(entry.Key)) _errors.Add(entry.Key, new List<string>());
                            _errors[entry.Key].Add("Параметр \"" + paramRuNames[entry.Key] + "\" должен представлять собой вещественное число");
                        }
                        break;

                    case "bool":
                        if (!PGValidator.validateBoolean(dict[entry.Key]))
                        {
                            isValid = false;

                            if (!_errors.ContainsKey(entry.Key)) _errors.Add(entry.Key, new List<string>());
                            _errors[entry.Key].Add("Параметр \"" + paramRuNames[entry.Key] + "\" должен представлять собой булевское значение (True или False)");
                        }
                        break;
                }
            }


            return isValid;
        }

        /// <summary>
        /// Always reports success, so a bad name or value surfaces as the exception thrown by
        /// setParamVal rather than a binder error.
        /// </summary>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            setParamVal(binder.Name, value, this.GetType().ToString());

            return true;
        }

        /// <summary>
        /// Always reports success, so reading an unknown member gives null instead of a runtime
        /// binder exception.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = getParamVal(binder.Name);

            return true;
        }
     }
}
