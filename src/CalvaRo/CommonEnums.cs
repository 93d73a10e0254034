/*
 * Named values for battery power class, current sensor kind and I/O direction, where zero maps to
 * unknown or Input.
 */
namespace CalvaRo
{
    public enum bmsPowerType
    {
        unknown = 0,
        LowPower,
        HighPower
    }
    public enum currentSensorType
    {
        unknown = 0,
        internalShunt,
        internallHall,
        externalHall
    }
    public enum ioDirection
    {
        Input = 0,
        Output = 1
    }
}
