/*
 * Wraps a single XML node so it can be passed along and read back through getNode.
 */
using System.Xml;

namespace MeldeMex {
	
public struct DeserializerState 
{
    private XmlNode mNode;

    public DeserializerState(XmlNode node)
    {
        mNode = node;
    }

    public XmlNode getNode()
    {
        return mNode;
    }
}

}
