using System.Windows.Forms;

namespace KeyedTreeNodes
{
    // A folder in the tile browser's tree; Tag holds the folder path.
    internal class KeyTreeNode : TreeNode
    {
        /// <summary>
        /// Only the text is set; Tag stays null until the caller assigns it.
        /// </summary>
        public KeyTreeNode(string text) : base(text)
        {
        }
    }
}
