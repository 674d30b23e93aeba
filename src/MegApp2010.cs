using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;

namespace MegApp2010
{
    /// <summary>
    /// Drawing helpers bound to the drawing that is the working database when the instance is made,
    /// which is why Command makes a new one at every document switch.
    /// </summary>
    public class MegDataBase
    {
        readonly Database db = HostApplicationServices.WorkingDatabase;

        /// <summary>
        /// Adds a layer of that name and colour in a transaction of its own, commits it and returns
        /// its id. When isCurrent is true, the layer becomes the drawing's current layer.
        /// </summary>
        public ObjectId CreateLayer(string name, Color color, bool isCurrent)
        {
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                LayerTable lt = (LayerTable)trans.GetObject(db.LayerTableId, OpenMode.ForWrite);
                LayerTableRecord ltr = new LayerTableRecord { Name = name, Color = color };
                ObjectId id = lt.Add(ltr);
                db.TransactionManager.AddNewlyCreatedDBObject(ltr, true);
                if (isCurrent) { db.Clayer = id; }
                trans.Commit();
                return id;
            }
        }
    }

    public class MegEditInput
    {
    }

    public class MegTrans
    {
    }
}
