/*
 * Describes where a building attaches to networks and answers tile queries about those
 * attachments. Awake gives each Connection a reference back to this manager.
 * FindConnectionsForNetwork filters connections by network, tier and input/output flags.
 * GetConnectionIndices expands each connection into the run of tiles it covers for a given
 * placement, and CalculateConnectivityTiles merges those runs into one list without duplicates.
 * For the road network, GetAdditionalPath turns the parking and leaving transforms into world
 * points shifted sideways by lane side and caches them.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics.CodeAnalysis;

namespace ProjectAutomata {
	public class BuildingConnectionManager : BuildingBehaviour, IConnectionManager {

		//actual specification serialized

		public bool oneWayConnections;
		/// <summary>
		/// Each element gets its connectionManager assigned in Awake, so anything relying on that
		/// back-reference works only after Awake has run.
		/// </summary>
		public Connection[] connections;

		//faster paths storage
		public Transform[] parkingPath;
		/// <summary>
		/// Read by GetAdditionalPath, and only for the road network. InitializeAdditionaPaths fills
		/// each array with a single transform.
		/// </summary>
		public Transform[] leavingPath;

		//faster caching
		private List<Vector3> _cachedParkingPath = new List<Vector3>();
		/// <summary>
		/// World-space copies of the two path arrays. They are rebuilt only when their length
		/// differs from the source, so moving the transforms or changing the lane side afterwards
		/// does not refresh them.
		/// </summary>
		private List<Vector3> _cachedLeavingPath = new List<Vector3>();

		//shortcut
		public int myX { get { int x,y; Tile.GetCoordinates(Tile.GetIndex(transform.position), out x, out y); return x; } }
		public int myY { get { int x,y; Tile.GetCoordinates(Tile.GetIndex(transform.position), out x, out y); return y; }}
		public Direction myDir { get { return (Direction) Tile.GetDirection(transform.rotation); } } 

		public void Awake() {
			foreach (var conn in connections)
				conn.connectionManager = this;
		}

		/// <summary>
		/// Faster - compared to List based - lookup algorithm for values of
		/// connections, with characteristics specified in the arguments
		/// </summary>
		public IEnumerable<Connection> FindConnectionsForNetwork(string networkname, int tier = -1, bool inputs = true, bool outputs = true) {
			// Example: inputs=true and outputs=false gives the mask INPUT, so connections flagged
			// only OUTPUT are skipped. If both are false the mask is NONE and nothing matches.
			var searchMask = ConnectionFlags.NONE;
			if (inputs) searchMask |= ConnectionFlags.INPUT;
			if (outputs) searchMask |= ConnectionFlags.OUTPUT;

			for (int i = 0; i < connections.Length; i++) {
				var con = connections[i];
				if (con.network == networkname) {
					// A tier of -1 matches any tier.
					if (tier == -1 || tier == con.tier) {
						if ((con.connectionType & searchMask) != 0)
							yield return con;
					}
				}
			}
		}

		/// <summary>
		/// x, y and rotation fall back to the building's own tile and facing through ValidateXYDir,
		/// so callers can evaluate another placement by passing explicit values.
		/// </summary>
		public IEnumerable<BuildingNetworkConnections> GetConnectionIndices(int x = -1, int y =-1, Direction rotation = Direction.Invalid, bool includeInvisibleTiles = true, bool onlyAdditional = false) {
			ValidateXYDir(ref x, ref y, ref rotation);

			var myPos = Tile.GetPosition(x, y);
			var myRot = Tile.GetRotation((byte) rotation);

			for (int i = 0; i < connections.Length; i++) {
				var con = connections[i];

				if(!includeInvisibleTiles && con.invisible)
				{
					continue;
				}
				
				// A new list is made for each connection because each one is handed out in its own
				// result.
				var tiles = new List<int>(0);

				HashSet<int> closedSet = new HashSet<int>();

				// add tile itself
				int tile = con.GetConnectionTile(x, y, rotation), conX, conY;
				Tile.GetCoordinates(tile, out conX, out conY);
				// onlyAdditional drops the connection's own tile and keeps only the tiles that
				// extend from it.
				if (!onlyAdditional && !tiles.Contains(tile)) {
					tiles.Add(tile);
				}

				byte dir = (byte) con.GetConnectionDirection(rotation);
				// Example: a tilesAmt of 3 takes two more steps in the connection direction from
				// its own tile. closedSet keeps those extension tiles from repeating.
				for (int n = 1; n < con.tilesAmt; n++) {
					tile = Tile.Move(conX, conY, dir);
					Tile.GetCoordinates(tile, out conX, out conY);
					if (!closedSet.Contains(tile)) {
						tiles.Add(tile);
						closedSet.Add(tile);
					}
				}

				yield return new BuildingNetworkConnections() {
					network = con.network,
					preventDemolish = con.preventDemolish,
					tiles = tiles,
				};
			}
		}

		/// <summary>
		/// Tiles already in lst are kept and never added twice. When lst is null, a list is taken
		/// from ListPool.
		/// </summary>
		public List<int> CalculateConnectivityTiles(int x = -1, int y =-1, Direction rotation = Direction.Invalid, bool onlyAdditional = false, string connectivity = null, bool includeInvisible = false, List<int> lst = null) {
			ValidateXYDir(ref x, ref y, ref rotation);
			ListPool<int>.GetIfNull(ref lst);
			
			HashSet<int> visited = HashSetPool<int>.Get();
			
			for (int i = 0; i < lst.Count; i++) {
				visited.Add(lst[i]);
			}

			// The enumeration is materialized before merging. Note that includeInvisible defaults
			// to false here, while GetConnectionIndices defaults to including invisible tiles.
			var indices = GetConnectionIndices(x, y, rotation, includeInvisible, onlyAdditional).ToArray();

			foreach (var index in indices) {
				// A null connectivity merges the tiles of every network.
				if (connectivity == null || connectivity == index.network) {
					for (int i = 0; i < index.tiles.Count; i++) {
						var tile = index.tiles[i];
						if (!visited.Contains(tile)) {
							lst.Add(tile);
							visited.Add(tile);
						}
					}
				}
			}

			// Only the visited set goes back to the pool. lst is handed to the caller.
			HashSetPool<int>.Return(visited);

			return lst;
		}

		public ReadOnlyList<Vector3> GetAdditionalPath(string network, AdditionalPathType pathType)
		{
			// Only the road network has extra paths. Any other name gets an empty list.
			if (string.Equals(ConnectivityNetworks.Road.networkName, network, StringComparison.OrdinalIgnoreCase)) {
				Transform[] pathSource = pathType == AdditionalPathType.PARKING ? parkingPath : leavingPath;
				List<Vector3> cached = pathType == AdditionalPathType.PARKING ? _cachedParkingPath : _cachedLeavingPath;
				
				// The cache is rebuilt when the counts differ, which includes the first call while
				// the cache is still empty.
				if (cached.Count != pathSource.Length) {
					cached.Clear();
					for (int i = 0; i < pathSource.Length; i++) {
						//artificial lane offsetting (because slightly offsetting tiles public pos is half-baked solution)
						DriveLaneSide lane = ManagerBehaviour<GameParametersManager>.instance.world.lane;
						
						// Parking and leaving paths sit on opposite sides. With right-hand
						// driving, parking points shift by -0.25 along the path transform's local
						// x and leaving points by +0.25. Left-hand driving swaps the signs.
						int laneOffsetSign = lane == DriveLaneSide.RIGHT_HANDED
							? (pathType == AdditionalPathType.PARKING ? -1 : 1)
							: (pathType == AdditionalPathType.PARKING ? 1 : -1);
						cached.Add(pathSource[i].TransformPoint(new Vector3(0.25f* laneOffsetSign, 0, 0)));
					}
				}

				return new ReadOnlyList<Vector3>(cached);
			}

			return new ReadOnlyList<Vector3>();
		}

		/// <summary>
		/// Returns the tile of the first connection on that network for the building's current
		/// placement, or -1 if there is none.
		/// </summary>
		public int GetAnyNodeInNetwork(string networkName)
		{
			IEnumerable<Connection> fittingConnections = FindConnectionsForNetwork(networkName);
			foreach (var connection in fittingConnections) {
				//dirty
				return connection.GetConnectionTile(-1, -1, Direction.Invalid);
			}

			return -1;
		}

		/// <summary>
		/// Invalid coordinates fall back to the building's own tile, and Direction.Invalid falls
		/// back to its facing. The two checks are independent.
		/// </summary>
		private void ValidateXYDir(ref int x, ref int y, ref Direction dir) {
			if (!Tile.IsValid(x, y)) {
				Tile.GetCoordinates(Tile.GetIndex(transform.position), out x, out y);
			}
			if (dir == Direction.Invalid) {
				dir = (Direction) Tile.GetDirection(transform.rotation);
			}
		}

		[ContextMenu("Initialize Additiona Paths")]
		public void InitializeAdditionaPaths() {
			foreach (var conn in connections) {
				if ((conn.connectionType & ConnectionFlags.INPUT) != 0) {
					InitializeAdditionalConnection(conn, ConnectionFlags.INPUT);
				}
				if ((conn.connectionType & ConnectionFlags.OUTPUT) != 0) {
					InitializeAdditionalConnection(conn, ConnectionFlags.OUTPUT);
				}
			}
		}

		private void InitializeAdditionalConnection(Connection connection, ConnectionFlags type) {
			// The new object sits one tile past the connection cell in its direction, in local
			// space, and is rotated to face back toward the building.
			int x = connection.x + Tile.dir4I[(byte) connection.direction].x;
			int y = connection.y + Tile.dir4I[(byte) connection.direction].y;
			string name = type == ConnectionFlags.INPUT ? "ParkingPath" : "LeavingPath";

			GameObject gameObject = new GameObject(name);
			gameObject.transform.SetParent(transform, false);
			gameObject.transform.localPosition = new Vector3(x, 0, y);
			gameObject.transform.rotation = Tile.GetRotation(Tile.InvertDirection(connection.direction));

			if (type == ConnectionFlags.INPUT) {
				parkingPath = new Transform[] {gameObject.transform};
			}
			else {
				leavingPath = new Transform[] {gameObject.transform};
			}
		}

		public void OnDrawGizmosSelected()
		{
			Quaternion myRot = transform.rotation;
			byte myRotByte = Tile.GetDirection(transform.rotation);

			foreach (var con in connections) {

				// The connection direction is local to the building. Adding the building's facing
				// and wrapping modulo 4 gives the world direction; for example, local 3 on a
				// building facing 2 becomes 1.
				Direction conRotToMeGizmos = (Direction) (((byte) con.direction + myRotByte) % 4);
				Quaternion conRotToMe = Tile.GetRotation(conRotToMeGizmos);
				
				var conOriginPos = transform.position;
				conOriginPos += (myRot * Vector3.forward).normalized * con.y;
				conOriginPos += (myRot * Vector3.right).normalized * con.x;
				
				
				Vector3 direction = conRotToMe * Vector3.forward;
				// Draws one arrow and one flat cube per covered tile, stepping one unit along the
				// connection direction each time.
				for (int i = 0; i < con.tilesAmt; i++) {
					Vector3 pos = conOriginPos + direction * i;
					GizmosEx.Arrow(pos + Vector3.up * 0.5f, direction, 0.25f, 20f);
					Gizmos.DrawCube(pos, new Vector3(1, 0.1f, 1));
				}
			}
		}
	}
}
