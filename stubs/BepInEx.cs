// Stand-in for BepInEx, the plugin loader inside the game: not the real loader. Called members only: plugin
// attributes, BaseUnityPlugin's Info, Logger and Config, and the settings file BepInEx/config/<GUID>.cfg.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
namespace BepInEx {
/// <summary>
/// Version is ignored in this stub; BepInEx keeps it as the plugin's version.
/// </summary>
public sealed class BepInPlugin : Attribute { public readonly string GUID, Name; public BepInPlugin(string GUID,string Name,string Version){this.GUID=GUID;this.Name=Name;} }
/// <summary>
/// Both arguments are ignored in this stub; BepInEx orders loading by dependencies and does not
/// load a plugin whose hard dependency is missing.
/// </summary>
[AttributeUsage(AttributeTargets.Class,AllowMultiple=true)] public sealed class BepInDependency : Attribute { public enum DependencyFlags { HardDependency=1 } public BepInDependency(string DependencyGUID,DependencyFlags Flags){} }
public sealed class PluginInfo { public string Location; }
public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour {
  public PluginInfo Info { get; } protected ManualLogSource Logger { get; } protected ConfigFile Config { get; }
  protected BaseUnityPlugin(){var plugin=GetType().GetCustomAttribute<BepInPlugin>();Info=new PluginInfo{Location=GetType().Assembly.Location};Logger=new ManualLogSource(plugin.Name);Config=new ConfigFile(Path.Combine("BepInEx","config",plugin.GUID+".cfg"));}
}
}
namespace BepInEx.Logging {
public sealed class ManualLogSource {
  readonly string source; public ManualLogSource(string source){this.source=source;}
  public void LogInfo(object data)=>Console.WriteLine($"[Info   :{source}] {data}");
  public void LogError(object data)=>Console.WriteLine($"[Error  :{source}] {data}");
}
}
namespace BepInEx.Configuration {
public sealed class ConfigFile {
  readonly Dictionary<string,string> values=new Dictionary<string,string>();
  // "[Section]" starts a section and "Key = Value" sets a key in it; a missing file leaves every default.
  public ConfigFile(string path){
    if(!File.Exists(path))return;string section="";
    foreach(var raw in File.ReadAllLines(path)){var line=raw.Trim();if(line.StartsWith("[")&&line.EndsWith("]"))section=line.Trim('[',']').Trim();else if(!line.StartsWith("#")&&line.Contains('=')){var parts=line.Split('=',2);values[section+"."+parts[0].Trim()]=parts[1].Trim();}}
  }
  public ConfigEntry<T> Bind<T>(string section,string key,T defaultValue,string description)=>Bind(section,key,defaultValue,new ConfigDescription(description));
  /// <summary>
  /// Binding never writes the file in this stub; BepInEx saves bound entries, with their defaults,
  /// to the .cfg file.
  /// </summary>
  public ConfigEntry<T> Bind<T>(string section,string key,T defaultValue,ConfigDescription configDescription){
    object value=defaultValue;
    if(values.TryGetValue(section+"."+key,out var text))try{value=Convert.ChangeType(text,typeof(T),CultureInfo.InvariantCulture);}catch(Exception){}
    return new ConfigEntry<T>((T)(configDescription.AcceptableValues?.Clamp(value)??value));
  }
}
/// <summary>
/// Value is read-only in this stub; BepInEx's ConfigEntry lets Value be set.
/// </summary>
public sealed class ConfigEntry<T> { public T Value { get; } internal ConfigEntry(T value){Value=value;} }
public sealed class ConfigDescription { public readonly AcceptableValueBase AcceptableValues; public ConfigDescription(string description,AcceptableValueBase acceptableValues=null){AcceptableValues=acceptableValues;} }
public abstract class AcceptableValueBase { public abstract object Clamp(object value); }
public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable {
  readonly T min, max; public AcceptableValueRange(T minValue,T maxValue){min=minValue;max=maxValue;}
  public override object Clamp(object value)=>min.CompareTo(value)>0?min:max.CompareTo(value)<0?max:value;
}
}
