/*
 * Turns a building's JSON connection description into runtime data on a BuildingConnectionManager.
 * Each nested Connection entry is converted field by field into a ProjectAutomata.Connection.
 * Parking spots are given as names and looked up as child objects of the component's game object.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(BuildingConnectionManager))]
public class CCCBuildingConnectionManagerModel : ContentCreationComponentModel<BuildingConnectionManager>
{
    /// <summary>
    /// The alias lets validation match this list to the component's parkingPath field; the default
    /// holds one name.
    /// </summary>
    [CCMValidationFieldAlias("parkingPath")]
    public string[] parkingPathTransforms = new string[]{"ParkingSpot"};
    public Connection[] connections;

    public class Connection
    {
        public int x;
        public int y;
        [JsonConverter(typeof(StringEnumConverter))]
        public ConnectionFlags connectionType = ConnectionFlags.DEFAULT;
        [JsonConverter(typeof(StringEnumConverter))]
        public Direction direction;
        public bool impliesConnectivities = true;
        public int tier;
        public bool preventDemolish;
        public bool invisible;
        public int tilesAmt = 2;
        public string network;

        /// <summary>
        /// Builds a new runtime connection that carries every field of this entry.
        /// </summary>
        public ProjectAutomata.Connection Get()
        {
            var x = new ProjectAutomata.Connection();
            x.x = this.x;
            x.y = this.y;
            x.connectionType = this.connectionType; 
            x.direction = this.direction;
            x.impliesConnectivities = this.impliesConnectivities;
            x.preventDemolish = this.preventDemolish;
            x.invisible = this.invisible;
            x.tier = this.tier;
            x.tilesAmt = this.tilesAmt;
            x.network = this.network;
            return x;
        }
    }
    protected override void _LoadData(BuildingConnectionManager component)
    {
        // Names that match no child are dropped by the null filter, so the parking path can be
        // shorter than the name list, for example two names with one match give one entry.
        component.parkingPath = parkingPathTransforms.Select(p=> Utils.FindChildWithName(component.gameObject, p)).Where(p => p != null).ToArray();
        // One runtime connection per JSON entry, in the same order.
        component.connections = connections.Select(c => c.Get()).ToArray();
    }
}
}
