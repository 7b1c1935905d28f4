namespace 线路绘图工具
{
    /// <summary>
    /// 车站, a virtual device
    /// </summary>
    public class Station : Device
    {
    }
}
