// Stand-in for the Unity engine's math types (UnityEngine): not the real engine. Called members only;
// System.Numerics does the math underneath, in Unity's conventions (a*b applies b first, Euler in ZXY order).
using System;
using System.Globalization;
using N = System.Numerics;
namespace UnityEngine {
public struct Vector2 { public float x, y; public Vector2(float x,float y){this.x=x;this.y=y;} }
public struct Vector3 {
  public float x, y, z;
  public Vector3(float x,float y,float z){this.x=x;this.y=y;this.z=z;}
  public static Vector3 one=>new Vector3(1f,1f,1f);
  public static Vector3 operator+(Vector3 a,Vector3 b)=>new Vector3(a.x+b.x,a.y+b.y,a.z+b.z);
  public static Vector3 operator-(Vector3 a,Vector3 b)=>new Vector3(a.x-b.x,a.y-b.y,a.z-b.z);
  public static Vector3 operator*(Vector3 a,float d)=>new Vector3(a.x*d,a.y*d,a.z*d);
  public override string ToString()=>string.Format(CultureInfo.InvariantCulture,"({0:F2}, {1:F2}, {2:F2})",x,y,z);
  internal N.Vector3 Numeric=>new N.Vector3(x,y,z);
  internal static Vector3 U(N.Vector3 v)=>new Vector3(v.X,v.Y,v.Z);
}
public struct Quaternion {
  public float x, y, z, w;
  public Quaternion(float x,float y,float z,float w){this.x=x;this.y=y;this.z=z;this.w=w;}
  public static Quaternion identity=>new Quaternion(0f,0f,0f,1f);
  public static Quaternion operator*(Quaternion a,Quaternion b)=>U(a.Numeric*b.Numeric);
  public static Quaternion Inverse(Quaternion q)=>U(N.Quaternion.Inverse(q.Numeric));
  public static Quaternion Euler(float x,float y,float z)=>U(N.Quaternion.CreateFromYawPitchRoll(y*MathF.PI/180f,x*MathF.PI/180f,z*MathF.PI/180f));
  // Unity applies z, then x, then y; angles come back in 0..360.
  public Vector3 eulerAngles { get {
    float ex=MathF.Asin(Math.Clamp(-2f*(y*z-w*x),-1f,1f)),ey=MathF.Atan2(2f*(x*z+w*y),1f-2f*(x*x+y*y)),ez=MathF.Atan2(2f*(x*y+w*z),1f-2f*(x*x+z*z));
    static float Degrees(float r)=>(r*180f/MathF.PI+360f)%360f;
    return new Vector3(Degrees(ex),Degrees(ey),Degrees(ez));
  } }
  internal N.Quaternion Numeric=>new N.Quaternion(x,y,z,w);
  internal static Quaternion U(N.Quaternion q)=>new Quaternion(q.X,q.Y,q.Z,q.W);
}
// Holds System.Numerics' row-vector matrix, so Unity's a*b is b*a underneath.
public struct Matrix4x4 {
  internal N.Matrix4x4 m;
  public static Matrix4x4 TRS(Vector3 position,Quaternion rotation,Vector3 scale)=>new Matrix4x4{m=N.Matrix4x4.CreateScale(scale.Numeric)*N.Matrix4x4.CreateFromQuaternion(rotation.Numeric)*N.Matrix4x4.CreateTranslation(position.Numeric)};
  public static Matrix4x4 operator*(Matrix4x4 a,Matrix4x4 b)=>new Matrix4x4{m=b.m*a.m};
  public Matrix4x4 inverse { get { N.Matrix4x4.Invert(m,out var result);return new Matrix4x4{m=result}; } }
}
public struct Color {
  public float r, g, b, a;
  public Color(float r,float g,float b,float a){this.r=r;this.g=g;this.b=b;this.a=a;}
  public static Color white=>new Color(1f,1f,1f,1f); public static Color red=>new Color(1f,0f,0f,1f); public static Color black=>new Color(0f,0f,0f,1f);
  public static Color operator*(Color c,float d)=>new Color(c.r*d,c.g*d,c.b*d,c.a*d);
  public float maxColorComponent=>MathF.Max(r,MathF.Max(g,b));
  public override string ToString()=>string.Format(CultureInfo.InvariantCulture,"RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})",r,g,b,a);
}
public struct BoneWeight { public int boneIndex0, boneIndex1, boneIndex2, boneIndex3; public float weight0, weight1, weight2, weight3; }
public struct Bounds { public Vector3 center, size; public Bounds(Vector3 center,Vector3 size){this.center=center;this.size=size;} }
}
