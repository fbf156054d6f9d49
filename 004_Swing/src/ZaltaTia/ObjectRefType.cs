namespace ZaltaTia
{
    /// <summary>
    /// 对象关联类型
    /// </summary>
    public enum ObjectRefType
    {
        /// <summary>
        /// Declaration order gives Asset 0, SceneObject 1 and Both 2.
        /// </summary>
        Asset,      //游戏资源
        SceneObject,//场景对象
        Both        //两个都可以
    }
}
