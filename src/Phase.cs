/*
 * Holds one phase's voltage, current and losses as calculated for a line or load, and maps phase
 * indices 0 to 3 to the names A, B, C and N.
 */
namespace PG04Console
{
    class Phase
    {
        public static string[] Names = new string[] { "A", "B", "C", "N" };

        public double voltage { get; set; } // фазное напряжение
        public double amperage { get; set; } // величина тока

        public double loses { get; set; } // потери напряжения

        public Phase(double _voltage, double _amperage, double _loses = 0 )
        {
            voltage = _voltage;
            amperage = _amperage;
            loses = _loses;
        }

        public override string ToString()
        {
            return "voltage: " + voltage.ToString() + " amperage: " + amperage.ToString() + " loses: " + loses.ToString();
        }

        /// <summary>
        /// Maps an index to its name, for example 3 to "N", and returns "?" for anything outside 0
        /// to 3, such as 4 or -1.
        /// </summary>
        public static string getPhaseName (int phaseNum)
        {
            if (phaseNum >= 0 && phaseNum < Names.Length)
            {
                return Names[phaseNum];
            }
            else
            {
                return "?";

            }
        }
    }
}
