/*
 * Tests the Toy Chica plugin against the Freddy setup with xUnit. Load clears the static state
 * that the plugin and REPOLib's Enemies keep, writes the settings file, and then wakes FreddyEnemy
 * before ToyChicaPlugin. Spawn clones the first registered prefab and runs one frame. Tests then
 * move Freddy's bones, or call EnemyFreddy's RPCs by reflection, run frames, and check the Toy
 * Chica rig, its materials and Freddy's renderers. Because all of this state is static, every test
 * starts with Load and depends on nothing left over from another test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FenroRix;
using FreddyEnemy.AI;
using HarmonyLib;
using REPOLib.Modules;
using REPOLib.Objects.Sdk;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
public class PluginTests {
  // Loads Freddy, lets a test change it, then loads the plugin, as BepInEx's chainloader does.
  static void Load(string settings="",Action<EnemyContent> changeFreddy=null){
    // UnpatchAll removes only patches owned by the plugin's Harmony ID, so a repeated Load does
    // not stack them. Both registries are emptied so that each test sees only its own
    // registrations.
    new Harmony("tests").UnpatchAll("lorvinia.toychica");Enemies.NetworkPrefabs.Clear();Enemies.RegisteredEnemies.Clear();
    ToyChicaPlugin.Setup=null;ToyChicaPlugin.EnemyPrefab=null;ToyChicaPlugin.Error="";
    // The file must exist before the plugin's constructor reads it. The default empty text gives
    // no entries, so every Bind keeps its default.
    Directory.CreateDirectory("BepInEx/config");File.WriteAllText("BepInEx/config/lorvinia.toychica.cfg",settings);
    // changeFreddy runs between the two plugins, so it can change Freddy's content, or null it,
    // before Toy Chica reads it.
    new GameObject("FreddyEnemy").AddComponent<FreddyEnemy.FreddyEnemy>();changeFreddy?.Invoke(FreddyEnemy.FreddyEnemy.Freddy);
    new GameObject("Toy Chica").AddComponent<ToyChicaPlugin>();
  }
  /// <summary>
  /// The frame gives the clone its Start and one LateUpdate before the test inspects it.
  /// </summary>
  static GameObject Spawn(){var enemy=Object.Instantiate(ToyChicaPlugin.Setup.spawnObjects[0].Prefab);MonoBehaviour.RunFrame();return enemy;}
  static Transform Bone(GameObject enemy,string name)=>enemy.GetComponentsInChildren<Transform>(true).First(transform=>transform.name==name);
  static SkinnedMeshRenderer Model(GameObject enemy)=>enemy.GetComponentInChildren<ToyChicaRig>(true).skin;
  static void Rpc(GameObject enemy,string name,object value)=>typeof(EnemyFreddy).GetMethod(name).Invoke(enemy.GetComponentInChildren<EnemyFreddy>(true),new[]{value});
  /// <summary>
  /// Two unit quaternions are the same rotation when the absolute value of their dot product is 1.
  /// Taking the absolute value accepts q and -q: for example, identity against (0,0,0,-1) gives a
  /// dot product of -1 and passes.
  /// </summary>
  static void Same(Quaternion expected,Quaternion actual)=>Assert.True(Math.Abs(expected.x*actual.x+expected.y*actual.y+expected.z*actual.z+expected.w*actual.w)>.9999f,$"{actual.eulerAngles} is not {expected.eulerAngles}");
  [Fact] public void RegistersAToyChicaPerFreddyPrefab(){
    // The extra Freddy prefab is cloned beside the first under the inactive holder, so it never
    // wakes; Toy Chica must still make one prefab for each Freddy prefab.
    Load(changeFreddy:freddy=>freddy.SpawnObjects.Add(Object.Instantiate(freddy.SpawnObjects[0],freddy.SpawnObjects[0].transform.parent,false)));
    Assert.Equal("",ToyChicaPlugin.Error);Assert.Equal(new[]{"FenroRix","FenroRix 1"},ToyChicaPlugin.Setup.spawnObjects.Select(prefab=>prefab.Prefab.name));
    Assert.All(ToyChicaPlugin.Setup.spawnObjects,prefab=>Assert.Equal("Toy Chica",prefab.Prefab.GetComponent<EnemyParent>().enemyName));
    // Freddy's own prefab keeps its renderer on; only a spawned Toy Chica turns Freddy's renderers
    // off, as ModelFollowsItsOwnFreddysBones checks.
    Assert.True(FreddyEnemy.FreddyEnemy.Freddy.SpawnObjects[0].GetComponentInChildren<SkinnedMeshRenderer>(true).enabled);
    // Registration order matters: Freddy's setup must come before Toy Chica's.
    Assert.Equal(new[]{FreddyEnemy.FreddyEnemy.Freddy.Setup,ToyChicaPlugin.Setup},Enemies.RegisteredEnemies);
  }
  [Fact] public void RegistrationFailuresSetTheirReason(){
    // Each Load clears Error first, so each assertion sees only the failure its own change caused.
    Load(changeFreddy:_=>FreddyEnemy.FreddyEnemy.Freddy=null);Assert.Contains("Freddy enemy content is unavailable.",ToyChicaPlugin.Error);
    // Renaming Visuals breaks the Enable/Visuals path that Toy Chica needs.
    Load(changeFreddy:freddy=>freddy.SpawnObjects[0].transform.Find("Enable/Visuals").name="Body");Assert.Contains("Freddy visual anchor is missing.",ToyChicaPlugin.Error);
    // A second plugin without Load's reset must fail, and it must report the network prefab
    // reason.
    Load();Assert.Equal("",ToyChicaPlugin.Error);new GameObject("Toy Chica again").AddComponent<ToyChicaPlugin>();Assert.Contains("Toy Chica network prefab registration failed.",ToyChicaPlugin.Error);
  }
  [Fact] public void SettingsDisableOrScaleTheEnemy(){
    // When disabled, the plugin leaves Setup null and sets no Error, and the registry holds a
    // single network prefab.
    Load("[Enemy]\nEnabled = false\n");Assert.Null(ToyChicaPlugin.Setup);Assert.Equal("",ToyChicaPlugin.Error);Assert.Single(Enemies.NetworkPrefabs);
    // The last argument is the precision, in decimal places: 1.1 must match to four of them.
    Load("[Appearance]\nScale = 1.1\n");Assert.Equal(1.1f,ToyChicaPlugin.EnemyPrefab.GetComponentInChildren<ToyChicaRig>(true).transform.localScale.x,4);
  }
  [Fact] public void ModelFollowsItsOwnFreddysBones(){
    // A second enemy is spawned to prove that changes to one enemy's bones do not leak into the
    // other.
    Load();var enemy=Spawn();var other=Spawn();var visuals=enemy.transform.Find("Enable/Visuals");var canvas=enemy.GetComponentInChildren<Canvas>(true);
    var head=Bone(enemy,"head.bn");head.rotation=Quaternion.Euler(0f,30f,0f)*head.rotation;Bone(enemy,"hip.bn").localPosition+=new Vector3(.1f,0f,0f);
    // Freddy's renderer and canvas are switched on so the frame can be seen turning them off
    // again.
    visuals.GetComponent<SkinnedMeshRenderer>().enabled=true;canvas.enabled=true;
    MonoBehaviour.RunFrame();
    // The other enemy shows that bip_head_04 rests at Euler(10,0,0). The moved enemy's head bone
    // must gain the same 30 degree world turn on top of that rest rotation.
    Same(Quaternion.Euler(0f,30f,0f)*Quaternion.Euler(10f,0f,0f),Bone(enemy,"bip_head_04").rotation);Same(Quaternion.Euler(10f,0f,0f),Bone(other,"bip_head_04").rotation);
    // hip.bn sits at local (0,1,0), so after the 0.1 shift the pelvis must reach world x 0.1,
    // while the other enemy's pelvis stays at 0.
    Assert.Equal(.1f,Bone(enemy,"bip_pelvis_01").position.x,4);Assert.Equal(0f,Bone(other,"bip_pelvis_01").position.x,4);
    Assert.False(visuals.GetComponent<SkinnedMeshRenderer>().enabled);Assert.False(canvas.enabled);Assert.True(visuals.GetComponent<ParticleSystemRenderer>().enabled);
  }
  [Fact] public void CloakRpcsHideAndShowTheModel(){
    Load();var enemy=Spawn();
    // Both RPCs must hide the Toy Chica skin when passed true and show it again when passed false.
    foreach(var rpc in new[]{"CloakedRPC","ForceCloakedRPC"}){Rpc(enemy,rpc,true);Assert.False(Model(enemy).enabled);Rpc(enemy,rpc,false);Assert.True(Model(enemy).enabled);}
  }
  [Fact] public void EyeRpcRecoloursOnlyThisEnemysEyes(){
    // Reading materials makes this enemy's own copies, so the eye colour changes below can be
    // checked against the second enemy.
    Load();var enemy=Spawn();var other=Spawn();var eyes=Model(enemy).materials[2];var original=eyes.color;
    Rpc(enemy,"EyeEmissionRPC",2);Assert.Equal(Color.white,eyes.color);Assert.True(eyes.IsKeywordEnabled("_EMISSION"));
    // materials[1] has the same starting colour as the eyes but must not change, and neither may
    // the other enemy's eyes.
    Assert.Equal(original,Model(enemy).materials[1].color);Assert.Equal(original,Model(other).materials[2].color);
    Rpc(enemy,"EyeEmissionRPC",1);Assert.Equal(Color.red,eyes.color);Assert.True(eyes.IsKeywordEnabled("_EMISSION"));
    Rpc(enemy,"EyeEmissionRPC",0);Assert.Equal(original,eyes.color);Assert.False(eyes.IsKeywordEnabled("_EMISSION"));
  }
  [Fact] public void HostWritesTheHierarchyDumpWhenAsked(){
    var dump=Path.Combine(AppContext.BaseDirectory,"prefab-hierarchy.txt");File.Delete(dump);
    // The host runs in a fresh temporary directory with only the test flag. The dump is still
    // expected beside the test binaries, and it is deleted first so that an old dump cannot pass
    // the test.
    var start=new ProcessStartInfo("dotnet"){WorkingDirectory=Directory.CreateTempSubdirectory().FullName,RedirectStandardOutput=true};start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory,"host.dll"));start.ArgumentList.Add("--toy-chica-test");
    using(var host=Process.Start(start)){host.StandardOutput.ReadToEnd();host.WaitForExit();}
    // The expected line is the hip bone's local (0,1,0), printed in Vector3's two-decimal format.
    Assert.Contains(File.ReadAllLines(dump),line=>line.StartsWith("FenroRix/Enable/Visuals/hip.bn pos=(0.00, 1.00, 0.00)"));
  }
  [Fact] public void DestroyingAnEnemyDestroysItsMaterialCopies(){
    Load();var enemy=Spawn();var copies=Model(enemy).materials;Object.Destroy(enemy);
    // The comparison with null uses the engine's equality, which is true for destroyed objects, so
    // this checks that every copy was destroyed together with the enemy.
    Assert.All(copies,material=>Assert.True(material==null));
  }
}
