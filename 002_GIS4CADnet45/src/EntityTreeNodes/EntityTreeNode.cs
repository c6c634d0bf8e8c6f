using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;

namespace EntityTreeNodes
{
    // An image file in the tile browser's tree; Tag holds the file path, the entity id is the RasterImage made from it.
    internal class EntityTreeNode : TreeNode
    {
        private ObjectId entityId = ObjectId.Null;

        public EntityTreeNode(string text) : base(text)
        {
        }

        public ObjectId GetEntityId()
        {
            return entityId;
        }

        public void SetEntityId(ObjectId id)
        {
            entityId = id;
        }
    }
}
