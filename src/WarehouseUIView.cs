/*
 * Unity component that holds the warehouse a UI view displays.
 */
using UnityEngine;

namespace ProjectAutomata;

public class WarehouseUIView : MonoBehaviour
{
    [Header("Target")]
    public Warehouse warehouse;
}
