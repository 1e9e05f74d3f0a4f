/*
 * Whether tile connectivity is direct or diagonal.
 */
namespace ProjectAutomata
{
    public enum ConnectivityMode
    {
        Direct,
        Diagonal
    }
}
