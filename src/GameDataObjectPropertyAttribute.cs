/*
 * Inspector property attribute that carries a type and an optional group name, the two keys that
 * GameData's asset lookups take.
 */
using UnityEngine;
using System;

namespace ProjectAutomata
{

[Serializable]
public class GameDataObjectPropertyAttribute : PropertyAttribute
{
  public Type type;
  public string groupName;

  public GameDataObjectPropertyAttribute(Type type, string groupName = null)
  {
    this.type = type;
    this.groupName = groupName;
  }
}

}
