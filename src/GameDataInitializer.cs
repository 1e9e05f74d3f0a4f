/*
 * Declares a component whose Awake method runs no code.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace ProjectAutomata
{
public class GameDataInitializer : MonoBehaviour
{
  private void Awake()
  {
    
  }
}

}
