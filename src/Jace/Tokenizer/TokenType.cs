/*
 * Token categories: numbers, text, operations, brackets and argument separators.
 */
namespace Jace.Tokenizer
{
    public enum TokenType
    {
        Integer,
        FloatingPoint,
        Text,
        Operation,
        LeftBracket,
        RightBracket,
        ArgumentSeparator,
    }
}
