public class Const
{
    //false: 编辑器下直接读lua文本, true: 读lua的assetbundle
    public static bool LuaBundleMode = false;
}
