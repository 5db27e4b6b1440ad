// Stand-in for the FreddyEnemy mod: not the real mod. Its plugin builds Freddy's content as a loaded prefab
// is kept (under an inactive holder) and registers it; EnemyFreddy's RPCs do nothing of their own here.
using System.Collections.Generic;
using System.Globalization;
using BepInEx;
using REPOLib.Objects.Sdk;
using UnityEngine;
using FreddyEnemy.AI;
namespace FreddyEnemy.AI {
public class EnemyFreddy : MonoBehaviour {
  public Canvas hallucinationCanvas;
  public void CloakedRPC(bool cloak){}
  public void ForceCloakedRPC(bool cloak){}
  public void EyeEmissionRPC(int state){}
}
}
namespace FreddyEnemy {
[BepInPlugin("OrtonLongGaming.FreddyEnemy","FreddyEnemy","1.0.0")]
public class FreddyEnemy : BaseUnityPlugin {
  public static EnemyContent Freddy;
  // Each bone: name, parent, local position; "s." bones stand once per side, mirrored for r.
  static readonly string[] Skeleton={"hip.bn Visuals 0 1 0","torso.bn hip.bn 0 .3 0","neck.bn torso.bn 0 .45 0","head.bn neck.bn 0 .15 0","jaw.bn head.bn 0 -.05 .1",
    "s.shoulder.bn torso.bn .2 .35 0","s.elbow.bn s.shoulder.bn .3 0 0","s.hand.bn s.elbow.bn .25 0 0","s.upper.leg.bn hip.bn .12 0 0","s.lower.leg.bn s.upper.leg.bn 0 -.45 0","s.foot.bn s.lower.leg.bn 0 -.45 .05","s.eyebrow.bn head.bn .06 .12 .12",
    "s.thumb.01.bn s.hand.bn .03 0 .04","s.index.01.bn s.hand.bn .08 0 .03","s.middle.01.bn s.hand.bn .08 0 0","s.pinky.01.bn s.hand.bn .07 0 -.03"};
  void Awake(){
    var holder=new GameObject("Freddy Prefabs");holder.SetActive(false);DontDestroyOnLoad(holder);
    var root=Child(holder.transform,"Freddy");root.gameObject.AddComponent<EnemyParent>().enemyName="Freddy";
    var visuals=Child(Child(root,"Enable"),"Visuals");visuals.gameObject.AddComponent<Animator>();visuals.gameObject.AddComponent<SkinnedMeshRenderer>();visuals.gameObject.AddComponent<ParticleSystemRenderer>();
    var bones=new Dictionary<string,Transform>{["Visuals"]=visuals};
    foreach(var line in Skeleton)foreach(var side in line.StartsWith("s.")?new[]{"l.","r."}:new[]{""}){
      var part=line.Replace("s.",side).Split(' ');var bone=Child(bones[part[1]],part[0]);bones[part[0]]=bone;float At(int index)=>float.Parse(part[index],CultureInfo.InvariantCulture);
      bone.localPosition=new Vector3(At(2)*(side=="r."?-1f:1f),At(3),At(4));
      if(part[0].EndsWith(".01.bn"))Child(bone,part[0].Replace(".01.",".02.")).localPosition=new Vector3(.03f,0f,0f);
    }
    var controller=Child(Child(root,"Enable"),"Controller").gameObject.AddComponent<EnemyFreddy>();controller.hallucinationCanvas=Child(controller.transform,"Hallucination").gameObject.AddComponent<Canvas>();
    Freddy=ScriptableObject.CreateInstance<EnemyContent>();Freddy.name="Freddy Content";
    var setup=ScriptableObject.CreateInstance<EnemySetup>();setup.name="Enemy - Freddy";typeof(EnemyContent).GetField("_setup",System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.NonPublic).SetValue(Freddy,setup);
    Freddy.SpawnObjects.Add(root.gameObject);REPOLib.Modules.Enemies.RegisterEnemy(Freddy);
  }
  static Transform Child(Transform parent,string name){var found=parent.Find(name);if(found!=null)return found;found=new GameObject(name).transform;found.SetParent(parent,false);return found;}
}
}
