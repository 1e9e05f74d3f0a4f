/*
 * Declares a module type with no members beyond Module.
 */
namespace ProjectAutomata
{
    public class LogisticNetworkModule : Module
    {

    }
}
