namespace 线路绘图工具
{
    /// <summary>
    /// 继电器按钮
    /// </summary>
    public class RelayButton : TrackSideDevice
    {
    }
}
