// Replacement for ObjectListView (namespace BrightIdeasSoftware), which the package registry does not serve:
// a ListView that shows one row per model object, a cell per column from the column's AspectGetter,
// and edits a cell in place on a single click, handing the text to the column's AspectPutter.
// Only the members that MainForm calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public delegate object AspectGetterDelegate(object rowObject);

    public delegate void AspectPutterDelegate(object rowObject, object newValue);

    public class OLVColumn : ColumnHeader
    {
        public AspectGetterDelegate AspectGetter { get; set; }

        public AspectPutterDelegate AspectPutter { get; set; }

        public string GetStringValue(object rowObject)
        {
            // With no AspectGetter, a cell here shows an empty string. The library's OLVColumn
            // instead falls back to the property named by AspectName.
            return AspectGetter == null ? "" : Convert.ToString(AspectGetter(rowObject));
        }
    }

    public class ObjectListView : ListView, ISupportInitialize
    {
        /// <summary>
        /// The stub defines only SingleClick, with the library's value 1, so a CellEditActivation
        /// left at its default of 0 keeps in-place editing off. The library's enum also names None,
        /// DoubleClick and F2Only.
        /// </summary>
        public enum CellEditActivateMode
        {
            SingleClick = 1
        }

        private readonly List<OLVColumn> allColumns = new List<OLVColumn>();
        private readonly List<object> objects = new List<object>();
        private TextBox cellEditor;

        public CellEditActivateMode CellEditActivation { get; set; }

        public List<OLVColumn> AllColumns
        {
            get { return allColumns; }
        }

        public IEnumerable Objects
        {
            get { return objects; }
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }

        public OLVColumn GetColumn(int index)
        {
            return (OLVColumn)Columns[index];
        }

        public void SetObjects(IEnumerable modelObjects)
        {
            BeginUpdate();
            Items.Clear();
            objects.Clear();
            foreach (object model in modelObjects)
            {
                objects.Add(model);
                ListViewItem item = new ListViewItem();
                item.Tag = model;
                for (int i = 1; i < Columns.Count; i++)
                {
                    item.SubItems.Add("");
                }
                FillCells(item);
                Items.Add(item);
            }
            EndUpdate();
        }

        public void UpdateObject(object modelObject)
        {
            RefreshObject(modelObject);
        }

        public void RefreshObject(object modelObject)
        {
            int index = objects.IndexOf(modelObject);
            if (index >= 0)
            {
                FillCells(Items[index]);
            }
        }

        private void FillCells(ListViewItem item)
        {
            for (int i = 0; i < Columns.Count; i++)
            {
                item.SubItems[i].Text = GetColumn(i).GetStringValue(item.Tag);
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            ListViewHitTestInfo hit = HitTest(e.Location);
            if (CellEditActivation != CellEditActivateMode.SingleClick || hit.Item == null || hit.SubItem == null || hit.Location == ListViewHitTestLocations.StateImage)
            {
                return;
            }
            int column = hit.Item.SubItems.IndexOf(hit.SubItem);
            StartCellEdit(hit.Item, column);
        }

        private void StartCellEdit(ListViewItem item, int column)
        {
            CancelCellEdit();
            TextBox editor = new TextBox();
            editor.Bounds = item.SubItems[column].Bounds;
            editor.Text = item.SubItems[column].Text;
            editor.KeyDown += delegate (object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Enter)
                {
                    FinishCellEdit(editor, item, column);
                }
                else if (e.KeyCode == Keys.Escape)
                {
                    CancelCellEdit();
                }
            };
            editor.Leave += delegate (object sender, EventArgs e)
            {
                FinishCellEdit(editor, item, column);
            };
            cellEditor = editor;
            Controls.Add(editor);
            editor.Focus();
            editor.SelectAll();
        }

        private void FinishCellEdit(TextBox editor, ListViewItem item, int column)
        {
            if (cellEditor != editor)
            {
                return;
            }
            cellEditor = null;
            AspectPutterDelegate putter = GetColumn(column).AspectPutter;
            if (putter != null)
            {
                putter(item.Tag, editor.Text);
            }
            RefreshObject(item.Tag);
            Controls.Remove(editor);
            editor.Dispose();
        }

        private void CancelCellEdit()
        {
            TextBox editor = cellEditor;
            cellEditor = null;
            if (editor != null)
            {
                Controls.Remove(editor);
                editor.Dispose();
            }
        }
    }
}
