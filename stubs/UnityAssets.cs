// Stand-in for the Unity engine's assets (UnityEngine, UnityEngine.Rendering): not the real engine, which
// renders nothing here. Called members only; PNG decoding hands on to StbImageSharp.
using System.Collections.Generic;
using System.Linq;
using StbImageSharp;
namespace UnityEngine.Rendering { public enum IndexFormat { UInt32=1 } }
namespace UnityEngine {
public sealed class Mesh : Object {
  public Rendering.IndexFormat indexFormat; public Vector3[] vertices, normals; public Vector2[] uv; public BoneWeight[] boneWeights; public Matrix4x4[] bindposes; public Bounds bounds;
  List<int[]> subMeshes=new List<int[]>{new int[0]};
  public int vertexCount=>vertices.Length;
  public int[] triangles { set=>subMeshes=new List<int[]>{(int[])value.Clone()}; }
  public int subMeshCount { get=>subMeshes.Count; set{while(subMeshes.Count<value)subMeshes.Add(new int[0]);subMeshes.RemoveRange(value,subMeshes.Count-value);} }
  public void SetTriangles(int[] triangles,int submesh)=>subMeshes[submesh]=(int[])triangles.Clone();
  public int[] GetTriangles(int submesh)=>(int[])subMeshes[submesh].Clone();
  public void RecalculateBounds(){
    var points=vertices.Select(vertex=>vertex.Numeric).ToArray();var min=points.Aggregate(System.Numerics.Vector3.Min);var max=points.Aggregate(System.Numerics.Vector3.Max);
    bounds=new Bounds(Vector3.U((min+max)*.5f),Vector3.U(max-min));
  }
  // Tangents serve shading only, which nothing does here.
  public void RecalculateTangents(){}
}
/// <summary>
/// In this stub any name gives a new shader; Unity's Shader.Find returns null for a shader it
/// cannot find.
/// </summary>
public sealed class Shader : Object { public static Shader Find(string name)=>new Shader{name=name}; }
public sealed class Material : Object {
  public Color color=Color.white; public Texture2D mainTexture;
  readonly Dictionary<string,object> properties=new Dictionary<string,object>(); readonly HashSet<string> keywords=new HashSet<string>();
  /// <summary>
  /// The shader argument is ignored in this stub; in Unity it becomes the material's shader.
  /// </summary>
  public Material(Shader shader){}
  public Material(Material source){name=source.name;color=source.color;mainTexture=source.mainTexture;properties=new Dictionary<string,object>(source.properties);keywords=new HashSet<string>(source.keywords);}
  public void SetFloat(string name,float value)=>properties[name]=value;
  public void SetColor(string name,Color value)=>properties[name]=value;
  public void SetTexture(string name,Texture2D value)=>properties[name]=value;
  public void EnableKeyword(string keyword)=>keywords.Add(keyword);
  public void DisableKeyword(string keyword)=>keywords.Remove(keyword);
  public bool IsKeywordEnabled(string keyword)=>keywords.Contains(keyword);
}
public enum TextureFormat { RGBA32=4 }
public enum TextureWrapMode { Repeat }
public sealed class Texture2D : Object {
  public int width, height; public TextureWrapMode wrapMode;
  public Texture2D(int width,int height,TextureFormat format,bool mipChain,bool linear){this.width=width;this.height=height;}
}
public static class ImageConversion {
  public static bool LoadImage(Texture2D texture,byte[] data){
    // Only the size is taken from the decoded image in this stub; Unity's LoadImage also fills the
    // texture with the image's pixels.
    try{var image=ImageResult.FromMemory(data,ColorComponents.RedGreenBlueAlpha);texture.width=image.Width;texture.height=image.Height;return true;}
    catch(System.Exception){return false;}
  }
}
}
