/*
 * Bundles three names for one type (a source name, a system name and an Udon name) with an array
 * flag. The static factories build the common combinations, deriving the source name through
 * UdonTypeNames.SourceName where needed.
 */
namespace Activation {
 internal sealed class UdonTypeDescriptor {
  private readonly string sourceName;

  private readonly string systemName;
  private readonly string udonName;
  private readonly bool isArray;
  public string SourceName() {
   return this.sourceName;
  }

  public string SystemName() {
   return this.systemName;
  }

  public string UdonName() {
   return this.udonName;
  }

  /// <summary>
  /// True when the names differ. ObjectArrayOf("X") gives "SystemObject" against "X", so true;
  /// FromSource never remaps, since it passes typeName as both names.
  /// </summary>
  public bool IsRemapped() {
   return SystemName() != UdonName();
  }

  public bool IsArray() {
   return this.isArray;
  }

  public UdonTypeDescriptor(string sourceName, string systemName, string udonName, bool isArray = false) {
   this.sourceName = sourceName;
   this.systemName = systemName;
   this.udonName = udonName;
   this.isArray = isArray;
  }

  public static UdonTypeDescriptor FromSource(string typeName)
   => new UdonTypeDescriptor(UdonTypeNames.SourceName(typeName), typeName, typeName, false);

  public static UdonTypeDescriptor ObjectArray()
   => new UdonTypeDescriptor("SystemObjectArray", "SystemObject", "SystemObjectArray", false);

  public static UdonTypeDescriptor UdonBehaviourComponent()
   => new UdonTypeDescriptor(UdonTypeNames.SourceName("UnityEngineComponent"), "UnityEngineComponent", "VRCUdonUdonBehaviour", false);

  public static UdonTypeDescriptor ObjectArrayOf(string udonName)
   => new UdonTypeDescriptor("SystemObjectArray", "SystemObject", udonName, false);

  /// <summary>
  /// The only factory here that sets isArray to true; ObjectArray and ObjectArrayOf pass false.
  /// </summary>
  public static UdonTypeDescriptor FromUdonArray(string udonName)
   => new UdonTypeDescriptor(UdonTypeNames.SourceName(udonName), "SystemObject", udonName, true);
 }
}
