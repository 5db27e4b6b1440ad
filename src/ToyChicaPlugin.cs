/*
 * A BepInEx plugin that, at startup, clones the setup and spawn prefabs of the existing
 * EnemyFreddy enemy into a separate enemy. In each clone it replaces the visuals with the skinned
 * model from ToyChicaAsset, then registers the result through REPOLib. Harmony postfixes on three
 * EnemyFreddy RPCs pass cloak and eye state to a ToyChicaVisual on the same object. ToyChicaVisual
 * pairs model bones with the clone's own bones by name. Each LateUpdate, it copies the hidden,
 * still-animated skeleton's rotations and hip sway onto the model and keeps the original renderers
 * off. Registration errors are logged and stored in Error instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using REPOLib.Objects.Sdk;
using UnityEngine;
using FreddyEnemy.AI;
namespace FenroRix {
[BepInPlugin("lorvinia.toychica","Toy Chica Enemy","0.1.0")]
[BepInDependency("erv.FreddyEnemy_Patch",BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("OrtonLongGaming.FreddyEnemy",BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("REPOLib",BepInDependency.DependencyFlags.HardDependency)]
public sealed class ToyChicaPlugin : BaseUnityPlugin {
  /// <summary>
  /// EnemyPrefab holds the first clone; Error holds the full exception text when registration fails
  /// and stays empty otherwise.
  /// </summary>
  public static GameObject EnemyPrefab; public static EnemySetup Setup; public static string Error="";
  GameObject templates; EnemyContent content; Harmony harmony;
  internal static ToyChicaPlugin Instance;
  void Awake() {
    Instance=this;
    // When disabled, Awake returns before creating anything, but Instance is already set.
    if(!Config.Bind("Enemy","Enabled",true,"Register Toy Chica as an additional enemy. Restart after changing.").Value) return;
    // The configured scale is kept within 0.8 to 1.2 and later passed to ToyChicaAsset.Create.
    float size=Config.Bind("Appearance","Scale",1f,new ConfigDescription("Visual scale; restart after changing.",new AcceptableValueRange<float>(0.8f,1.2f))).Value;
    try{
      var original=FreddyEnemy.FreddyEnemy.Freddy;if(original==null||original.Setup==null||original.SpawnObjects.Count==0)throw new InvalidOperationException("Freddy enemy content is unavailable.");
      // Model files are read from an "Assets" folder beside the plugin assembly, using the default
      // file stem.
      var asset=new ToyChicaAsset(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Info.Location),"Assets"));
      // Clones are parented under this inactive, persistent object, so they stay inactive in the
      // hierarchy and their scripts do not start while stored here.
      templates=new GameObject("Toy Chica Prefab Storage");templates.SetActive(false);UnityEngine.Object.DontDestroyOnLoad(templates);
      Setup=UnityEngine.Object.Instantiate(original.Setup);Setup.name="Enemy - FenroRix";
      // The spawn list starts empty so REPOLib registration can fill it; the check after
      // registration compares its count with the clones.
      Setup.spawnObjects=new List<PrefabRef>();Setup.runsPlayed=0;
      content=ScriptableObject.CreateInstance<EnemyContent>();content.name="FenroRix Content";
      // EnemyContent's setup is a private field, so it is set by reflection; if the field is
      // absent, GetField returns null and the resulting exception reaches the catch below.
      typeof(EnemyContent).GetField("_setup",BindingFlags.Instance|BindingFlags.NonPublic).SetValue(content,Setup);
      foreach(var freddyPrefab in original.SpawnObjects) {
        // Names run "FenroRix", "FenroRix 1", "FenroRix 2", and so on.
        var prefab=UnityEngine.Object.Instantiate(freddyPrefab,templates.transform,false);prefab.name="FenroRix"+(content.SpawnObjects.Count==0?"":" "+content.SpawnObjects.Count);
        // The root must carry EnemyParent, and an EnemyFreddy must exist somewhere below it,
        // inactive objects included.
        var parent=prefab.GetComponent<EnemyParent>();var controller=prefab.GetComponentInChildren<EnemyFreddy>(true);
        if(parent==null||controller==null)throw new InvalidOperationException("Unsupported Freddy prefab layout.");
        parent.enemyName="Toy Chica";parent.enemyNameLocalized=null;
        // Renderers are collected before Create adds the skinned renderer, so the new model is
        // never among those hidden.
        var freddyRenderers=prefab.GetComponentsInChildren<Renderer>(true);
        var frame=prefab.transform.Find("Enable/Visuals"); if(frame==null)throw new InvalidOperationException("Freddy visual anchor is missing.");
        // The hidden original skeleton must keep animating although its renderers are off, because
        // ToyChicaVisual copies its pose every frame.
        foreach(var animator in frame.GetComponentsInChildren<Animator>(true))animator.cullingMode=AnimatorCullingMode.AlwaysAnimate;
        var rig=asset.Create(frame,size);
        // Configure needs Rig already set and records rest poses as they are at this moment, so it
        // must follow Create.
        var visual=controller.gameObject.AddComponent<ToyChicaVisual>();visual.Rig=rig;visual.Controller=controller;visual.OriginalRenderers=freddyRenderers;visual.Configure(frame);
        // Particle renderers stay on; every other original renderer is turned off.
        foreach(var renderer in freddyRenderers)if(!(renderer is ParticleSystemRenderer))renderer.enabled=false;
        if(controller.hallucinationCanvas!=null)controller.hallucinationCanvas.enabled=false;
        prefab.SetActive(true);content.SpawnObjects.Add(prefab);if(EnemyPrefab==null)EnemyPrefab=prefab;
        // With the test flag, each prefab's hierarchy is written to the same file, so the file
        // holds the last one.
        if(Array.IndexOf(Environment.GetCommandLineArgs(),"--toy-chica-test")>=0)DumpHierarchy(prefab);
      }
      // PatchAll picks up the three RPC patch classes below.
      harmony=new Harmony("lorvinia.toychica");harmony.PatchAll(typeof(ToyChicaPlugin).Assembly);
      REPOLib.Modules.Enemies.RegisterEnemy(content);
      // Confirms REPOLib added exactly one network prefab per clone to the setup's spawn list.
      if(Setup.spawnObjects.Count!=content.SpawnObjects.Count)throw new InvalidOperationException("Toy Chica network prefab registration failed.");
      Logger.LogInfo("Registered Toy Chica as a separate enemy with "+Setup.spawnObjects.Count+" network prefab(s). Freddy remains registered.");
    }catch(Exception error){Error=error.ToString();Logger.LogError("Toy Chica registration failed: "+error);}
  }
  void DumpHierarchy(GameObject prefab){
    var builder=new System.Text.StringBuilder();
    foreach(var transform in prefab.GetComponentsInChildren<Transform>(true)) {
      // Builds a slash-separated path up to, but not including, the storage object.
      var path=transform.name;var parent=transform.parent;while(parent!=null&&parent!=templates.transform){path=parent.name+"/"+path;parent=parent.parent;}
      builder.Append(path).Append(" pos=").Append(transform.localPosition).Append(" rot=").Append(transform.localEulerAngles).Append(" scale=").Append(transform.localScale);
      // Null entries are skipped, and the component type names follow the transform values.
      foreach(var component in transform.GetComponents<Component>())if(component!=null&&!(component is Transform))builder.Append(" [").Append(component.GetType().Name).Append("]");
      builder.AppendLine();
    }
    System.IO.File.WriteAllText(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Info.Location),"prefab-hierarchy.txt"),builder.ToString());
  }
  /// <summary>
  /// Used by ToyChicaVisual and depends on Instance having been set in Awake.
  /// </summary>
  internal static void Report(Exception error){Instance.Logger.LogError(error);}
}
[HarmonyPatch(typeof(EnemyFreddy),"CloakedRPC")]
static class CloakPatch {
  /// <summary>
  /// The postfix runs after the original RPC; EnemyFreddy objects without a ToyChicaVisual are left
  /// alone.
  /// </summary>
  static void Postfix(EnemyFreddy __instance,bool cloak){var visual=__instance.GetComponent<ToyChicaVisual>();if(visual!=null)visual.SetCloaked(cloak);}
}
[HarmonyPatch(typeof(EnemyFreddy),"ForceCloakedRPC")]
static class ForceCloakPatch {
  static void Postfix(EnemyFreddy __instance,bool cloak){var visual=__instance.GetComponent<ToyChicaVisual>();if(visual!=null)visual.SetCloaked(cloak);}
}
[HarmonyPatch(typeof(EnemyFreddy),"EyeEmissionRPC")]
static class EyePatch {
  /// <summary>
  /// Forwards the RPC's eye state number to SetEyes.
  /// </summary>
  static void Postfix(EnemyFreddy __instance,int state){var visual=__instance.GetComponent<ToyChicaVisual>();if(visual!=null)visual.SetEyes(state);}
}
/// <summary>
/// The high execution order makes this LateUpdate run after most other scripts, so the copied pose
/// reflects their changes to the original bones in the same frame.
/// </summary>
[DefaultExecutionOrder(10000)]
public sealed class ToyChicaVisual : MonoBehaviour {
  public ToyChicaRig Rig; public EnemyFreddy Controller; public Renderer[] OriginalRenderers;
  /// <summary>
  /// Sources[i] drives Targets[i]; both rest arrays hold rotations relative to Frame, captured in
  /// Configure.
  /// </summary>
  public Transform Frame; public Transform[] Sources, Targets; public Quaternion[] SourceRest, TargetRest;
  public Vector3 HipRest, SourceHipRest; public Transform Hip, SourceHip; public bool Initialized, Failed;
  public bool Visible=true; public string EyeState="normal";
  /// <summary>
  /// materials holds this renderer's own material instances from Start, and originalColors restores
  /// their colours in normal eye mode.
  /// </summary>
  Material[] materials; Color[] originalColors; int eyeMode;
  public void Configure(Transform frame){
    Frame=frame;var freddyTransforms=new Dictionary<string,Transform>();
    // The model's own transforms are skipped so its bones are never mapped to themselves; if two
    // original transforms share a name, the later one wins.
    foreach(var transform in frame.GetComponentsInChildren<Transform>(true)){if(transform.IsChildOf(Rig.transform))continue;freddyTransforms[transform.name]=transform;}
    var sources=new List<Transform>();var targets=new List<Transform>();var sourceRest=new List<Quaternion>();var targetRest=new List<Quaternion>();
    foreach(var target in Rig.bones){
      var sourceName=SourceName(target.name); if(sourceName==null||!freddyTransforms.TryGetValue(sourceName,out var source))continue;
      sources.Add(source);targets.Add(target);sourceRest.Add(Quaternion.Inverse(frame.rotation)*source.rotation);targetRest.Add(Quaternion.Inverse(frame.rotation)*target.rotation);
    }
    Sources=sources.ToArray();Targets=targets.ToArray();SourceRest=sourceRest.ToArray();TargetRest=targetRest.ToArray();
    if(Sources.Length<15)throw new InvalidOperationException("Toy Chica skeleton mapping incomplete: "+Sources.Length);
    // The dictionary indexer throws if "hip.bn" is absent, which aborts registration for this
    // prefab.
    Hip=Rig.Bone("bip_pelvis_01");SourceHip=freddyTransforms["hip.bn"];
    // The imported humanoid pelvis has a large authored offset from Freddy's
    // hip. Retain that imported offset while following Freddy's lateral sway.
    HipRest=Rig.transform.InverseTransformPoint(Hip.position);
    SourceHipRest=frame.InverseTransformPoint(SourceHip.position);
  }
  // Delay visual references until the clone's Awake has finished.
  void Start(){
    try{
      // The mapping arrays are public fields so they carry over when the stored prefab is
      // instantiated; this re-checks that they did.
      if(Rig==null||Sources==null||Sources.Length<15)throw new InvalidOperationException("Toy Chica cloned visual lost its rig mapping.");
      // Rig.skin.materials yields material instances for this renderer, so eye colour changes
      // affect only this enemy; OnDestroy destroys them.
      materials=Rig.skin.materials;originalColors=new Color[materials.Length];for(int i=0;i<materials.Length;i++)originalColors[i]=materials[i].color;Initialized=true;UpdateEyes();ApplyVisibility();
    }catch(Exception error){Failed=true;ToyChicaPlugin.Report(error);}
  }
  void LateUpdate(){
    if(!Initialized||Failed)return;
    try{
      var rootRotation=Frame.rotation;var inverse=Quaternion.Inverse(rootRotation);
      for(int i=0;i<Targets.Length;i++) {
        // delta is the source bone's rotation away from its rest, in frame space; applying it to
        // the target's rest means a source elbow turned 30° about the frame's X turns the model
        // elbow by the same 30°.
        var delta=inverse*Sources[i].rotation*Quaternion.Inverse(SourceRest[i]);Targets[i].rotation=rootRotation*delta*TargetRest[i];
      }
      // E.g. if the original hip moved 0.1 sideways in frame space, the pelvis goes to its own
      // rest point plus that 0.1, converted to world space through Frame's rotation and scale.
      var sourceOffset=Frame.InverseTransformPoint(SourceHip.position)-SourceHipRest;
      Hip.position=Rig.transform.TransformPoint(HipRest)+Frame.TransformVector(sourceOffset);
      // Runs every frame, so a renderer or canvas that gets turned back on is turned off again by
      // the next LateUpdate.
      ApplyVisibility();if(Controller.hallucinationCanvas!=null)Controller.hallucinationCanvas.enabled=false;
    }catch(Exception error){Failed=true;ToyChicaPlugin.Report(error);}
  }
  public void SetCloaked(bool cloaked){Visible=!cloaked;ApplyVisibility();}
  /// <summary>
  /// State 1 maps to red and states above 1 to white; any other value is reported as normal.
  /// </summary>
  public void SetEyes(int state){eyeMode=state;EyeState=state>1?"white - stare":state==1?"red - look away":"normal";UpdateEyes();}
  /// <summary>
  /// Only the model follows Visible; the original non-particle renderers are always kept off.
  /// </summary>
  void ApplyVisibility(){if(Rig!=null&&Rig.skin!=null)Rig.skin.enabled=Visible;if(OriginalRenderers!=null)foreach(var renderer in OriginalRenderers)if(renderer!=null&&!(renderer is ParticleSystemRenderer))renderer.enabled=false;}
  void UpdateEyes(){
    if(materials==null)return;
    for(int i=0;i<materials.Length;i++){
      var name=materials[i].name.ToLowerInvariant();
      // Only materials whose lowercased names contain "ligth" or "eye" change; this includes the
      // eye copy made in ToyChicaAsset.
      if(name.Contains("ligth")||name.Contains("eye")){
        var color=eyeMode>1?Color.white:eyeMode==1?Color.red:originalColors[i];
        // In the red and white modes, emission is the colour times three, e.g. red (1,0,0,1)
        // becomes (3,0,0,3); normal mode sets emission to black.
        materials[i].color=color;materials[i].SetColor("_EmissionColor",eyeMode==0?Color.black:color*3f);
        if(eyeMode==0)materials[i].DisableKeyword("_EMISSION");else materials[i].EnableKeyword("_EMISSION");
      }
    }
  }
  /// <summary>
  /// Destroys the per-renderer material instances made in Start; the shared materials are not
  /// touched.
  /// </summary>
  void OnDestroy(){if(materials!=null)foreach(var material in materials)if(material!=null)UnityEngine.Object.Destroy(material);}
  static string SourceName(string name){
    // Maps a model bone name to the original bone name it follows; a null result means the bone is
    // left as imported. The first five names map one-to-one.
    if(name=="bip_pelvis_01")return "hip.bn";if(name=="bip_spine_0_03")return "torso.bn";if(name=="bip_neck_02")return "neck.bn";if(name=="bip_head_04")return "head.bn";if(name=="L_Jaw_09")return "jaw.bn";
    // The side comes from "_L_" or "_R_", with left taken first; e.g. a name starting
    // "bip_lowerArm" that contains "_R_" maps to "r.elbow.bn".
    bool left=name.Contains("_L_"),right=name.Contains("_R_");if(!left&&!right)return null;string side=left?"l.":"r.";
    if(name.StartsWith("bip_upperArm"))return side+"shoulder.bn";if(name.StartsWith("bip_lowerArm"))return side+"elbow.bn";if(name.StartsWith("bip_hand"))return side+"hand.bn";
    if(name.StartsWith("bip_hip"))return side+"upper.leg.bn";if(name.StartsWith("bip_knee"))return side+"lower.leg.bn";if(name.StartsWith("bip_foot"))return side+"foot.bn";
    // Eye bones and EyeLid1_ bones are not driven; "EyeBrow_" does not start with "Eye_", so it
    // still reaches its own mapping.
    if(name.StartsWith("Eye_"))return null;
    if(name.StartsWith("EyeBrow_"))return side+"eyebrow.bn";
    if(name.StartsWith("EyeLid1_"))return null;
    // Finger names containing "_0_" map to the ".01" bone, and all other finger segments map to
    // ".02".
    foreach(var finger in new[]{"thumb","index","middle","pinky"})if(name.StartsWith("bip_"+finger+"_"))return side+finger+(name.Contains("_0_")?".01.bn":".02.bn");
    return null;
  }
}
}
