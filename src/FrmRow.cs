/*
 * Shows the drawing's ZLSZ record as a grid of 74 rows of 8 cells and fills the grid from that
 * record when the dialog opens. Save writes every cell back as a text value. Create asks
 * BaseClass.CreateFireLayers to build the layers and reports the outcome on the command line.
 */
using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;

namespace ReportCAD
{
    /// <summary>
    /// Modeless dialog that keeps the 74 entries of the drawing's "ZLSZ" record, 8 cells each in the
    /// order that BaseClass.CreateFireLayers reads, and creates the fire layers from them.
    /// </summary>
    public class FrmRow : Form
    {
        internal DataGridView dgvRows = new DataGridView();
        internal Button btnSave = new Button();
        internal Button btnCreate = new Button();

        public FrmRow()
        {
            Text = "消防图层设置";
            Width = 900;
            Height = 600;
            dgvRows.Dock = DockStyle.Fill;
            dgvRows.AllowUserToAddRows = false;
            dgvRows.AllowUserToDeleteRows = false;
            foreach (string caption in new[] { "标记", "索引颜色", "图层名", "红", "绿", "蓝", "线型", "线宽" })
            {
                dgvRows.Columns.Add(caption, caption);
            }
            // With AllowUserToAddRows off the grid has no extra new-row line, so there are exactly
            // 74 rows, one per entry.
            dgvRows.Rows.Add(74);
            btnSave.Text = "保存";
            btnSave.Click += btnSave_Click;
            btnCreate.Text = "创建图层";
            btnCreate.Click += btnCreate_Click;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.Add(btnSave);
            buttons.Controls.Add(btnCreate);
            Controls.Add(dgvRows);
            Controls.Add(buttons);

            // An empty buffer, when nothing is saved in this drawing, leaves the rows empty.
            TypedValue[] values = BaseClass.GetXrecordinDictionary("ZLSZ").AsArray();
            for (int i = 0; i < values.Length; i++)
            {
                // Entry i goes to row i / 8, column i % 8; for example, entry 13 lands in row 1,
                // column 5.
                dgvRows.Rows[i / 8].Cells[i % 8].Value = values[i].Value;
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Commits the cell still being edited; without it, that cell's typed value would be
            // missed by the loop below.
            dgvRows.EndEdit();
            TypedValue[] values = new TypedValue[74 * 8];
            for (int i = 0; i < values.Length; i++)
            {
                // Convert.ToString turns an empty cell into an empty string, so all 592 entries
                // are written.
                values[i] = new TypedValue((int)DxfCode.Text, Convert.ToString(dgvRows.Rows[i / 8].Cells[i % 8].Value));
            }
            // The dictionary must exist first, since AddXrecordinDictionary stores nothing and
            // returns ObjectId.Null without it.
            BaseClass.GetNamedDictionary("ZLSZ");
            BaseClass.AddXrecordinDictionary("ZLSZ", new ResultBuffer(values));
        }

        private void btnCreate_Click(object sender, EventArgs e)
        {
            BaseClass.ed.WriteMessage(BaseClass.CreateFireLayers() ? "\n消防图层已创建。" : "\n消防图层创建失败。");
        }
    }
}
