/*
 * Savegame entity component holding one debug string, read by SaveTest2's test actions.
 */
using UnityEngine;
using ProjectAutomata;

[SavegameEntityComponent]
public class SaveTest : MonoBehaviour
{
    public string debugName;
}
