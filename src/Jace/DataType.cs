/*
 * Value kind of a parameter: integer or floating point.
 */
namespace Jace
{
    public enum DataType
    {
        Integer, FloatingPoint
    }
}
