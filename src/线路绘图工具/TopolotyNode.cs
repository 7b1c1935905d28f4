using System.Collections.Generic;

namespace 线路绘图工具
{
    /// <summary>
    /// A section or switch of the station topology with its neighbours on each side. A switch
    /// lists its normal leg first and its reverse leg second.
    /// </summary>
    public class TopolotyNode
    {
        public Device NodeDevice { get; set; }

        public List<TopolotyNode> LeftNodes { get; } = new List<TopolotyNode>();

        public List<TopolotyNode> RightNodes { get; } = new List<TopolotyNode>();
    }
}
