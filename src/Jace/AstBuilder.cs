/*
 * Turns one token list into an Operation tree. Values go straight onto a result stack, while
 * operators and brackets wait on an operator stack until a weaker operator, a separator, a right
 * bracket or the end pops them. Each pop combines the top results into a new node. A third stack
 * counts the arguments of each open function call. Build clears all three stacks first, so one
 * instance may build several formulas in turn, and any malformed input ends in a ParseException.
 */
using System;
using System.Collections.Generic;
using Jace.Execution;
using Jace.Operations;
using Jace.Tokenizer;

namespace Jace
{
    /// <summary>
    /// Turns tokens into an operation tree with the shunting-yard method. Names of constants become
    /// constants, a name followed by '(' is a function call, any other name is a variable.
    /// </summary>
    public class AstBuilder
    {
        /// <summary>
        /// Higher numbers bind tighter: logic, then comparison, then additive, multiplicative and
        /// power, with the unary minus '_' highest. In 1+2*3 the + waits while * is applied first,
        /// giving 1+(2*3) = 7.
        /// </summary>
        private static readonly Dictionary<char, int> precedence = new Dictionary<char, int>
        {
            { '&', 1 }, { '|', 1 },
            { '<', 2 }, { '>', 2 }, { '≤', 2 }, { '≥', 2 }, { '=', 2 }, { '≠', 2 },
            { '+', 3 }, { '-', 3 },
            { '*', 4 }, { '/', 4 }, { '%', 4 },
            { '^', 5 },
            { '_', 6 },
        };

        /// <summary>
        /// Both registries are read only at build time, to tell functions, constants and variables
        /// apart and to check argument counts.
        /// </summary>
        private readonly IFunctionRegistry functionRegistry;
        private readonly IConstantRegistry constantRegistry;
        /// <summary>
        /// Kept as fields so the helper methods below share them during one Build.
        /// </summary>
        private readonly Stack<Operation> results = new Stack<Operation>();
        // Left brackets; a function's bracket holds the function name as its value.
        private readonly Stack<Token> operators = new Stack<Token>();
        /// <summary>
        /// Holds one counter per open function call, in step with the function brackets on the
        /// operators stack.
        /// </summary>
        private readonly Stack<int> argumentCounts = new Stack<int>();

        public AstBuilder(IFunctionRegistry functionRegistry, IConstantRegistry constantRegistry)
        {
            this.functionRegistry = functionRegistry;
            this.constantRegistry = constantRegistry;
        }

