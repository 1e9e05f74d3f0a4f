/*
 * A saved building component with no behaviour of its own.
 */
namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class ResidentialBuildingChooser : BuildingBehaviour
    {
        
    }
}
