/// <summary>
/// Serializable group of three materials: a target plus active and inactive variants.
/// </summary>
[System.Serializable]
public class MaterialMap {
    public UnityEngine.Material Target;
    public UnityEngine.Material Active;
    public UnityEngine.Material Inactive;
}
