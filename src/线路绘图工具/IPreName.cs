namespace 线路绘图工具
{
    /// <summary>
    /// A device named in the IO lists by a full name instead of its shown name.
    /// </summary>
    public interface IPreName
    {
        string FullName { get; }
    }
}
