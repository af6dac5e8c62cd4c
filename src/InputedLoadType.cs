/*
 * Two-valued enum naming which kind of load a calculation takes as input.
 */
namespace PG04Console
{
    public enum InputedLoadType : int
    {
        averageLoad,
        maximumLoad
    }
}