        public Operation Build(IList<Token> tokens)
        {
            results.Clear();
            operators.Clear();
            argumentCounts.Clear();
            for (int i = 0; i < tokens.Count; i++)
            {
                Token token = tokens[i];
                switch (token.TokenType)
                {
                    case TokenType.Integer:
                    case TokenType.FloatingPoint:
                        results.Push(new Constant(Convert.ToDouble(token.Value)));
                        break;
                    case TokenType.Text:
                        string name = (string)token.Value;
                        // A name counts as a function only when '(' follows it directly, and it
                        // must already be registered. Otherwise a registered constant is folded in
                        // as its value now, so later changes to it do not reach this tree. Any
                        // other name becomes a Variable that is read at evaluation.
                        if (i + 1 < tokens.Count && tokens[i + 1].TokenType == TokenType.LeftBracket)
                        {
                            if (!functionRegistry.IsFunctionName(name))
                                throw new ParseException(string.Format("The function \"{0}\" is not defined.", name));
                            operators.Push(new Token { TokenType = TokenType.LeftBracket, Value = name, StartPosition = token.StartPosition });
                            // The count starts at 1 unless the next token closes the call, and
                            // each separator adds one. For max(a,b) it is 1, then 2 at the comma,
                            // and the right bracket hands 2 to PushFunction.
                            argumentCounts.Push(i + 2 < tokens.Count && tokens[i + 2].TokenType == TokenType.RightBracket ? 0 : 1);
                            // Skips the '(' token, since the bracket pushed above stands in for
                            // it.
                            i++;
                        }
                        else if (constantRegistry.IsConstantName(name))
                            results.Push(new Constant(constantRegistry.GetConstantInfo(name).Value));
                        else
                            results.Push(new Variable(name));
                        break;
                    case TokenType.LeftBracket:
                        operators.Push(token);
                        break;
                    case TokenType.ArgumentSeparator:
                        // Finishes the current argument first, so in max(a+1,b) the + is applied
                        // before b is counted. A separator whose nearest open bracket is a plain
                        // '(' is rejected, because that bracket's value is a char, not a name.
                        PopOperations();
                        if (operators.Count == 0 || !(operators.Peek().Value is string))
                            throw new ParseException(string.Format("Unexpected argument separator at position {0}.", token.StartPosition));
                        argumentCounts.Push(argumentCounts.Pop() + 1);
                        break;
                    case TokenType.RightBracket:
                        // Applies operators back to the nearest left bracket. A plain bracket is
                        // then just dropped, while a function bracket turns its arguments into a
                        // Function node.
                        PopOperations();
                        if (operators.Count == 0)
                            throw new ParseException(string.Format("No matching left bracket for the right bracket at position {0}.", token.StartPosition));
                        string functionName = operators.Pop().Value as string;
                        if (functionName != null)
                            PushFunction(functionName, argumentCounts.Pop());
                        break;
                    case TokenType.Operation:
                        char symbol = (char)token.Value;
                        // Pops waiting operators that bind at least as tightly, stopping at a
                        // bracket. A left-associative operator also pops an equal one, so 8-3-2 is
                        // (8-3)-2 = 3. '^' and '_' do not pop an equal one, so 2^3^2 is 2^9 = 512.
                        // A waiting '_' still pops when '^' arrives, so -2^2 is (-2)^2 = 4.
                        while (operators.Count > 0 && operators.Peek().TokenType == TokenType.Operation)
                        {
                            int top = precedence[(char)operators.Peek().Value];
                            bool rightAssociative = symbol == '^' || symbol == '_';
                            if (rightAssociative ? precedence[symbol] >= top : precedence[symbol] > top)
                                break;
                            PushOperation((char)operators.Pop().Value);
                        }
                        operators.Push(token);
                        break;
                }
            }

            // Applies whatever operators still wait. A leftover left bracket means a ')' is
            // missing, and any result count but one means the input is not one expression: zero
            // for an empty list, two for "2 3".
            PopOperations();
            if (operators.Count > 0)
                throw new ParseException("No matching right bracket for a left bracket.");
            if (results.Count != 1)
                throw new ParseException("The formula is not a single expression.");
            return results.Pop();
        }

        private void PopOperations()
        {
            while (operators.Count > 0 && operators.Peek().TokenType == TokenType.Operation)
                PushOperation((char)operators.Pop().Value);
        }

        /// <summary>
        /// Turns a missing operand, as in "2+", into a ParseException instead of the stack's own
        /// error.
        /// </summary>
        private Operation PopResult()
        {
            if (results.Count == 0)
                throw new ParseException("An operator or function is missing an argument.");
            return results.Pop();
        }

        /// <summary>
        /// '_' takes one operand and every other symbol takes two. The right operand is popped
        /// first, so 8-3 keeps 8 as Argument1.
        /// </summary>
        private void PushOperation(char symbol)
        {
            if (symbol == '_')
            {
                results.Push(new UnaryMinus(PopResult()));
                return;
            }
            Operation argument2 = PopResult();
            Operation argument1 = PopResult();
            results.Push(new BinaryOperation(symbol, argument1, argument2));
        }

        /// <summary>
        /// Compares the call's argument count with the registered count, then pops the arguments
        /// last to first so that arguments[0] is the leftmost one.
        /// </summary>
        private void PushFunction(string functionName, int argumentCount)
        {
            FunctionInfo functionInfo = functionRegistry.GetFunctionInfo(functionName);
            if (functionInfo.NumberOfParameters != argumentCount)
                throw new ParseException(string.Format("The function \"{0}\" takes {1} arguments, not {2}.", functionName, functionInfo.NumberOfParameters, argumentCount));
            var arguments = new Operation[argumentCount];
            for (int i = argumentCount - 1; i >= 0; i--)
                arguments[i] = PopResult();
            results.Push(new Function(functionName, arguments));
        }
    }
}
