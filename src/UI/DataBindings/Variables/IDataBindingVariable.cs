namespace UI.DataBindings.Variables
{
    /// <summary>
    /// Untyped access to the value of a DataBindingVariable.
    /// </summary>
    public interface IDataBindingVariable
    {
        void Set(object obj);

        object Get();
    }
}
