using System.Collections;
using Aspose.Words;

namespace import_questions_c.util
{
    /// <summary>
    /// 提取书签之间的内容, 生成新的Word文档
    /// </summary>
    public class AsposeWordsUtil
    {
        /// <summary>
        /// Copies of the block-level nodes (paragraphs, tables) from the one that holds startNode to the
        /// one that holds endNode; the first is cut before startNode and the last after endNode. The two
        /// markers are kept when isInclusive.
        /// </summary>
        public static ArrayList ExtractContent(Node startNode, Node endNode, bool isInclusive)
        {
            Node startBlock = GetBlock(startNode);
            Node endBlock = GetBlock(endNode);
            ArrayList nodes = new ArrayList();
            for (Node block = startBlock; block != null; block = block.NextSibling)
            {
                nodes.Add(block.Clone(true));
                if (block == endBlock)
                {
                    break;
                }
            }
            // 先切最后一块, 开始和结束在同一段落时下标仍然有效
            CutBlock((Node)nodes[nodes.Count - 1], endBlock, endNode, false, isInclusive);
            CutBlock((Node)nodes[0], startBlock, startNode, true, isInclusive);
            if (!isInclusive && endBlock == endNode)
            {
                nodes.RemoveAt(nodes.Count - 1);
            }
            if (!isInclusive && startBlock == startNode)
            {
                nodes.RemoveAt(0);
            }
            return nodes;
        }

        /// <summary>
        /// 生成新文档: emptyDoc 的副本(带样式和页面设置), 放入提取的节点; emptyDoc 本身保持为空
        /// </summary>
        public static Document GenerateDocument(Document srcDoc, Document emptyDoc, ArrayList nodes)
        {
            Document dstDoc = emptyDoc.Clone();
            dstDoc.FirstSection.Body.RemoveAllChildren();
            foreach (Node node in nodes)
            {
                dstDoc.FirstSection.Body.AppendChild(dstDoc.ImportNode(node, true, ImportFormatMode.KeepSourceFormatting));
            }
            return dstDoc;
        }

        private static Node GetBlock(Node node)
        {
            while (node.ParentNode.NodeType != NodeType.Body)
            {
                node = node.ParentNode;
            }
            return node;
        }

        /// <summary>
        /// Removes from the copy of block its children before (or after) the child that holds marker.
        /// </summary>
        private static void CutBlock(Node copy, Node block, Node marker, bool before, bool isInclusive)
        {
            if (block == marker)
            {
                return;
            }
            Node child = marker;
            while (child.ParentNode != block)
            {
                child = child.ParentNode;
            }
            int index = ((CompositeNode)block).IndexOf(child);
            NodeCollection children = ((CompositeNode)copy).ChildNodes;
            for (int i = 0; i < children.Count; i++)
            {
                if ((before ? i < index : i > index) || (i == index && !isInclusive))
                {
                    children[i].Remove();
                }
            }
        }
    }
}
