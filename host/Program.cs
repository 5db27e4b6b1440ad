// Example host: does BepInEx's and the game's part with the stand-ins in stubs/, not the real hosts. It loads
// the plugins, then for each argument (an event) acts as the game, runs one frame and prints each enemy's state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FenroRix;
using FreddyEnemy.AI;
using UnityEngine;
using Object = UnityEngine.Object;
// AddComponent wakes the component at once, so FreddyEnemy's Awake builds and registers Freddy's
// content before the Toy Chica plugin, which needs that content as it wakes, is created on the
// next line.
new GameObject("BepInEx FreddyEnemy").AddComponent<FreddyEnemy.FreddyEnemy>();
new GameObject("BepInEx Toy Chica").AddComponent<ToyChicaPlugin>();
// A null Setup with an empty Error means the settings turned the enemy off; a non-empty Error is a
// registration failure and is printed instead. Either way no event is played.
if(ToyChicaPlugin.Setup==null||ToyChicaPlugin.Error!=""){Console.WriteLine(ToyChicaPlugin.Error==""?"Toy Chica is disabled.":ToyChicaPlugin.Error);return;}
var enemies=new List<GameObject>();var watched=new List<string>();
for(int i=0;i<args.Length;i++){
  // Events act only on the most recently spawned enemy still in the list. Number parses with the
  // invariant culture, so "0.5" reads the same on every machine.
  var enemy=enemies.LastOrDefault();float Number(int at)=>float.Parse(args[at],CultureInfo.InvariantCulture);
  // Every event except spawn needs an enemy, so such an event is reported and skipped before the
  // frame runs.
  if(enemy==null&&args[i] is "turn" or "move" or "cloak" or "forcecloak" or "eyes" or "despawn"){Console.WriteLine("No enemy for "+args[i]+": spawn one first.");continue;}
  switch(args[i]){
    // continue also skips the frame and the state printout; the test that passes this flag checks
    // only for the prefab-hierarchy.txt dump.
    case "--toy-chica-test": continue;
    // One clone is made for every registered Toy Chica prefab, so with two Freddy prefabs a spawn
    // adds two enemies and later events go to the second.
    case "spawn": foreach(var prefabRef in ToyChicaPlugin.Setup.spawnObjects)enemies.Add(Object.Instantiate(prefabRef.Prefab)); break;
    case "turn": case "move":
      // The bone is looked up by name among the visual's Sources, which are Freddy's bones: "turn
      // head.bn 30" turns it 30 degrees about world y, and "move hip.bn .1 0 0" shifts its local
      // position.
      var name=args[i+1];var bone=enemy.GetComponentsInChildren<ToyChicaVisual>(true)[0].Sources.FirstOrDefault(source=>source.name==name);
      if(bone==null)Console.WriteLine("Freddy has no bone "+name+".");
      else if(args[i]=="turn")bone.rotation=Quaternion.Euler(0f,Number(i+2),0f)*bone.rotation;else bone.localPosition+=new Vector3(Number(i+2),Number(i+3),Number(i+4));
      // A found bone's name is watched so that every later printout shows the Target paired with
      // it. i then skips the consumed arguments: 2 for turn (name and angle) and 4 for move (name,
      // x, y, z), even when the bone was not found.
      if(bone!=null&&!watched.Contains(name))watched.Add(name);i+=args[i]=="turn"?2:4;break;
    case "cloak": case "forcecloak": case "eyes":
      // cloak and forcecloak take true or false and eyes takes an int, so "eyes 2" calls
      // EyeEmissionRPC(2). In the tests 2 turns the eyes white with emission, 1 turns them red and
      // 0 restores them.
      var method=args[i]=="cloak"?"CloakedRPC":args[i]=="forcecloak"?"ForceCloakedRPC":"EyeEmissionRPC";object value=args[i]=="eyes"?int.Parse(args[i+1]):bool.Parse(args[i+1]);i++;
      typeof(EnemyFreddy).GetMethod(method).Invoke(enemy.GetComponentInChildren<EnemyFreddy>(true),new[]{value});break;
    case "despawn":
      // The renderer's material copies are taken before Destroy so they can be counted afterwards.
      // The count uses the engine's null comparison, under which a destroyed copy counts as gone.
      var copies=enemy.GetComponentInChildren<ToyChicaVisual>(true).Rig.skin.materials;Object.Destroy(enemy);enemies.Remove(enemy);
      Console.WriteLine($"despawned {enemy.name}: {copies.Count(material=>material!=null)} of {copies.Length} material copies left");break;
    default: Console.WriteLine("Unknown event "+args[i]+"."); break;
  }
  // Every event is followed by one frame, so Start and LateUpdate have run before the state is
  // printed.
  MonoBehaviour.RunFrame();
  foreach(var live in enemies){
    // sharedMaterials is read here so that the printout never makes copies. StartsWith still finds
    // the eyes after copying has renamed them with a trailing "(Instance)".
    var visual=live.GetComponentInChildren<ToyChicaVisual>(true);var eyes=visual.Rig.skin.sharedMaterials.First(material=>material.name.StartsWith("ToyChicaEyes"));
    // Particle renderers are left out because Freddy's particles stay on while the rest of Freddy
    // is hidden.
    var freddyOn=visual.OriginalRenderers.Any(renderer=>renderer.enabled&&!(renderer is ParticleSystemRenderer))||visual.Controller.hallucinationCanvas.enabled;
    Console.WriteLine($"{live.GetComponent<EnemyParent>().enemyName} ({live.name}): model {(visual.Rig.skin.enabled?"shown":"hidden")}, eyes {visual.EyeState} {eyes.color} emission {(eyes.IsKeywordEnabled("_EMISSION")?"on":"off")}, Freddy's renderers {(freddyOn?"on":"off")}, pelvis at {visual.Hip.position}"
      +string.Concat(watched.Select(source=>visual.Targets[Array.FindIndex(visual.Sources,each=>each.name==source)]).Select(target=>$", {target.name} at {target.rotation.eulerAngles}")));
  }
}
