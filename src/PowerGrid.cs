/*
 * Holds one feeder: its grid-wide parameters in the inherited _paramValues, plus the lists of
 * lines and loads. loadFromFile reads an XML schema into a fresh instance and publishes it as
 * PGApp.currentPGInstance, and toXMLDocument writes the same layout back. checkData validates
 * every element and the grid parameters before a calculation. Afterwards the per-element loss
 * setters and calcResults hold the output. The expected order is load, check, calculate and set
 * losses, then serialize; clearLoses and clearCalcResults reset the output without touching the
 * input data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;

namespace PG04Console {
    class PowerGrid : PGElement {
        public const string FILE_EXT = "pgl";
        protected const double defaultPhaseVoltage = 240;
        protected const double defaultTotalLoadChange = 1;
        protected const double defaultTotalKzapChange = 0.2;
        protected const double defaultTotalDays = 30;
        protected const string defaultName = "Безымянный фидер";
        /// <summary>
        /// Replaced as a whole by setCalcResults and clearCalcResults rather than edited in place.
        /// </summary>
        protected Dictionary<string, string> calcResults = new Dictionary<string, string>();
        protected List<PGLine> lines = new List<PGLine>();
        /// <summary>
        /// Returns the live list, so callers that add or remove items change this grid directly.
        /// </summary>
        public List<PGLine> getLines() { return lines; }
        protected List<PGLoad> loads = new List<PGLoad>();
        public List<PGLoad> getLoads() { return loads; }
        /// <summary>
        /// Its keys are the only attributes loadFromFile copies from the PowerGrid element, and
        /// they must match the keys the constructor puts into _paramValues.
        /// </summary>
        public static Dictionary<string, string> _paramTypes = new Dictionary<string, string> {
            { "name",  "string" },
            { "voltageA", "double" },
            { "voltageB", "double" },
            { "voltageC", "double" },
            { "totalLoadChange", "double" },
            { "totalKzapChange", "double" },
            { "totalDays", "double" },
        };
        /// <summary>
        /// Display labels keyed the same way as _paramTypes.
        /// </summary>
        public static Dictionary<string, string> _paramRuNames = new Dictionary<string, string> {
            { "name", "Название сети" },
            { "voltageA", "Напряжение источника, фаза A, В" },
            { "voltageB", "Напряжение источника, фаза B, В" },
            { "voltageC", "Напряжение источника, фаза C, В" },
            { "totalLoadChange", "Общее изменение нагрузки, о.е." },
            { "totalKzapChange", "Общее изменение коэф. заполнения, о.е." },
            { "totalDays", "Количество дней для расчета" },
        };
        /// <summary>
        /// Every parameter goes into _paramValues under a fixed key; toXMLDocument later writes
        /// each entry as an attribute, whatever its runtime type.
        /// </summary>
        public PowerGrid(string name = defaultName, double voltageA = defaultPhaseVoltage, double voltageB = defaultPhaseVoltage, double voltageC = defaultPhaseVoltage, double totalLoadChange = defaultTotalLoadChange, double totalKzapChange = defaultTotalKzapChange, double totalDays = defaultTotalDays) {
            _paramValues.Add("name", name);
            _paramValues.Add("voltageA", voltageA);
            _paramValues.Add("voltageB", voltageB);
            _paramValues.Add("voltageC", voltageC);
            _paramValues.Add("totalLoadChange", totalLoadChange);
            _paramValues.Add("totalKzapChange", totalKzapChange);
            _paramValues.Add("totalDays", totalDays);
        }
        /// <summary>
        /// The runtime type name is namespace-qualified, so "PG04Console.PGLine" splits to
        /// "PGLine"; objects of any other type fall to default and are silently ignored.
        /// </summary>
        public void addElem(object elem) {
            var tEl = elem.GetType().ToString();
            if (tEl.IndexOf(".") > -1)
                tEl = tEl.Split('.')[1];
            switch (tEl) {
                case "PGLine":
                    lines.Add((PGLine)elem);
                    break;
                case "PGLoad":
                    loads.Add((PGLoad)elem);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// A negative index throws, but an index past the end only returns false. For example, with
        /// 3 lines, index 3 gives 3 &gt;= 4, which is false, so nothing is removed. An unknown
        /// elemType also returns false.
        /// </summary>
        public bool deleteElem(string elemType, int indx) {
            if (indx < 0) throw new Exception("Недопустимое значение индекса (" + indx + ")");
            switch (elemType) {
                case "PGLine":
                    if (lines.Count() >= (indx + 1)) {
                        lines.RemoveAt(indx);
                        return true;
                    }
                    break;
                case "PGLoad":
                    if (loads.Count() >= (indx + 1)) {
                        loads.RemoveAt(indx);
                        return true;
                    }
                    break;
                default:
                    break;
            }
            return false;
        }
        /// <summary>
        /// The out dictionaries are assigned first and filled as errors are found, and out
        /// arguments are by reference. So a caller that catches the exception thrown at the end
        /// still sees all collected errors, which is how the console entry point builds its
        /// validation_errors output.
        /// </summary>
        public void checkData(out Dictionary<string, Dictionary<string, List<string>>> linesAllErrors, out Dictionary<string, Dictionary<string, List<string>>> loadsAllErrors, out Dictionary<string, Dictionary<string, List<string>>> powergridAllErrors) {
            linesAllErrors = new Dictionary<string, Dictionary<string, List<string>>>();
            loadsAllErrors = new Dictionary<string, Dictionary<string, List<string>>>();
            powergridAllErrors = new Dictionary<string, Dictionary<string, List<string>>>();
            bool hasErrors = false;
            List<string> errorsMsgs = new List<string>();
            Dictionary<string, List<string>> errMsgs = new Dictionary<string, List<string>>();
            Dictionary<string, string> tempData;
            // Counts from 1 for the user-facing message; the dictionary key uses lineNum-1, which
            // is the element's zero-based list index.
            int lineNum = 0;
            foreach (PGLine line in lines) {
                lineNum++;
                // Missing parameters become empty strings, so validate receives a value for every
                // expected key instead of an absent entry.
                tempData = new Dictionary<string, string>() {
                    {"startNode",  line.getParamVal("startNode") != null ? line.getParamVal("startNode", "") : "" },
                    {"finishNode",  line.getParamVal("finishNode") != null ? line.getParamVal("finishNode", "") : "" },
                    {"length" , line.getParamVal("length") != null ? line.getParamVal("length", "") : "" },
                    {"intersection" , line.getParamVal("intersection") != null ? line.getParamVal("intersection", "") : "" },
                    {"intersectionNeutral" , line.getParamVal("intersectionNeutral") != null ? line.getParamVal("intersectionNeutral", "") : "" },
                    {"inductiveResistance" , line.getParamVal("inductiveResistance") != null ? line.getParamVal("inductiveResistance", "") : "" },
                };
                errMsgs = new Dictionary<string, List<string>>();
                if (!validate(tempData, "PGLine", out errMsgs)) {
                    hasErrors = true;
                    errorsMsgs.Add("Линия " + lineNum + ") :" + Environment.NewLine + ErrorHelper.getMessageByErrors(errMsgs, "PGLine"));
                    // The key has the form index~startNode~finishNode; for example, the second
                    // line running from node 3 to node 4 becomes "1~3~4". The index keeps the key
                    // unique even when two lines share both nodes, so Add does not hit a
                    // duplicate.
                    linesAllErrors.Add((lineNum-1) + "~" + tempData["startNode"] + "~" + tempData["finishNode"], errMsgs);
                }
            }
            lineNum = 0;
            foreach (PGLoad load in loads) {
                lineNum++;
                tempData = new Dictionary<string, string>() {
                    {"placement",  load.getParamVal("placement") != null ? load.getParamVal("placement", "") : "" },
                    {"node",  load.getParamVal("node") != null ? load.getParamVal("node", "") : "" },
                    {"descentLength",  load.getParamVal("descentLength") != null ? load.getParamVal("descentLength", "") : "" },
                    {"intersection",  load.getParamVal("intersection") != null ? load.getParamVal("intersection", "") : "" },
                    {"power",  load.getParamVal("power") != null ? load.getParamVal("power", "") : "" },
                    {"cosfi",  load.getParamVal("cosfi") != null ? load.getParamVal("cosfi", "") : "" },
                    {"Kzap",  load.getParamVal("Kzap") != null ? load.getParamVal("Kzap", "") : "" },
                    {"phase",  load.getParamVal("phase") != null ? load.getParamVal("phase", "") : "" },
                };
                errMsgs = new Dictionary<string, List<string>>();
                if (!validate(tempData, "PGLoad", out errMsgs)) {
                    hasErrors = true;
                    errorsMsgs.Add("Нагрузка " + lineNum + ") :" + Environment.NewLine + ErrorHelper.getMessageByErrors(errMsgs, "PGLoad"));
                    // Key has the form index~node~placement, with the same zero-based index as the
                    // line keys.
                    loadsAllErrors.Add((lineNum - 1) + "~" + tempData["node"] + "~" + tempData["placement"], errMsgs);
                }
            }
            // The grid name is not passed to validate, so any name is accepted.
            Dictionary<string, string> pgData = new Dictionary<string, string>() {
                    {"voltageA",  getParamVal("voltageA", "") },
                    {"voltageB",  getParamVal("voltageB", "") },
                    {"voltageC",  getParamVal("voltageC", "") },
                    {"totalLoadChange",  getParamVal("totalLoadChange", "") },
                    {"totalKzapChange",  getParamVal("totalKzapChange", "") },
                    {"totalDays",  getParamVal("totalDays", "") },
                };
            errMsgs = new Dictionary<string, List<string>>();
            if (!validate(pgData, "PowerGrid", out errMsgs)) {
                hasErrors = true;
                errorsMsgs.Add("Параметры сети содержат ошибки:" + Environment.NewLine + ErrorHelper.getMessageByErrors(errMsgs, "PowerGrid"));
                powergridAllErrors.Add("powergrid", errMsgs);
            }
            // The exception is raised only after every line, load and grid parameter has been
            // checked, so one call reports all problems at once.
            if (hasErrors)
                throw new Exception("Введенные данные содержат ошибки! Проверьте параметры линий и/или нагрузок!" + Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, errorsMsgs));
        }
        /// <summary>
        /// The loop walks every node in document order and reacts only to PowerGrid, PGLine and
        /// PGLoad elements, wherever they sit. The "lines" and "loads" wrappers written by
        /// toXMLDocument fall through to default. Errors from reading or parsing propagate to the
        /// caller; the method itself only ever returns true.
        /// </summary>
        public bool loadFromFile(string fileName) {
            PowerGrid tempPG = new PowerGrid();
            using XmlTextReader reader = new XmlTextReader(fileName);
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            reader.XmlResolver = null;
            while (reader.Read()) {
                switch (reader.NodeType) {
                    case XmlNodeType.Element:
                        switch (reader.Name) {
                            case "PowerGrid":
                                foreach (KeyValuePair<string, string> param in _paramTypes) {
                                    try {
                                        // GetAttribute returns null for an absent attribute, and
                                        // present values are stored as strings rather than
                                        // doubles; checkData and toXMLDocument both tolerate null.
                                        tempPG._paramValues[param.Key] = reader.GetAttribute(param.Key);
                                    }
                                    catch (Exception) { }
                                }
                                break;
                            case "PGLine":
                                // The element constructors are handed the reader while it is
                                // positioned on their element, so they can read its attributes.
                                tempPG.addElem(new PGLine(reader));
                                break;
                            case "PGLoad":
                                tempPG.addElem(new PGLoad(reader));
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }
            reader.Close();
            // The current object is left unchanged and the new one replaces the global instance.
            // Code holding the old reference must re-read PGApp.currentPGInstance to see the
            // loaded data.
            PGApp.currentPGInstance = tempPG;
            return true;
        }
        /// <summary>
        /// Any failure from building or saving the document is rethrown to the caller, so false is
        /// never returned.
        /// </summary>
        public bool saveToFile(string fileName) {
            try {
                XmlDocument xdoc = toXMLDocument();
                xdoc.Save(fileName);
                return true;
            }
            catch (Exception exc) {
                throw exc;
            }
        }
        public string toXMLString() {
            XmlDocument xdoc = toXMLDocument();
            using (StringWriter sw = new StringWriter()) {
                using (XmlWriter xw = XmlWriter.Create(sw)) {
                    xdoc.WriteTo(xw);
                    // Flushing before reading the StringBuilder ensures buffered output is
                    // included in the returned text.
                    xw.Flush();
                    return sw.GetStringBuilder().ToString();
                }
            }
        }
        /// <summary>
        /// Writes the same element and attribute names that loadFromFile reads back. A null
        /// parameter value, such as an attribute absent from the loaded file, is written empty.
        /// </summary>
        public XmlDocument toXMLDocument() {
            // Produces a root PowerGrid element with the grid attributes and two children, "lines"
            // and "loads", each holding one element per item in list order.
            XmlDocument xdoc = new XmlDocument();
            // создаем корневой узел
            XmlNode powerGridNode = xdoc.CreateElement("PowerGrid");
            // создаем атрибут
            foreach (KeyValuePair<string, dynamic> kvp in _paramValues) {
                XmlAttribute attr = xdoc.CreateAttribute(kvp.Key);
                attr.Value = kvp.Value?.ToString() ?? "";
                // добавляем атрибут к корневому узлу
                powerGridNode.Attributes.Append(attr);
            }
            // добавляем корневой узел в документ xml
            xdoc.AppendChild(powerGridNode);

            // создаем дочерний элемент для линий
            XmlNode linesNode = xdoc.CreateElement("lines");
            // добавляем в корневой узел
            powerGridNode.AppendChild(linesNode);
            foreach (PGLine line in lines) {
                XmlNode lineNode = xdoc.CreateElement("PGLine");
                // создаем атрибут
                foreach (KeyValuePair<string, dynamic> kvp in line.getParamValues()) {
                    XmlAttribute attr = xdoc.CreateAttribute(kvp.Key);
                    attr.Value = kvp.Value?.ToString() ?? "";
                    // добавляем атрибут к узлу линии
                    lineNode.Attributes.Append(attr);
                }
                // добавляем в узел линий
                linesNode.AppendChild(lineNode);
            }
            // создаем дочерний элемент для лоадов
            XmlNode loadsNode = xdoc.CreateElement("loads");
            // добавляем в корневой узел
            powerGridNode.AppendChild(loadsNode);
            foreach (PGLoad load in loads) {
                XmlNode loadNode = xdoc.CreateElement("PGLoad");
                // создаем атрибут
                foreach (KeyValuePair<string, dynamic> kvp in load.getParamValues()) {
                    XmlAttribute attr = xdoc.CreateAttribute(kvp.Key);
                    attr.Value = kvp.Value?.ToString() ?? "";
                    // добавляем атрибут к узлу нагрузки
                    loadNode.Attributes.Append(attr);
                }
                // добавляем в узел нагрузок
                loadsNode.AppendChild(loadNode);
            }

            return xdoc;
        }
        /// <summary>
        /// Any exception, including an out-of-range index, is swallowed, so a bad index produces no
        /// error.
        /// </summary>
        public void setLosesToLine(int indx, int phaseNum, Phase phase) {
            try {
                lines[indx].setLoses(phaseNum, phase);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Same swallowing of errors as setLosesToLine, but loads take no phase number.
        /// </summary>
        public void setLosesToLoad(int indx, Phase phase) {
            try {
                loads[indx].setLoses(phase);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Resets the stored losses on every line and load; input parameters and calcResults are
        /// unaffected.
        /// </summary>
        public void clearLoses() {
            foreach (var line in lines) {
                line.clearLoses();
            }
            foreach (var load in loads) {
                load.clearLoses();
            }
        }
        public void setCalcResults(Dictionary<string, string> res) {
            // Keeps the caller's dictionary reference, so later changes the caller makes to it
            // show up here.
            calcResults = res;
        }
        public Dictionary<string, string> getCalcResults() {
            return calcResults;
        }
        public void clearCalcResults() {
            // A new dictionary is assigned instead of clearing the old one, so references
            // previously returned by getCalcResults keep their contents.
            calcResults = new Dictionary<string, string>();
        }
    }
}
