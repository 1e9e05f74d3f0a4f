/*
 * Console command types that differ only in how many typed arguments their nested ConsoleMethod
 * delegate takes: none, one, a params array, two or three. Every constructor only forwards the
 * name, the delegate and the help text or help method to CommandBase, and the overloads without a
 * name pass just the delegate and help. Each type overrides ParseArguments to turn the raw
 * argument text into an object[] whose elements line up with its delegate's parameters. The
 * zero-argument type ignores the text and the one-argument type converts it whole, while the
 * others cut it with Split and convert each piece with GetValueType.
 */
using System;

namespace DevConsole
{
    [System.Serializable]
    public class Command : CommandBase
    {
        public Command(string name, ConsoleMethod method) : base(name, method) { }
        public Command(string name, ConsoleMethod method, string helpText) : base(name, method, helpText) { }
        public Command(string name, ConsoleMethod method, HelpMethod helpMethod) : base(name, method, helpMethod) { }

        public Command(ConsoleMethod method) : base(method) { }
        public Command(ConsoleMethod method, string helpText) : base(method, helpText) { }
        public Command(ConsoleMethod method, HelpMethod helpMethod) : base(method, helpMethod) { }

        /// <summary>
        /// Any text after the command name is dropped, and the empty array matches the
        /// parameterless delegate below.
        /// </summary>
        protected override object[] ParseArguments(string args)
        {
            return new object[0];
        }

        /// <summary>
        /// Each class nests its own delegate, so every arity has a distinct ConsoleMethod type and
        /// passing a method with the wrong signature fails to compile.
        /// </summary>
        public delegate void ConsoleMethod();
    }

    /// <summary>
    /// One-argument command: the whole text after the name is the argument.
    /// </summary>
    [System.Serializable]
    public class Command<TParam0> : CommandBase
    {
        public Command(string name, ConsoleMethod method) : base(name, method) { }
        public Command(string name, ConsoleMethod method, string helpText) : base(name, method, helpText) { }
        public Command(string name, ConsoleMethod method, HelpMethod helpMethod) : base(name, method, helpMethod) { }

        public Command(ConsoleMethod method) : base(method) { }
        public Command(ConsoleMethod method, string helpText) : base(method, helpText) { }
        public Command(ConsoleMethod method, HelpMethod helpMethod) : base(method, helpMethod) { }

        protected override object[] ParseArguments(string message)
        {
            // Unlike the multi-argument types, this does not call Split, so whatever Split would
            // cut on stays inside the one converted value.
            return new object[] { GetValueType<TParam0>(message) };
        }

        public delegate void ConsoleMethod(TParam0 arg0);
    }

    [Serializable]
    public class ParamsCommand<TParam0> : CommandBase
    {
        public ParamsCommand(string name, ConsoleMethod method) : base(name, method) { }
        public ParamsCommand(string name, ConsoleMethod method, string helpText) : base(name, method, helpText) { }
        public ParamsCommand(string name, ConsoleMethod method, HelpMethod helpMethod) : base(name, method, helpMethod) { }

        public ParamsCommand(ConsoleMethod method) : base(method) { }
        public ParamsCommand(ConsoleMethod method, string helpText) : base(method, helpText) { }
        public ParamsCommand(ConsoleMethod method, HelpMethod helpMethod) : base(method, helpMethod) { }

        protected override object[] ParseArguments(string message)
        {
            try
            {
                // The number of pieces Split returns sets the array length, so any count of values
                // is accepted, including zero if Split returns no pieces.
                string[] split = Split(message);

                TParam0[] param = new TParam0[split.Length];

                for (int i = 0; i < param.Length; i++)
                {
                    // Each piece goes through the same element-type converter, and one failing
                    // piece aborts the whole parse.
                    param[i] = GetValueType<TParam0>(split[i]);
                }

                // The array is wrapped as a single element because the delegate has one params
                // parameter; for example, three pieces give an object[] of length 1 holding a
                // TParam0[] of length 3.
                return new object[] {param};

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public delegate void ConsoleMethod(params TParam0[] arg0);
    }

    [System.Serializable]
    public class Command<TParam0, TParam1> : CommandBase
    {
        public Command(string name, ConsoleMethod method) : base(name, method) { }
        public Command(string name, ConsoleMethod method, string helpText) : base(name, method, helpText) { }
        public Command(string name, ConsoleMethod method, HelpMethod helpMethod) : base(name, method, helpMethod) { }

        public Command(ConsoleMethod method) : base(method) { }
        public Command(ConsoleMethod method, string helpText) : base(method, helpText) { }
        public Command(ConsoleMethod method, HelpMethod helpMethod) : base(method, helpMethod) { }

        protected override object[] ParseArguments(string message)
        {
            try
            {
                string[] split = Split(message);

                // Pieces beyond the second are ignored, and fewer than two pieces make split[1]
                // throw IndexOutOfRangeException.
                return new object[] { GetValueType<TParam0>(split[0]), GetValueType<TParam1>(split[1]) };

            }

            catch (Exception e)
            {
                throw e;
            }
        }
        public delegate void ConsoleMethod(TParam0 arg0, TParam1 arg1);
    }

    [System.Serializable]
    public class Command<TParam0, TParam1, TParam2> : CommandBase
    {
        public Command(string name, ConsoleMethod method) : base(name, method) { }
        public Command(string name, ConsoleMethod method, string helpText) : base(name, method, helpText) { }
        public Command(string name, ConsoleMethod method, HelpMethod helpMethod) : base(name, method, helpMethod) { }

        public Command(ConsoleMethod method) : base(method) { }
        public Command(ConsoleMethod method, string helpText) : base(method, helpText) { }
        public Command(ConsoleMethod method, HelpMethod helpMethod) : base(method, helpMethod) { }


        protected override object[] ParseArguments(string message)
        {
            try
            {
                // The same indexing rule applies as in the two-argument type: a fourth piece and
                // any later ones are ignored, and fewer than three pieces throw
                // IndexOutOfRangeException.
                string[] split = Split(message);

                return new object[]
                {
                    GetValueType<TParam0>(split[0]),
                    GetValueType<TParam1>(split[1]),
                    GetValueType<TParam2>(split[2])
                };

            }

            catch (Exception e)
            {
                throw e;
            }
        }
        public delegate void ConsoleMethod(TParam0 arg0, TParam1 arg1, TParam2 arg2);
    }
}
