/*
 * Adds no members; it reads and draws just as GraphicElement does.
 */
namespace 线路绘图工具
{
    public class CommandButton : GraphicElement
    {
    }
}
