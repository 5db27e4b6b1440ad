// Stand-in for the Unity engine's objects, components and lifecycle (UnityEngine): not the real engine,
// which renders nothing here. Called members only; cloning, transforms and the frame run as Unity's do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;
namespace UnityEngine {
public sealed class SerializeField : Attribute {}
public sealed class DefaultExecutionOrder : Attribute { public int order; public DefaultExecutionOrder(int order){this.order=order;} }
public class Object {
  internal bool destroyed;
  public virtual string name { get; set; }
  // As in Unity, a destroyed object compares equal to null.
  public static bool operator==(Object a,Object b)=>ReferenceEquals(a,b)||(a is null||a.destroyed)&&(b is null||b.destroyed);
  public static bool operator!=(Object a,Object b)=>!(a==b);
  /// <summary>
  /// This does nothing in the stub; in Unity it keeps the object alive through scene loads.
  /// </summary>
  public static void DontDestroyOnLoad(Object target){}
  public static T Instantiate<T>(T original) where T : Object {
    if(original is GameObject gameObject){var clone=Clone(gameObject);GameObject.Wake(clone);return clone as T;}
    // Any object other than a GameObject, a component included, is copied alone here, field by
    // field. Unity clones a component's whole GameObject and returns the matching component.
    var copy=(T)Activator.CreateInstance(original.GetType(),true);copy.name=original.name+"(Clone)";CopyFields(original,copy,new Dictionary<Object,Object>());return copy;
  }
  public static GameObject Instantiate(GameObject original,Transform parent,bool instantiateInWorldSpace){var clone=Clone(original);clone.transform.SetParent(parent,instantiateInWorldSpace);return clone;}
  static GameObject Clone(GameObject original){
    var map=new Dictionary<Object,Object>();var root=CloneTree(original,map);root.name+="(Clone)";
    foreach(var pair in map)if(pair.Key is Component component&&!(component is Transform))CopyFields(pair.Key,pair.Value,map);
    return root;
  }
  static GameObject CloneTree(GameObject original,Dictionary<Object,Object> map){
    var clone=new GameObject(original.name){activeSelf=original.activeSelf};var from=original.transform;var to=clone.transform;map[original]=clone;map[from]=to;
    to.localPosition=from.localPosition;to.localRotation=from.localRotation;to.localScale=from.localScale;
    foreach(var component in original.components)if(!(component is Transform))map[component]=clone.Attach((Component)Activator.CreateInstance(component.GetType(),true));
    foreach(var child in from.children)CloneTree(child.gameObject,map).transform.Attach(to);
    return clone;
  }
  // Unity copies public and [SerializeField] fields; references into the clone point at their copies.
  static void CopyFields(Object from,Object to,Dictionary<Object,Object> map){
    for(var type=from.GetType();type!=typeof(Object);type=type.BaseType)
      foreach(var field in type.GetFields(BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.DeclaredOnly))
        if(!field.IsInitOnly&&(field.IsPublic||field.IsDefined(typeof(SerializeField))))field.SetValue(to,Copy(field.GetValue(from),map));
  }
  static object Copy(object value,Dictionary<Object,Object> map){
    if(value is Object reference)return map.TryGetValue(reference,out var copy)?copy:reference;
    if(value is Array array){var result=Array.CreateInstance(array.GetType().GetElementType(),array.Length);for(int i=0;i<array.Length;i++)result.SetValue(Copy(array.GetValue(i),map),i);return result;}
    if(value is IList list&&value.GetType().IsGenericType){var result=(IList)Activator.CreateInstance(value.GetType());foreach(var item in list)result.Add(Copy(item,map));return result;}
    return value;
  }
  /// <summary>
  /// Destruction and OnDestroy happen at once in this stub; Unity's Destroy waits until after the
  /// current Update loop.
  /// </summary>
  public static void Destroy(Object target){
    if(target is null||target.destroyed)return;
    if(target is GameObject gameObject){gameObject.transform.Attach(null);foreach(var child in gameObject.transform.children.ToArray())Destroy(child.gameObject);foreach(var component in gameObject.components.Skip(1).ToArray())Destroy(component);gameObject.transform.destroyed=true;}
    else if(target is Component component){if(component is MonoBehaviour behaviour){if(behaviour.awake)MonoBehaviour.Send(behaviour,"OnDestroy");MonoBehaviour.all.Remove(behaviour);}component.gameObject.components.Remove(component);}
    target.destroyed=true;
  }
}
public class ScriptableObject : Object { public static T CreateInstance<T>() where T : ScriptableObject=>Activator.CreateInstance<T>(); }
public sealed class GameObject : Object {
  internal readonly List<Component> components=new List<Component>(); internal bool activeSelf=true;
  public GameObject(string name){this.name=name;Attach(new Transform());}
  public Transform transform=>(Transform)components[0];
  internal bool activeInHierarchy=>activeSelf&&(transform.parent is null||transform.parent.gameObject.activeInHierarchy);
  internal Component Attach(Component component){component.gameObject=this;components.Add(component);if(component is MonoBehaviour behaviour)MonoBehaviour.all.Add(behaviour);return component;}
  /// <summary>
  /// Only Awake is sent in this stub; Unity also sends OnEnable and OnDisable as objects and
  /// behaviours turn on or off.
  /// </summary>
  public void SetActive(bool value){activeSelf=value;Wake(this);}
  // Awake runs once a component is active in the hierarchy, and never under an inactive parent.
  internal static void Wake(GameObject gameObject){
    if(!gameObject.activeInHierarchy)return;
    foreach(var behaviour in gameObject.components.OfType<MonoBehaviour>().ToArray())if(!behaviour.awake){behaviour.awake=true;MonoBehaviour.Send(behaviour,"Awake");}
    foreach(var child in gameObject.transform.children.ToArray())Wake(child.gameObject);
  }
  public T AddComponent<T>() where T : Component{var component=(T)Attach(Activator.CreateInstance<T>());Wake(this);return component;}
  public T GetComponent<T>()=>components.OfType<T>().FirstOrDefault();
  public T GetComponentInChildren<T>(bool includeInactive)=>GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
  // Depth-first, self first; without includeInactive, inactive children are passed over.
  public T[] GetComponentsInChildren<T>(bool includeInactive)=>components.OfType<T>().Concat(transform.children.Where(child=>includeInactive||child.gameObject.activeInHierarchy).SelectMany(child=>child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
}
public class Component : Object {
  public GameObject gameObject { get; internal set; }
  public Transform transform=>gameObject.transform;
  public override string name { get=>gameObject.name; set=>gameObject.name=value; }
  public T GetComponent<T>()=>gameObject.GetComponent<T>();
  public T[] GetComponents<T>()=>gameObject.components.OfType<T>().ToArray();
  public T[] GetComponentsInChildren<T>(bool includeInactive)=>gameObject.GetComponentsInChildren<T>(includeInactive);
}
public sealed class Transform : Component {
  internal readonly List<Transform> children=new List<Transform>();
  public Vector3 localPosition, localScale=Vector3.one; public Quaternion localRotation=Quaternion.identity;
  public Transform parent { get; private set; }
  internal void Attach(Transform newParent){parent?.children.Remove(this);parent=newParent;newParent?.children.Add(this);}
  public void SetParent(Transform newParent,bool worldPositionStays){var position=this.position;var rotation=this.rotation;Attach(newParent);if(worldPositionStays){this.position=position;this.rotation=rotation;}GameObject.Wake(gameObject);}
  public Transform Find(string path){
    var found=this;foreach(var part in path.Split('/')){found=found.children.FirstOrDefault(child=>child.name==part);if(found is null)return null;}
    return found;
  }
  public bool IsChildOf(Transform ancestor){for(var transform=this;transform!=null;transform=transform.parent)if(transform==ancestor)return true;return false;}
  public Vector3 localEulerAngles=>localRotation.eulerAngles;
  N.Matrix4x4 World=>N.Matrix4x4.CreateScale(localScale.Numeric)*N.Matrix4x4.CreateFromQuaternion(localRotation.Numeric)*N.Matrix4x4.CreateTranslation(localPosition.Numeric)*(parent is null?N.Matrix4x4.Identity:parent.World);
  public Vector3 position { get=>Vector3.U(World.Translation); set=>localPosition=parent is null?value:parent.InverseTransformPoint(value); }
  public Quaternion rotation { get=>parent is null?localRotation:parent.rotation*localRotation; set=>localRotation=parent is null?value:Quaternion.Inverse(parent.rotation)*value; }
  public Vector3 TransformPoint(Vector3 point)=>Vector3.U(N.Vector3.Transform(point.Numeric,World));
  public Vector3 InverseTransformPoint(Vector3 point){N.Matrix4x4.Invert(World,out var inverse);return Vector3.U(N.Vector3.Transform(point.Numeric,inverse));}
  public Vector3 TransformVector(Vector3 vector)=>Vector3.U(N.Vector3.TransformNormal(vector.Numeric,World));
}
public class Behaviour : Component { public bool enabled=true; }
public class MonoBehaviour : Behaviour {
  internal static readonly List<MonoBehaviour> all=new List<MonoBehaviour>(); internal bool awake, started;
  // Runs one frame: Start once, then LateUpdate, by [DefaultExecutionOrder], for each active, enabled behaviour.
  public static void RunFrame(){
    var live=all.Where(behaviour=>behaviour.awake&&behaviour.enabled&&behaviour.gameObject.activeInHierarchy).OrderBy(behaviour=>behaviour.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order??0).ToList();
    foreach(var behaviour in live)if(!behaviour.started){behaviour.started=true;Send(behaviour,"Start");}
    // Unity sends Update before LateUpdate every frame; this stub's frame sends no Update.
    foreach(var behaviour in live)if(!behaviour.destroyed)Send(behaviour,"LateUpdate");
  }
  // Exceptions in these messages are logged, not thrown, as in Unity.
  internal static void Send(MonoBehaviour behaviour,string message){
    try{behaviour.GetType().GetMethod(message,BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic,Type.EmptyTypes)?.Invoke(behaviour,null);}
    catch(TargetInvocationException error){Console.Error.WriteLine(error.InnerException);}
  }
}
public class Canvas : Behaviour {}
public enum AnimatorCullingMode { AlwaysAnimate }
public class Animator : Behaviour { public AnimatorCullingMode cullingMode; }
public enum SkinQuality { Bone4=4 }
public class Renderer : Component {
  public bool enabled=true; public Material[] sharedMaterials=new Material[0]; Material[] copies;
  // As in Unity, the first call copies the shared materials for this renderer alone.
  public Material[] materials { get { if(copies==null){copies=sharedMaterials.Select(material=>new Material(material){name=material.name+" (Instance)"}).ToArray();sharedMaterials=copies;} return copies; } }
}
public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; public Transform[] bones; public Transform rootBone; public bool updateWhenOffscreen; public SkinQuality quality; public Bounds localBounds; }
public class ParticleSystemRenderer : Renderer {}
}
