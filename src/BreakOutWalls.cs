/*
 * Registers the four wall objects' names under their wall types in a shared lookup; Dictionary.Add
 * throws on an existing key, so each dictionary takes these entries once.
 */
using UnityEngine;
using System.Collections.Generic;

public class BreakOutWalls : MonoBehaviour {
  public GameObject LeftWall;
  public GameObject RightWall;
  public GameObject TopWall;
  public GameObject BottomWall;

  public void AddObjectNameToDictionary(ref Dictionary<GameObjectType, string> dictionary) {
    dictionary.Add(GameObjectType.LeftWall, this.LeftWall.name);
    dictionary.Add(GameObjectType.RightWall, this.RightWall.name);
    dictionary.Add(GameObjectType.TopWall, this.TopWall.name);
    dictionary.Add(GameObjectType.BottomWall, this.BottomWall.name);
  }
}
