// Stand-in for the game's enemy types (global namespace): not the real game. Called members only; a
// PrefabRef names a network prefab, which the game finds in REPOLib's network prefab pool.
using System.Collections.Generic;
using UnityEngine;
public class EnemySetup : ScriptableObject { public List<PrefabRef> spawnObjects=new List<PrefabRef>(); public int runsPlayed; }
public class PrefabRef { public string PrefabName; public GameObject Prefab=>REPOLib.Modules.Enemies.NetworkPrefabs.TryGetValue(PrefabName,out var prefab)?prefab:null; }
public class EnemyParent : MonoBehaviour { public string enemyName, enemyNameLocalized; }
