namespace ProjectAutomata
{
    /// <summary>
    /// A model that loads its JSON data into a component added to a content object.
    /// </summary>
    public interface IContentCreationComponentModel
    {
        void LoadData(UnityEngine.Object component);
    }
}
