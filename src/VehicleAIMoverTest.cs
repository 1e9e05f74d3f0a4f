/*
 * Sets up a test world for vehicle movement once the world is ready, then lets keys spawn and
 * route vehicles. Depending on the boats, air, rails and bridges flags, the world-ready handler
 * terraforms, places airfields or builds a road or rail line. It then fills the shared tile path
 * and spawns one vehicle. Update re-routes that vehicle, spawns extra vehicles, or starts a
 * coroutine that spawns a batch on a copy of the path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ProjectAutomata;

public class VehicleAIMoverTest : MonoBehaviour, IWorldReadyListener {
	private List<int> path = new List<int> ();
	public Vehicle prefab;
	private Vehicle vehicle;
	private int startTile;
	private int endTile;
	public float timeBetweenSpawns = 0.05f;
	public int batchCount = 1000;
	public Building airfieldPrefab;
	public bool bridges;
	public bool rails;
	public bool boats;
	public bool air;
	private Coroutine _batched;
	private Building _airfieldStart;
	private Building _airfieldEnd;

    /// <summary>
    /// Returns two Manhattan paths from start to end. The first walks along x and then y; the
    /// second walks y and then x, and is filled from its end backward. For (0,0) to (2,1) there are
    /// 2+1+1 = 4 tiles: (0,0),(1,0),(2,0),(2,1) and (0,0),(0,1),(1,1),(2,1).
    /// </summary>
    private static int[][] FindPaths(int start, int end) {
        var ret = new int[2][];
        Int2 cStart = Tile.GetCoordinates(start);
        Int2 cEnd   = Tile.GetCoordinates(end);
        
        int xdif = cEnd.x - cStart.x;
        int ydif = cEnd.y - cStart.y;

        // A zero difference gives sign -1, but then that axis never steps before its tile is
        // recorded, so the sign has no effect.
        int xSign = xdif <= 0 ? -1 : 1;
        int ySign = ydif <= 0 ? -1 : 1;

        int xAbs = Mathf.Abs(xdif);
        int yAbs = Mathf.Abs(ydif);

        int totalCount = xAbs + yAbs + 1;
        ret[0] = new int[totalCount];
        ret[1] = new int[totalCount];

        Int2 a = cStart;
        Int2 b = cEnd;

        for (int i = 0; i < Mathf.Abs(xdif); ++i) {
            ret[0][i] = Tile.GetIndex(a);
            a.x += xSign;
            ret[1][totalCount-1-i] = Tile.GetIndex(b);
            b.x -= xSign;
        }
        // The y loop runs yAbs+1 times, so both the corner tile and the end tile are written; the
        // coordinate steps once past the last tile, but that value is not read.
        for (int j = 0; j <= yAbs; ++j) {
            int i = (j + Mathf.Abs(xdif));
            ret[0][i] = Tile.GetIndex(a);
            a.y += ySign;
            ret[1][totalCount-1-j-Mathf.Abs(xdif)] = Tile.GetIndex(b);
            b.y -= ySign;
        }

        return ret;
    }

    public void Update() {

        ConnectivityNetwork network = this.rails ? ConnectivityNetworks.Rail : ConnectivityNetworks.Road;
        // U sends the existing vehicle along the found tiles in reverse order, and Z sends it
        // along them in order; WaitForReady blocks until the search is done.
        if (Input.GetKeyDown (KeyCode.U)) {
            Path p = network.vehiclePathfinder.FindPath (startTile, endTile, null);
            p.WaitForReady ();
            vehicle.mover.Move (p.tiles.Reverse<int>().ToList(), default(ReadOnlyList<Vector3>), default(ReadOnlyList<Vector3>));
        }

        if (Input.GetKeyDown (KeyCode.Z)) {
            Path p = network.vehiclePathfinder.FindPath (startTile, endTile, null);
            p.WaitForReady ();
            vehicle.mover.Move (p.tiles, default(ReadOnlyList<Vector3>), default(ReadOnlyList<Vector3>));
        }

        if (Input.GetKeyDown (KeyCode.K)) {
            Vehicle v = InstantiateVehicle ();
            Path p = network.vehiclePathfinder.FindPath (startTile, endTile, null);
            p.WaitForReady ();

            // Ten passes each append the tiles reversed and then forward, so the list holds 20
            // copies of the path.
            var path = new List<int>();
            for (int i = 0; i < 10; ++i) {
                path.AddRange(p.tiles.Reverse<int>().Concat(p.tiles));
            }
            v.mover.Move (path, default(ReadOnlyList<Vector3>), default(ReadOnlyList<Vector3>));
        }

        // _batched stays set while the coroutine runs, so J is ignored until the batch is
        // finished.
        if (_batched == null && Input.GetKeyDown (KeyCode.J)) {
            _batched = StartCoroutine (Batched ());
        }
    }

    private IEnumerator Batched() {
        // Copying path fixes the route for the whole batch. With the defaults, 1000 vehicles
        // spaced 0.05 s apart take about 50 seconds to spawn.
        var pInt = new List<int> ();
        pInt.AddRange (path);
        for (int i = 0; i < batchCount; ++i) {
            Vehicle v = InstantiateVehicle ();
            v.mover.Move (pInt, default(ReadOnlyList<Vector3>), default(ReadOnlyList<Vector3>));
            yield return new WaitForSeconds (timeBetweenSpawns);
        }
        _batched = null;
    }

    private Vehicle InstantiateVehicle() {
        // path must be non-empty, so the world-ready handler fills it before calling this.
        Vehicle v = Instantiate (prefab.gameObject, World.Pos (path [0]), Quaternion.identity).GetComponent<Vehicle> ();
        if (rails) {
            (v as TrainVehicle).SetWagonCount (10);
        }
        if (air) {
            v.GetComponent<AircraftMover> ().SetPathInformation (_airfieldStart, _airfieldEnd, false);
            v.transform.position = _airfieldStart.GetComponent<Airfield>().originPosition.position;
        }
        v.transform.parent = SceneFolders.GetFolder ("TestVehicles");
        VehicleManager.instance.Register (v.GetComponent<Vehicle> ());
        return v;
    }

    [ContextMenu("Do Terraforming")]
    private void DoTerraforming() {
        // Sets every edge with both coordinates in 10..119 (110 by 110 entries) to byte 11.
        // Post-processing runs on the dictionary before Terraform applies it.
        var dict = new Dictionary<int, byte> ();
        for (int i = 10; i < 120; ++i) {
            for (int j = 10; j < 120; ++j) {
                dict.Add (TileEdge.GetIndex (i, j), (byte)11);
            }
        }
        World.Terraforming.PostProcessTerraformingOperation(dict);
        World.Terraforming.Terraform(dict);
    }

    [ContextMenu("Do Terraforming")]
    private void DoTerraformingBridges() {
        // Same as above, but over a strip of coordinates 10..249 by 10..19.
        var dict = new Dictionary<int, byte>();
        for (int i = 10; i < 250; ++i) {
            for (int j = 10; j < 20; ++j) {
                dict.Add(TileEdge.GetIndex (i, j), (byte)11);
            }
        }
        World.Terraforming.PostProcessTerraformingOperation(dict);
        World.Terraforming.Terraform(dict);
    }
    public void OnWorldBecameReady(bool isLoadedFromSavegame) {
        if (boats) {
            startTile = Tile.GetIndex (20, 20);
            var middleTile = Tile.GetIndex (20, 60);
            endTile = Tile.GetIndex (50, 100);

            DoTerraforming ();

            // Both legs use the x-then-y variant. The middle tile ends the first leg and starts
            // the second, so it appears twice in a row.
            path = FindPaths (startTile, middleTile)[0].Concat(FindPaths (middleTile, endTile)[0]).ToList();

            vehicle = InstantiateVehicle ();
            // Appending the reversed route turns it into a round trip that ends back at the start
            // tile.
            path.AddRange (path.Reverse<int>());
            return;
        } else if (air) {
            startTile = Tile.GetIndex (20, 20);
            endTile = Tile.GetIndex (200,200);

            _airfieldStart = Building.Create (airfieldPrefab, 20, 20, Direction.South, Player.localPlayer, null);
            _airfieldEnd = Building.Create (airfieldPrefab, 200, 200, Direction.South, Player.localPlayer, null);

            // The air path holds only the two tiles under the airfield origin positions.
            path.Add(Tile.GetIndex (_airfieldStart.GetComponent<Airfield> ().originPosition.position));
            path.Add(Tile.GetIndex (_airfieldEnd.GetComponent<Airfield> ().originPosition.position));
            vehicle = InstantiateVehicle ();
            return;
        }
        if (bridges) {
            DoTerraformingBridges ();
            WormholeManager.instance.Update ();
        }
        startTile = Tile.GetIndex (128, 1);
        var centerTile = Tile.GetIndex (128, 128);
        endTile = Tile.GetIndex (255,128);

        ConnectivityNetwork network = this.rails ? ConnectivityNetworks.Rail : ConnectivityNetworks.Road;
        var pfArgs = new PathfinderArguments();
        network.realityLayer.buildPathfinder.standardArguments.CopyTo (pfArgs);
        // The standard arguments are copied, so adding DISABLE_NON_ADJACENT affects only these two
        // searches.
        pfArgs.options |= PathfinderOptions.DISABLE_NON_ADJACENT;

        var firstPath = network.realityLayer.buildPathfinder.FindPath (startTile, centerTile, pfArgs);
        var secondPath = network.realityLayer.buildPathfinder.FindPath (centerTile, endTile, pfArgs);
        firstPath.WaitForReady ();
        secondPath.WaitForReady ();
        ConnectivityUtils.PlacePath (network.realityLayer, firstPath.tiles, 0, Player.localPlayer != null);
        ConnectivityUtils.PlacePath (network.realityLayer, secondPath.tiles, 0, Player.localPlayer != null);

        // this avoids a deadlock for non-bridge unbuildable trains
        if (rails) {
            ConnectivityUtils.PlacePath (network.realityLayer, new List<int> (new int[] { Tile.GetIndex (128, 127), Tile.GetIndex (129, 128) }), 0, Player.localPlayer != null);
        }

        // Distinct removes the center tile that ends the first path and starts the second, along
        // with any other repeated tile.
        path = firstPath.tiles.Concat (secondPath.tiles).Distinct ().ToList ();

        vehicle = InstantiateVehicle ();
        path.AddRange (path.Reverse<int>());
    }
}
