// Stand-in for REPOLib, the game's content-registration library: not the real library. Called members only;
// RegisterEnemy fills the network prefab pool by prefab name and keeps the setups for the game to spawn from.
using System.Collections.Generic;
using UnityEngine;
namespace REPOLib.Objects.Sdk {
public class EnemyContent : ScriptableObject {
  [SerializeField] EnemySetup _setup; [SerializeField] List<GameObject> _spawnObjects=new List<GameObject>();
  public EnemySetup Setup=>_setup; public List<GameObject> SpawnObjects=>_spawnObjects;
}
}
namespace REPOLib.Modules {
public static class Enemies {
  public static readonly Dictionary<string,GameObject> NetworkPrefabs=new Dictionary<string,GameObject>();
  public static readonly List<EnemySetup> RegisteredEnemies=new List<EnemySetup>();
  static readonly BepInEx.Logging.ManualLogSource Logger=new BepInEx.Logging.ManualLogSource("REPOLib");
  public static void RegisterEnemy(Objects.Sdk.EnemyContent content){
    foreach(var prefab in content.SpawnObjects){
      if(NetworkPrefabs.ContainsKey(prefab.name)){Logger.LogError("Network prefab \""+prefab.name+"\" is registered already.");continue;}
      NetworkPrefabs[prefab.name]=prefab;content.Setup.spawnObjects.Add(new PrefabRef{PrefabName=prefab.name});
    }
    RegisteredEnemies.Add(content.Setup);
  }
}
}
