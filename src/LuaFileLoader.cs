/*
 * Supplies Lua source bytes to tolua, from loose files or from asset bundles depending on
 * Const.LuaBundleMode. In bundle mode the constructor reads a JSON list that maps asset paths to
 * bundle names. It then loads each bundle named by the Lua manifest bundle through AddBundle,
 * which registers them in the inherited zipMap. ReadFile turns a module name into an asset name,
 * finds its bundle through the list (falling back to prefixes from _abSearchLst), and loads the
 * TextAsset. Outside bundle mode, ReadTextFile probes a main folder, then the same prefixes, then
 * the raw name as a path.
 */
using UnityEngine;
using LuaInterface;
using Debug = LuaInterface.Debugger;
using System.Collections.Generic;

public class LuaFileLoader : LuaInterface.LuaFileUtils 
{
    const string kManifestFileName     = "lua";                //ABManiFest文件名
    const string kAssetListFileName    = "asset_list.json";    //asset_list索引表

	///lua资源名，(path.lua => bundleName)
	Dictionary<string, string> _asset2Bundle = new Dictionary<string, string>();
    /// <summary>
    /// Folder prefixes tried, in order, when a name is not found directly; the list starts with
    /// "tolua".
    /// </summary>
    List<string> _abSearchLst = new List<string>();

	public LuaFileLoader() 
    {
		// Stores this object in the inherited static instance field.
		instance = this;
		beZip = Const.LuaBundleMode;
        _abSearchLst.Add("tolua");
		
		if (beZip)
		{
            // Both loads fill state that ReadAbFile needs: the asset-to-bundle map and the
            // registered bundles.
            LoadAssetList();
            LoadManiFest();
		}
	}

    /// <summary>
    /// 加载索引表
    /// </summary>
    void LoadAssetList()
    {
        string assetListPath = Utils.GetLuaAssetsPath(kAssetListFileName);
        string fileTxt = null;
        // On Android a path inside StreamingAssets is read through the WWW-based helper; elsewhere
        // a plain file read is used.
        if (Application.platform == RuntimePlatform.Android
            && Utils.IsFileInStreamingAssetsPath(assetListPath)
            )
        {
            fileTxt = Utils.ReadAllTextFromWWW(assetListPath);
        }
        else
        {
            fileTxt = Utils.ReadAllTextFromFile(assetListPath);
        }
        if (fileTxt == null)
            LogUtil.E("LoadAssetList, 资源 索引表 {0} 加载失败", kAssetListFileName);
        AssetList lst = LitJson.JsonMapper.ToObject<AssetList>(fileTxt);
        // ReadAbFile looks keys up as lowercase paths ending in .lua.bytes, optionally under a
        // search prefix.
        _asset2Bundle = lst.files;
    }

    //加载所有的依赖,缓存到lua中
    void LoadManiFest()
    {
        //加载资源列表
        AssetBundle maniFestBundle = Utils.CreateBundleFromFile(Utils.GetLuaAssetsPath(kManifestFileName));
        if (maniFestBundle == null)
            LogUtil.E("LoadManiFest, 资源 Manifest {0} 加载失败", kManifestFileName);
        AssetBundleManifest maniFest = maniFestBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
        // Unload(false) frees the manifest bundle but keeps the loaded manifest object usable.
        maniFestBundle.Unload(false);
        // Every bundle the manifest lists is loaded eagerly.
        foreach (var one in maniFest.GetAllAssetBundles())
        {
            AddBundle(one);
        }
    }

    public void AddBundle(string bundleName)
    {
        // The lowercased name forms both the file path and the key.
        bundleName = bundleName.ToLower();
        AssetBundle bundle = Utils.CreateBundleFromFile(Utils.GetLuaAssetsPath(bundleName));
        if (bundle != null)
        {
            // E.g. "Lua/Common.unity3d" loads file "lua/common.unity3d" and is keyed "lua/common";
            // the asset list must name bundles by these keys for ReadAbFile to find them.
            bundleName = bundleName.Replace(".unity3d", "");
            //这个地方逻辑有点绕，
            //比如说，用工具新打了一个bundle包，这个bundle包含一个lua.lua.byte文件，加载完毕后的key为“lua”			
            //加载之前，先判断一下这个key是否存在，存在就卸载
            if (zipMap.ContainsKey(bundleName))
            {
                zipMap[bundleName].Unload(true);
            }
            AddSearchBundle(bundleName, bundle);
        }
        else
        {
            // On failure nothing changes, so a bundle already registered under that name stays in
            // use.
            Debug.LogError("--- 加载 lua ab 失败, bundleName:{0}", bundleName);
        }
    }

