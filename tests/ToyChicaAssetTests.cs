/*
 * Checks that the shipped asset loads with the expected bone, vertex, submesh and material layout,
 * and that corrupted inputs make the loader throw InvalidDataException. Failure cases copy the
 * asset folder to a temporary directory and replace the model or albedo bytes there.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using FenroRix;
using UnityEngine;
using Xunit;
[assembly: CollectionBehavior(DisableTestParallelization=true)]
public class ToyChicaAssetTests {
  static readonly string Assets=Path.Combine(AppContext.BaseDirectory,"Assets");
  [Fact] public void ShippedModelLoadsWithItsEyesApart(){
    var asset=new ToyChicaAsset(Assets);Assert.Equal(39,asset.BoneCount);Assert.Equal(64,asset.VertexCount);
    var skin=asset.Create(new GameObject("Parent").transform,1f).skin;var materials=skin.sharedMaterials;
    Assert.Equal(new[]{"Body","Black","ToyChicaEyes"},materials.Select(material=>material.name));Assert.Equal(3,skin.sharedMesh.subMeshCount);
    // GetTriangles returns three indices per triangle, so 48 and 24 triangles give 144 and 72.
    Assert.Equal(48*3,skin.sharedMesh.GetTriangles(2).Length);Assert.Equal(24*3,skin.sharedMesh.GetTriangles(1).Length);
    Assert.True(materials[0].IsKeywordEnabled("_METALLICGLOSSMAP"));Assert.False(materials[1].IsKeywordEnabled("_METALLICGLOSSMAP"));
  }
  [Fact] public void MalformedFilesAreRefused(){
    var model=File.ReadAllBytes(Path.Combine(Assets,"toy-chica.bbot"));
    Assert.Contains("Unsupported",Broken(With(model,0,(byte)'X')));
    // Zeroes the four bytes that sit thirteen bytes plus the pelvis name's length into the file.
    Assert.Contains("parent-first",Broken(With(model,13+"bip_pelvis_01".Length,0,0,0,0)));
    Assert.Contains("Trailing",Broken(model.Append((byte)0).ToArray()));
    // Latin-1 maps each byte to one character and back, so only the replaced name changes and the
    // file length stays the same.
    Assert.Contains("eye surface",Broken(Encoding.Latin1.GetBytes(Encoding.Latin1.GetString(model).Replace("Black","Blank"))));
    Assert.Contains("Invalid texture",Broken(model,new byte[]{1,2,3}));
  }
  /// <summary>
  /// Works on a clone, so the shared model bytes stay intact for the later cases.
  /// </summary>
  static byte[] With(byte[] data,int at,params byte[] bytes){var copy=(byte[])data.Clone();bytes.CopyTo(copy,at);return copy;}
  static string Broken(byte[] model,byte[] albedo=null){
    // Every shipped file is copied first, so only the overwritten file differs from a valid asset
    // folder.
    var directory=Directory.CreateTempSubdirectory().FullName;foreach(var file in Directory.GetFiles(Assets))File.Copy(file,Path.Combine(directory,Path.GetFileName(file)));
    File.WriteAllBytes(Path.Combine(directory,"toy-chica.bbot"),model);if(albedo!=null)File.WriteAllBytes(Path.Combine(directory,"toy-chica.png"),albedo);
    return Assert.Throws<InvalidDataException>(()=>new ToyChicaAsset(directory)).Message;
  }
}
