using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace DevConsole
{
    public delegate void HelpMethod();

    /// <summary>
    /// A named console command: its subclass turns the text after the name into the arguments of
    /// the method it calls. Without a name, the method's name is used.
    /// </summary>
    [Serializable]
    public abstract class CommandBase
    {
        public readonly string name;
        public readonly string helpText;
        private readonly Delegate method;
        private readonly HelpMethod helpMethod;

        protected CommandBase(string name, Delegate method) : this(name, method, "") { }
        protected CommandBase(string name, Delegate method, string helpText)
        {
            this.name = name;
            this.method = method;
            this.helpText = helpText;
        }
        protected CommandBase(string name, Delegate method, HelpMethod helpMethod) : this(name, method, "")
        {
            this.helpMethod = helpMethod;
        }

        protected CommandBase(Delegate method) : this(method.Method.Name, method) { }
        protected CommandBase(Delegate method, string helpText) : this(method.Method.Name, method, helpText) { }
        protected CommandBase(Delegate method, HelpMethod helpMethod) : this(method.Method.Name, method, helpMethod) { }

        protected abstract object[] ParseArguments(string args);

        /// <summary>
        /// Parses the arguments and calls the method; a parse error or the method's own exception
        /// is thrown to the caller.
        /// </summary>
        public void Execute(string args)
        {
            object[] parsed = ParseArguments(args);
            try
            {
                method.DynamicInvoke(parsed);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public void ShowHelp()
        {
            if (helpMethod != null)
                helpMethod();
            else
                Console.Log(name + ": " + helpText);
        }

        protected static string[] Split(string args)
        {
            return args.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        }

        protected static T GetValueType<T>(string value)
        {
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, value);
        }
    }
}