    public override byte[] ReadFile(string luafileName)
    {
		if (beZip)
			return ReadAbFile(luafileName);
		else
			return ReadTextFile(luafileName);
    }

    /// <summary>
    /// 直接读文本文件，编辑器下使用
    /// </summary>
    /// <param name="luafileName"></param>
    /// <returns></returns>
    byte[] ReadTextFile(string luafileName)
    {
        string fileName = luafileName;
        //移除后缀(.lua/.lua.bytes)
        int theDotPos = luafileName.LastIndexOf(".lua");
        if (theDotPos > 0)
        {
            fileName = luafileName.Substring(0, theDotPos);
        }
        fileName = fileName.Replace('.', '/') + ".lua";

        //先查主路径
        var data = Utils.GetLuaByteData(string.Format("lua/{0}", fileName), false);

        //找不到的话，搜附加路径
        if (data == null || data.Length == 0)
        {
            // Prefixes are tried in list order and the first non-empty result wins, e.g.
            // "lua/tolua/game/ui/main.lua".
            foreach (var one in _abSearchLst)
            {
                data = Utils.GetLuaByteData(string.Format("lua/{0}/{1}", one, fileName), false);
                if (data != null && data.Length > 0)
                    break;
            }
        }

        //还找不到，有可能一些非法字符导致lua文件加载失败，此时再加载真实物理路径的文件数据
        if (data == null || data.Length == 0)
        {
            // The last attempt treats the original argument as a file-system path.
            if (System.IO.File.Exists(luafileName))
                data = Utils.ReadAllBytesFromFile(luafileName);
            else
                Debug.LogError("--- 读取lua文件出错 111, fileName:{0}", luafileName);
        }

        if (data == null || data.Length == 0)
        {
            // Null or empty data is still returned after logging, leaving the caller to handle it.
            Debug.LogError("--- 读取lua文件出错 222, fileName:{0}", luafileName);
        }
        return data;
    }

    /// <summary>
    /// 打包好的ab，情景使用
    /// </summary>
    /// <param name="luafileName"></param>
    /// <returns></returns>
    byte[] ReadAbFile(string luafileName)
    {
        string fileName = luafileName;
        //移除后缀(.lua/.lua.bytes)
        int theDotPos = luafileName.LastIndexOf(".lua");
        if (theDotPos > 0)
        {
            fileName = luafileName.Substring(0, theDotPos);
        }
        //转换为资源名称(path/path/file.lua.bytes)
        string assetName = string.Format("{0}.lua.bytes", fileName.Replace('.', '/').ToLower());

        string abName = null;
        string searchPath = null;
        // A direct key is tried first; otherwise each prefix is prepended, and searchPath
        // remembers the matching prefix because the path inside the bundle includes it.
        if (!_asset2Bundle.TryGetValue(assetName, out abName))
        {
            //找不到的话，搜附加路径
            foreach (var one in _abSearchLst)
            {
                string fullPath = string.Format("{0}/{1}", one, assetName);
                if (_asset2Bundle.TryGetValue(fullPath, out abName)) 
                {
                    searchPath = one;
                    break;
                }
            }

            if (abName == null)
            {
                Debug.LogError("--- lua _asset2Bundle not key: {0}", assetName);
                return null;
            }
        }
        AssetBundle zip = null;
        // abName must match a key registered through AddBundle; otherwise null is returned.
        zipMap.TryGetValue(abName, out zip);
        if (zip == null)
        {
            Debug.LogError("--- lua no assetbundle, abName: {0}", abName);
            return null;
        }

        // E.g. with prefix "tolua" this is "assets/lua/tolua/game/ui/main.lua.bytes".
        string fullAssetPathInAB = string.Format("assets/lua/{0}{1}", searchPath != null? searchPath + "/" : "", assetName).ToLower();
        TextAsset lua = zip.LoadAsset<TextAsset>(fullAssetPathInAB);
        if (lua == null)
        {
            Debug.LogError("--- lua bundle no asset, abName: {0}, assetName: {1}", abName, fullAssetPathInAB);
            return null;
        }

        byte[] luaCode = lua.bytes;
        // The TextAsset is released once its bytes are taken, so each read loads it from the
        // bundle again.
        Resources.UnloadAsset(lua);
        return luaCode;
    }
}
