/*
 * Contract for objects implementing onBuildScene, a parameterless callback method.
 */
namespace Swing.Editor
{
    /// <summary>
    /// 场景Build中被调用方法的对象，实现回调方法可以获取到回调函数
    /// </summary>
    public interface IBuildSceneCallback
    {
        void onBuildScene();
    }
}
