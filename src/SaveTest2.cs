/*
 * Editor test helper whose context-menu actions link the first two SaveTest components on this
 * object into savegame-serialized fields, then log their debug names.
 */
using UnityEngine;
using ProjectAutomata;

[SavegameEntityComponent]
public class SaveTest2 : MonoBehaviour
{
    [SavegameSerialized] public SaveTest saveTest1;
    [SavegameSerialized] public SaveTest saveTest2;

    [ContextMenu("test")]
    public void Test()
    {
        var s = GetComponents<SaveTest>();
        saveTest1 = s[0];
        saveTest2 = s[1];
    }

    [ContextMenu("Debug")]
    public void DebugNames()
    {
        Debug.Log(saveTest1.debugName);
        Debug.Log(saveTest2.debugName);
    }
}
