/*
 * Copies this object's settings onto another object, which is passed as a plain object.
 */
namespace ProjectAutomata
{
    public interface ICopyableSettings
    {
        void WriteMySettingsTo(object other);
    }
}
