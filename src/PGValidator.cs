namespace PG04Console
{
    class PGValidator
    {      
        /// <summary>
        /// Parsing uses the current culture, matching how getParamVal later reads the stored text.
        /// </summary>
        static public bool validateInt (string str)
        {
            int n;

            bool isNumeric = int.TryParse(str, out n);

            return isNumeric;
        }

        static public bool validateDouble (string str)
        {
            double n;

            bool isNumeric = double.TryParse(str, out n);

            return isNumeric;
        }

        static public bool validateBoolean(string str)
        {
            bool n;

            bool isNumeric = bool.TryParse(str, out n);

            return isNumeric;
        }
    }
}
