using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PG04Console
{
    class Program
    {
        private const int CODE_SUCCESS_RESULT = 100;
        private const int CODE_ERROR_INVALID_NUMBER_ARGS = 201;
        private const int CODE_ERROR_FILE_NOT_EXISTS = 202;
        private const int CODE_ERROR_FAILED_TO_LOAD_SCHEMA_FROM_FILE = 203;
        private const int CODE_ERROR_INVALID_DATA = 204;
        private const int CODE_ERROR_CALCULATION_FAILED = 205;
        static void Main(string[] args)
        {
            
            /* Установка разделителя целой и дробной частей у double - значение . (точка). */
            string lName = Thread.CurrentThread.CurrentCulture.Name;
            // A copy of the current culture, so only the decimal separator changes and the other
            // formatting rules stay.
            CultureInfo ci = new CultureInfo(lName);
            if (ci.NumberFormat.NumberDecimalSeparator != ".")
            {
                // Forces "." so that double parsing and formatting do not depend on the machine's
                // locale.
                ci.NumberFormat.NumberDecimalSeparator = ".";
                Thread.CurrentThread.CurrentCulture = ci;
            }

            /* создание объекта, в котором в конце скрипта будет храниться результат работы */
            JObject jResArgs = new JObject();
            /* если количество аргументов неверно, то возвращаем соответствующую ошибку */
            if (args.Length != 1)
            {
                // записываем в объект результата код и сообщение ошибки
                jResArgs["result"] = "error";
                // Every exit path prints exactly one JSON object carrying result, result_code and
                // the English and Russian messages. 100 means success, 201 to 205 identify the
                // failing stage.
                jResArgs["result_code"] = CODE_ERROR_INVALID_NUMBER_ARGS;
                jResArgs["error_message"] = "Ошибка! Необходимо указать только один аргумент, " +
                    "указывающий путь к файлу схемы!";
                jResArgs["error_message_en"] = "Error! You must specify only one argument that specifies the path to the schema file!";
                // записываем в объект результата данные об ошибке
                //  - аргументы
                JObject jErrData = new JObject();
                JObject jErrArgs = new JObject();
                for (int i = 0; i < args.Length; i++)
                    jErrArgs[i.ToString()] = Path.GetFileName(args[i]);
                jErrData["args"] = jErrArgs;
                jResArgs["error_data"] = jErrData;
                // выводим объект с сообщением и кодом ошибки
                Console.WriteLine(jResArgs);
            }
            else
            {
                string fileName = args[0];
                // если указанного файла не существует
                if (!File.Exists(fileName))
                {
                    // записываем в объект результата код и сообщение ошибки
                    jResArgs["result"] = "error";
                    jResArgs["result_code"] = CODE_ERROR_FILE_NOT_EXISTS;
                    jResArgs["error_message"] = "Ошибка! Указанный файл отсутствует!";
                    jResArgs["error_message_en"] = "Error! The specified file is missing!";
                    // записываем в объект результата данные об ошибке
                    //  - аргументы
                    JObject jErrData = new JObject();
                    JObject jErrArgs = new JObject();
                    for (int i = 0; i < args.Length; i++)
                        jErrArgs[i.ToString()] = Path.GetFileName(args[i]);
                    jErrData["args"] = jErrArgs;
                    jResArgs["error_data"] = jErrData;
                    // выводим объект с сообщением и кодом ошибки
                    Console.WriteLine(jResArgs);
                }
                else // если файл существует то
                {
                    // пробуем загрузить данные из файла
                    try
                    {
                        // loadFromFile swaps in a new static instance, so all later steps must
                        // read PGApp.currentPGInstance, not a reference captured before this call.
                        PGApp.currentPGInstance.loadFromFile(fileName);
                    }
                    catch (Exception)
                    {
                        // записываем в объект результата код и сообщение ошибки
                        jResArgs["result"] = "error";
                        jResArgs["result_code"] = CODE_ERROR_FAILED_TO_LOAD_SCHEMA_FROM_FILE;
                        jResArgs["error_message"] = "Ошибка! Не удалось загрузить данные из файла!";
                        jResArgs["error_message_en"] = "Error! Failed to load data from file!";
                        // записываем в объект результата данные об ошибке
                        //  - аргументы
                        JObject jErrData = new JObject();
                        JObject jErrArgs = new JObject();
                        for (int i = 0; i < args.Length; i++)
                            jErrArgs[i.ToString()] = Path.GetFileName(args[i]);
                        jErrData["args"] = jErrArgs;
                        jResArgs["error_data"] = jErrData;
                        // выводим объект с сообщением и кодом ошибки
                        Console.WriteLine(jResArgs);
                        // завершаем выполнение программы, ввиду ошибки
                        return;
                    }
                    // если данные загружены без ошибок, проверяем данные на корректность
                    // создаем список объектов с ошибками
                    Dictionary<string, Dictionary<string, List<string>>> linesAllErrors = new Dictionary<string, Dictionary<string, List<string>>>();
                    Dictionary<string, Dictionary<string, List<string>>> loadsAllErrors = new Dictionary<string, Dictionary<string, List<string>>>();
                    Dictionary<string, Dictionary<string, List<string>>> powergridAllErrors = new Dictionary<string, Dictionary<string, List<string>>>();
                    try
                    {
                        // проверяем введенные данные
                        PGApp.currentPGInstance.checkData(out linesAllErrors, out loadsAllErrors, out powergridAllErrors);
                    }
                    catch (Exception)
                    {
                        // если данные некорректны записываем соответствующую информацию в результат
                        // записываем в объект результата код и сообщение ошибки
                        jResArgs["result"] = "error";
                        jResArgs["result_code"] = CODE_ERROR_INVALID_DATA;
                        jResArgs["error_message"] = "Ошибка! Некоторые данные введены некорректно!";
                        jResArgs["error_message_en"] = "Error! Some data entered incorrectly!";

                        // конвертация информации об ошибках по линиям в нативный объект JSON библиотеки
                        JObject objLinesErrors = new JObject();
                        // Each key such as "0~1~2" becomes a JSON property whose value maps each
                        // parameter name to an array of messages.
                        foreach (KeyValuePair<string, Dictionary<string, List<string>>> lineErrs in linesAllErrors)
                        {
                            JObject objLineErrs = new JObject();
                            foreach (KeyValuePair<string, List<string>> elemErrs in lineErrs.Value)
                            {
                                objLineErrs[elemErrs.Key] = new JArray(elemErrs.Value);
                            }
                            objLinesErrors[lineErrs.Key] = objLineErrs;
                        }
                        // конвертация информации об ошибках по нагрузкам в нативный объект JSON библиотеки
                        JObject objLoadsErrors = new JObject();
                        foreach (KeyValuePair<string, Dictionary<string, List<string>>> loadErrs in loadsAllErrors)
                        {
                            JObject objLoadErrs = new JObject();
                            foreach (KeyValuePair<string, List<string>> elemErrs in loadErrs.Value)
                            {
                                objLoadErrs[elemErrs.Key] = new JArray(elemErrs.Value);
                            }
                            objLoadsErrors[loadErrs.Key] = objLoadErrs;
                        }
                        // конвертация информации об ошибках по ПС в нативный объект JSON библиотеки
                        JObject objPowergridErrors = new JObject();
                        // The "powergrid" entry exists only when the network parameters failed, so
                        // an empty object is written otherwise.
                        if (powergridAllErrors.ContainsKey("powergrid"))
                        {
                            foreach (KeyValuePair<string, List<string>> elemErrs in powergridAllErrors["powergrid"])
                            {
                                objPowergridErrors[elemErrs.Key] = new JArray(elemErrs.Value);
                            }
                        }
                        // перенос информации в объект json результата
                        jResArgs["validation_errors"] = new JObject();
                        jResArgs["validation_errors"]["lines"] = objLinesErrors;
                        jResArgs["validation_errors"]["loads"] = objLoadsErrors;
                        jResArgs["validation_errors"]["powergrid"] = objPowergridErrors;

                        // записываем в объект результата данные об ошибке
                        //  - аргументы
                        JObject jErrData = new JObject();
                        JObject jErrArgs = new JObject();
                        for (int i = 0; i < args.Length; i++)
                            jErrArgs[i.ToString()] = Path.GetFileName(args[i]);
                        jErrData["args"] = jErrArgs;
                        jResArgs["error_data"] = jErrData;
                        // выводим объект с сообщением и кодом ошибки
                        Console.WriteLine(jResArgs);
                        return;
                    }
                    // если данные корректны получены, выполняем расчет
                    // используем средний ток в качестве входного, т.к. расчет будет проводиться формулами, учитывающими закон распределения
                    MathPG04 pg = new MathPG04(PGApp.currentPGInstance, InputedLoadType.averageLoad);
                    Dictionary<string, string> results = new Dictionary<string, string>();
                    try
                    {
                        // запускам расчет, заполнение результирующих полей для сети, линий и нагрузок
                        results = pg.getCalculationResults();
                        // также заполянем потери для линий и нагрузок
                        pg.setLosesToLines();
                        pg.setLosesToLoads();
                    }
                    catch (Exception exc)
                    {
                        // записываем в объект результата код и сообщение ошибки
                        jResArgs["result"] = "error";
                        jResArgs["result_code"] = CODE_ERROR_CALCULATION_FAILED;
                        jResArgs["error_message"] = "Ошибка! Не удалось выполнить расчет!";
                        // Only this error path includes the exception text.
                        jResArgs["error_details"] = exc.Message;
                        jResArgs["error_message_en"] = "Error! The calculation failed!";
                        // записываем в объект результата данные об ошибке
                        //  - аргументы
                        JObject jErrData = new JObject();
                        JObject jErrArgs = new JObject();
                        for (int i = 0; i < args.Length; i++)
                            jErrArgs[i.ToString()] = Path.GetFileName(args[i]);
                        jErrData["args"] = jErrArgs;
                        // данные схемы
                        try
                        {
                            // The serialised schema is best-effort; a failure here must not
                            // replace the original error response.
                            jErrData["pg_schema"] = PGApp.currentPGInstance.toXMLString();
                        }
                        catch (Exception)
                        {
                            jErrData["pg_schema"] = "undefined schema";
                        }
                        jResArgs["error_data"] = jErrData;
                        // выводим объект с сообщением и кодом ошибки
                        Console.WriteLine(jResArgs);
                        return;
                    }
                    
                    // если ошибок не возникло,
                    // устанавливаем код о успешном выполнении расчета
                    jResArgs["result"] = "success";
                    jResArgs["result_code"] = CODE_SUCCESS_RESULT;
                    jResArgs["comment"] = "Расчет успешно выполнен!";
                    jResArgs["comment_en"] = "The calculation was successfully completed!";
                    // данные об успешном расчете
                    JObject jSuccessData = new JObject();
                    JObject jSuccessArgs = new JObject();
                    for (int i = 0; i < args.Length; i++)
                        jSuccessArgs[i.ToString()] = Path.GetFileName(args[i]);
                    jSuccessData["args"] = jSuccessArgs;
                    // данные схемы
                    try
                    {
                        jSuccessData["pg_schema"] = PGApp.currentPGInstance.toXMLString();
                    }
                    catch (Exception)
                    {
                        jSuccessData["pg_schema"] = "undefined schema";
                    }
                    jResArgs["success_data"] = jSuccessData;
                    // данные о результатах расчета
                    jResArgs["calc_data"] = new JObject();
                    jResArgs["calc_data"]["powergrid"] = new JObject();
                    jResArgs["calc_data"]["lines"] = new JObject();
                    jResArgs["calc_data"]["loads"] = new JObject();
                    foreach (KeyValuePair<string, string> kvp in results) {
                        jResArgs["calc_data"]["powergrid"][kvp.Key] = kvp.Value;
                    }
                    foreach (var line in PGApp.currentPGInstance.getLines()) {
                        // Lines are keyed by their "id" parameter. If ids are missing or
                        // duplicated, later entries overwrite earlier ones.
                        jResArgs["calc_data"]["lines"][line.getParamVal("id", "")] = new JObject();
                        // Four entries per line, indices 0 to 3; each is passed to getLoses as a
                        // phase number.
                        for (int i = 0; i <= 3; i++) {
                            JObject lineLoses = new JObject();
                            lineLoses["voltage"] = Math.Round(line.getLoses(i).voltage, AppSettings.outputCalculationPrecision);
                            lineLoses["amperage"] = Math.Round(line.getLoses(i).amperage, AppSettings.outputCalculationPrecision);
                            lineLoses["loses"] = Math.Round(line.getLoses(i).loses, AppSettings.outputCalculationPrecision);
                            jResArgs["calc_data"]["lines"][line.getParamVal("id", "")][i.ToString()] = lineLoses;
                        }
                    }
                    foreach (var load in PGApp.currentPGInstance.getLoads()) {
                        jResArgs["calc_data"]["loads"][load.getParamVal("id", "")] = new JObject();
                        JObject loadLoses = new JObject();
                        loadLoses["voltage"] = Math.Round(load.getLoses().voltage, AppSettings.outputCalculationPrecision);
                        loadLoses["amperage"] = Math.Round(load.getLoses().amperage, AppSettings.outputCalculationPrecision);
                        jResArgs["calc_data"]["loads"][load.getParamVal("id", "")] = loadLoses;
                    }
                    // выводим объект с сообщением об успехе и кодом
                    Console.WriteLine(jResArgs);
                }
            }
        }
    }
}
