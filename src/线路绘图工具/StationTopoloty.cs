/*
 * Builds the station's track graph from a topology file in two passes: the first makes a node for
 * each Node element and ties it to the drawn section or switch with that name and ID; the second
 * links neighbours by name once all nodes exist, so a node may name one that comes later in the
 * file.
 */
using System.Collections.Generic;
using System.Xml;

namespace 线路绘图工具
{
    /// <summary>
    /// 车站拓扑: the sections and switches and how they join.
    /// </summary>
    public class StationTopoloty
    {
        public List<TopolotyNode> Nodes { get; } = new List<TopolotyNode>();

        /// <summary>
        /// Each Node names its section or switch by Name and ID, and its neighbours in Left and
        /// Right by the names of other nodes, comma-separated.
        /// </summary>
        public static StationTopoloty Open(string path, List<GraphicElement> elements)
        {
            StationTopoloty topo = new StationTopoloty();
            Dictionary<string, TopolotyNode> nodesByName = new Dictionary<string, TopolotyNode>();
            List<string[]> neighbours = new List<string[]>();

            using (XmlReader reader = XmlReader.Create(path))
            {
                while (reader.ReadToFollowing("Node"))
                {
                    string name = reader.GetAttribute("Name");
                    int id = int.Parse(reader.GetAttribute("ID"));
                    TopolotyNode node = new TopolotyNode();
                    // NodeDevice stays null when no section or switch matches both name and ID.
                    node.NodeDevice = elements.Find(e => (e is Section || e is RailSwitch) && e.Name == name && (e as Device).ID == id) as Device;
                    topo.Nodes.Add(node);
                    // Node names must be unique; Dictionary.Add throws on a repeat.
                    nodesByName.Add(name, node);
                    neighbours.Add(new string[] { reader.GetAttribute("Left"), reader.GetAttribute("Right") });
                }
            }

            for (int i = 0; i < topo.Nodes.Count; i++)
            {
                // neighbours[i] belongs to Nodes[i], since both are added in the same loop.
                AddNeighbours(topo.Nodes[i].LeftNodes, neighbours[i][0], nodesByName);
                AddNeighbours(topo.Nodes[i].RightNodes, neighbours[i][1], nodesByName);
            }
            return topo;
        }

        private static void AddNeighbours(List<TopolotyNode> side, string names, Dictionary<string, TopolotyNode> nodesByName)
        {
            if (string.IsNullOrEmpty(names))
            {
                return;
            }
            foreach (string name in names.Split(','))
            {
                // An unknown name, or one with a space after its comma, throws
                // KeyNotFoundException.
                side.Add(nodesByName[name]);
            }
        }
    }
}
