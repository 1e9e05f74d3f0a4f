/*
 * Builds an array whose every element is the given value; for reference types, every slot shares
 * one instance.
 */
namespace SVGImporter.Utils
{
    public class SVGArrayUtils
    {
        public static T[] CreatePreinitializedArray<T>(T value, int length)
        {
            var arr = new T[length];

            for (int i = 0; i < length; i++)
            {
                arr[i] = value;
            }

            return arr;
        }
    }

}
