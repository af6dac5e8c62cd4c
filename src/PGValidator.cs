/*
 * Checks whether text parses as an int, double or bool with the TryParse methods, using the
 * current culture; PGElement.validate calls these for form input.
 */
namespace PG04Console
{
    class PGValidator
    {      
        static public bool validateInt (string str)
        {
            int n;

            return int.TryParse(str, out n);
        }

        static public bool validateDouble (string str)
        {
            double n;

            return double.TryParse(str, out n);
        }

        static public bool validateBoolean(string str)
        {
            bool n;

            return bool.TryParse(str, out n);
        }
    }
}
