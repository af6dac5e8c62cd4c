namespace PG04Console
{
    class PGApp
    {
        /// <summary>
        /// Holds the grid that the whole run works on; loadFromFile replaces this reference instead
        /// of filling the existing object.
        /// </summary>
        public static PowerGrid currentPGInstance = new PowerGrid();
    }
}
