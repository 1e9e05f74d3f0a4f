/*
 * One token, holding its start position, length, type and value.
 */
using System;

namespace Jace.Tokenizer
{
    public struct Token
    {
        public int StartPosition;
        public int Length;
        public TokenType TokenType;
        public Object Value;
    }
}
