namespace 线路绘图工具
{
    /// <summary>
    /// 区段
    /// </summary>
    public class Section : TrackSideDevice
    {
    }
}
