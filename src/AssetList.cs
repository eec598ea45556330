using System.Collections.Generic;

/// <summary>
/// lua/asset_list.json 的结构: 资源名 => bundle名
/// </summary>
public class AssetList
{
    public Dictionary<string, string> files;
}
