/*
 * Reads a skinned character model from a custom binary file plus PNG textures in the same folder,
 * checking each count and index it reads, and builds one Unity Mesh with bind poses and
 * Standard-shader materials. The constructor reads bones, vertices, a whole-mesh index list, then
 * one triangle list per material. It then splits the submesh of the material named "Black" into a
 * body part and a separate eye submesh, using vertex bone weights. Create builds a fresh bone
 * hierarchy under a parent and attaches a SkinnedMeshRenderer that shares this one mesh and
 * material array. It returns a ToyChicaRig, which looks bones up by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
namespace FenroRix {
public sealed class ToyChicaAsset {
  /// <summary>
  /// Parallel arrays indexed by bone number: parents holds the parent's index or -1 for a root, and
  /// positions and rotations are local to that parent.
  /// </summary>
  readonly string[] names; readonly int[] parents; readonly Vector3[] positions; readonly Quaternion[] rotations;
  readonly Mesh mesh; readonly Material[] materials;
  public int BoneCount => names.Length;
  public int VertexCount => mesh.vertexCount;
  public ToyChicaAsset(string directory, string stem = "toy-chica") {
    using(var r=new BinaryReader(File.OpenRead(Path.Combine(directory,stem+".bbot")))) {
      // The header is four characters followed by a version number that must equal 3.
      if(new string(r.ReadChars(4))!="BBOT" || r.ReadInt32()!=3) throw new InvalidDataException("Unsupported Toy Chica model format");
      int count=r.ReadInt32(); if(count<1||count>1024) throw new InvalidDataException("Invalid bone count");
      names=new string[count];parents=new int[count];positions=new Vector3[count];rotations=new Quaternion[count];
      // world accumulates each bone's model-space matrix, and bind stores its inverse, which
      // becomes the mesh's bind pose.
      var world=new Matrix4x4[count]; var bind=new Matrix4x4[count];
      for(int i=0;i<count;i++) {
        names[i]=r.ReadString();parents[i]=r.ReadInt32();positions[i]=ReadVector(r);rotations[i]=new Quaternion(r.ReadSingle(),r.ReadSingle(),r.ReadSingle(),r.ReadSingle());
        // A parent index below i guarantees world[parents[i]] was already filled; for example,
        // bone 3 with parent 1 reuses the matrix computed two iterations earlier.
        if(parents[i]>=i || parents[i]<-1) throw new InvalidDataException("Bones must be in parent-first order");
        Matrix4x4 local=Matrix4x4.TRS(positions[i],rotations[i],Vector3.one);
        world[i]=parents[i]<0 ? local : world[parents[i]]*local;bind[i]=world[i].inverse;
      }
      count=r.ReadInt32(); if(count<=0||count>1000000) throw new InvalidDataException("Invalid vertex count");
      var vertices=new Vector3[count]; var normals=new Vector3[count]; var uvs=new Vector2[count]; var weights=new BoneWeight[count];
      for(int i=0;i<count;i++) {
        vertices[i]=ReadVector(r);normals[i]=ReadVector(r);uvs[i]=new Vector2(r.ReadSingle(),r.ReadSingle());
        weights[i]=new BoneWeight{boneIndex0=r.ReadInt32(),boneIndex1=r.ReadInt32(),boneIndex2=r.ReadInt32(),boneIndex3=r.ReadInt32(),weight0=r.ReadSingle(),weight1=r.ReadSingle(),weight2=r.ReadSingle(),weight3=r.ReadSingle()};
      }
      int indexCount=r.ReadInt32(); var triangles=ReadIndices(r,indexCount,count,6000000);
      // indexFormat is assigned before the triangles in this initializer, so indices above 65535
      // are accepted.
      mesh=new Mesh{name="Toy Chica supplied model",indexFormat=UnityEngine.Rendering.IndexFormat.UInt32,vertices=vertices,normals=normals,uv=uvs,boneWeights=weights,bindposes=bind,triangles=triangles};
      int materialCount=r.ReadInt32(); if(materialCount<1||materialCount>32) throw new InvalidDataException("Invalid material count");
      // The mesh starts with one submesh per material, and each loop pass below replaces submesh
      // i's triangles.
      materials=new Material[materialCount];mesh.subMeshCount=materialCount;
      var shader=Shader.Find("Standard"); if(shader==null) throw new InvalidOperationException("Unity Standard shader unavailable");
      for(int i=0;i<materialCount;i++) {
        var material=new Material(shader){name=r.ReadString()}; material.color=ReadColor(r); material.SetFloat("_Metallic",r.ReadSingle());material.SetFloat("_Glossiness",r.ReadSingle());
        // The emission keyword is turned on only when some channel is above zero, so a black
        // emission leaves emission off.
        var emission=ReadColor(r);material.SetColor("_EmissionColor",emission); if(emission.maxColorComponent>0f) material.EnableKeyword("_EMISSION");
        // The texture name must be a bare file name with no directory part; an empty name means
        // the material gets no albedo texture.
        string albedo=r.ReadString(); if(Path.GetFileName(albedo)!=albedo)throw new InvalidDataException("Texture must be beside model");
        if(albedo.Length>0) material.mainTexture=LoadTexture(directory,albedo,false);
        // The metallic map is optional and found by naming convention, e.g. stem "toy-chica" and
        // material 2 give "toy-chica-material-2-metallic.png"; it is loaded as linear data.
        string metallic=stem+"-material-"+i+"-metallic.png"; if(File.Exists(Path.Combine(directory,metallic))) { material.SetTexture("_MetallicGlossMap",LoadTexture(directory,metallic,true));material.EnableKeyword("_METALLICGLOSSMAP");material.SetFloat("_GlossMapScale",1f);}
        // Each material's index count comes just before its indices and may not exceed the
        // whole-mesh index count.
        mesh.SetTriangles(ReadIndices(r,r.ReadInt32(),count,indexCount),i);materials[i]=material;
      }
      // The file must be consumed exactly, or loading fails.
      if(r.BaseStream.Position!=r.BaseStream.Length) throw new InvalidDataException("Trailing model bytes");
      int blackIndex=-1;
      // If several materials are named "Black", the last one is used.
      for(int i=0;i<materials.Length;i++) if(materials[i].name=="Black") blackIndex=i;
      if(blackIndex<0) throw new InvalidDataException("Toy Chica eye surface material is missing.");
      var blackTriangles=mesh.GetTriangles(blackIndex);
      var body=new List<int>();var eyes=new List<int>();
      // A triangle goes to the eye list only when all three of its vertices carry at least 0.9
      // total weight on bones whose names start with "Eye_".
      for(int i=0;i+2<blackTriangles.Length;i+=3) {
        bool isEye=true;
        for(int j=0;j<3;j++) if(EyeWeight(weights[blackTriangles[i+j]],names)<.9f) isEye=false;
        var submesh=isEye?eyes:body;
        submesh.Add(blackTriangles[i]);submesh.Add(blackTriangles[i+1]);submesh.Add(blackTriangles[i+2]);
      }
      // Indices are added in threes, so passing this check needs at least 102 indices, i.e. 34 eye
      // triangles.
      if(eyes.Count<100) throw new InvalidDataException("Toy Chica eyeball geometry could not be isolated.");
      var dynamicMaterials=new Material[materials.Length+1];Array.Copy(materials,dynamicMaterials,materials.Length);
      int eyeIndex=materials.Length;
      // The eye material is a copy of the Black material placed in a new last slot; its name
      // contains "Eyes", which ToyChicaVisual.UpdateEyes matches.
      dynamicMaterials[eyeIndex]=new Material(materials[blackIndex]){name="ToyChicaEyes"};
      mesh.subMeshCount=dynamicMaterials.Length;
      // The Black submesh keeps only the non-eye triangles, so no triangle is drawn twice.
      mesh.SetTriangles(body.ToArray(),blackIndex);
      mesh.SetTriangles(eyes.ToArray(),eyeIndex);
      materials=dynamicMaterials;
      // Bounds and tangents are recalculated after the submesh changes.
      mesh.RecalculateBounds();mesh.RecalculateTangents();
    }
  }
  /// <summary>
  /// Sums the weights of the four influences whose bone names start with "Eye_"; e.g. 0.7 on an eye
  /// bone and 0.3 on the head gives 0.7, which is below the 0.9 cutoff.
  /// </summary>
  static float EyeWeight(BoneWeight weight,string[] boneNames) {
    float total=0f;
    if(boneNames[weight.boneIndex0].StartsWith("Eye_"))total+=weight.weight0;
    if(boneNames[weight.boneIndex1].StartsWith("Eye_"))total+=weight.weight1;
    if(boneNames[weight.boneIndex2].StartsWith("Eye_"))total+=weight.weight2;
    if(boneNames[weight.boneIndex3].StartsWith("Eye_"))total+=weight.weight3;
    return total;
  }
  /// <summary>
  /// Requires length in 0..maximum and a multiple of three, and each index in 0..vertices-1; any
  /// violation throws.
  /// </summary>
  static int[] ReadIndices(BinaryReader reader,int length,int vertices,int maximum) {
    if(length<0||length>maximum||length%3!=0) throw new InvalidDataException("Invalid triangle count");
    var result=new int[length];
    for(int i=0;i<length;i++){result[i]=reader.ReadInt32(); if(result[i]<0||result[i]>=vertices) throw new InvalidDataException("Invalid triangle index");}
    return result;
  }
  static Vector3 ReadVector(BinaryReader reader)=>new Vector3(reader.ReadSingle(),reader.ReadSingle(),reader.ReadSingle());
  static Color ReadColor(BinaryReader reader)=>new Color(reader.ReadSingle(),reader.ReadSingle(),reader.ReadSingle(),reader.ReadSingle());
  /// <summary>
  /// The 2x2 texture is only a placeholder until LoadImage resizes it; mipmaps are on, and linear
  /// is set for non-colour data.
  /// </summary>
  static Texture2D LoadTexture(string directory,string name,bool linear){var texture=new Texture2D(2,2,TextureFormat.RGBA32,true,linear){name=name};var bytes=File.ReadAllBytes(Path.Combine(directory,name));if(!ImageConversion.LoadImage(texture,bytes))throw new InvalidDataException("Invalid texture "+name);texture.wrapMode=TextureWrapMode.Repeat;return texture;}
  public ToyChicaRig Create(Transform parent,float size) {
    var root=new GameObject("Toy Chica Visual");root.transform.SetParent(parent,false);
    var bones=new Transform[names.Length];
    // Bones are created in array order, and the constructor enforced parent-first order, so
    // bones[parents[i]] always exists already.
    for(int i=0;i<bones.Length;i++){bones[i]=new GameObject(names[i]).transform;bones[i].SetParent(parents[i]<0?root.transform:bones[parents[i]],false);bones[i].localPosition=positions[i];bones[i].localRotation=rotations[i];}
    var skin=root.AddComponent<SkinnedMeshRenderer>();skin.sharedMesh=mesh;skin.sharedMaterials=materials;skin.bones=bones;skin.rootBone=bones[0];skin.updateWhenOffscreen=true;skin.quality=SkinQuality.Bone4;skin.localBounds=new Bounds(new Vector3(0f,1.3f,0f),new Vector3(5f,5f,5f));
    // The requested size is applied as a uniform scale on the root, above the whole skeleton.
    root.transform.localScale=Vector3.one*size;
    var rig=root.AddComponent<ToyChicaRig>();rig.bones=bones;rig.skin=skin;return rig;
  }
}
/// <summary>
/// Returns the first bone whose name matches, or null when none does.
/// </summary>
public sealed class ToyChicaRig : MonoBehaviour { public Transform[] bones; public SkinnedMeshRenderer skin; public Transform Bone(string name){for(int i=0;i<bones.Length;i++)if(bones[i].name==name)return bones[i];return null;}}
}
