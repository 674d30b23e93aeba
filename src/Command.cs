/*
 * Hooks the module into AutoCAD: Initialize runs StartInI when the extension loads, which records
 * the first active document in BaseClass.m_doc and subscribes to document-manager events. Of those
 * handlers, only DocumentBecameCurrent does any work. It points BaseClass.db, ed and megData at
 * the newly current document so BaseClass methods act on it. The ReportCcx command opens FrmRow.
 */
using System;
using System.ComponentModel;
using System.Data.OleDb;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace ReportCAD
{
    public class Command : IExtensionApplication
    {
        [DllImport("user32.dll")]
        public static extern System.IntPtr SetFocus(IntPtr hwnd);

        [CommandMethod("ReportCcx")]
        public void ReportCcx()
        {
            // Shown modeless, so the command returns at once and the drawing stays usable while
            // the form is open.
            FrmRow frmRow = new FrmRow();
            Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(frmRow);
        }

        /////////////////////////2020年6月21日 添加插件自动启动 IExtensionApplication
        public void Initialize()
        {
            StartInI();
        }

        public void Terminate()
        {
        }

        /// <summary>
        /// The m_doc null check makes a second call add no duplicate handlers. Any exception here
        /// is swallowed.
        /// </summary>
        public void StartInI()
        {
            try
            {
                if (BaseClass.m_doc == null)
                {
                    BaseClass.m_doc = Application.DocumentManager.MdiActiveDocument;
                    Application.DocumentManager.DocumentBecameCurrent += new DocumentCollectionEventHandler(DocumentManager_DocumentBecameCurrent);
                    Application.DocumentManager.DocumentToBeDeactivated += new DocumentCollectionEventHandler(DocumentManager_DocumentToBeDeactivated);
                    Application.DocumentManager.DocumentCreateStarted += new DocumentCollectionEventHandler(DocumentManager_DocumentCreateStarted);
                    Application.DocumentManager.DocumentCreated += new DocumentCollectionEventHandler(DocumentManager_DocumentCreated);
                }
            }
            catch { }
        }

        private void DocumentManager_DocumentCreated(object sender, DocumentCollectionEventArgs e)
        {
        }

        private void DocumentManager_DocumentCreateStarted(object sender, DocumentCollectionEventArgs e)
        {
        }

        private void DocumentManager_DocumentToBeDeactivated(object sender, DocumentCollectionEventArgs e)
        {

        }

        /// <summary>
        /// BaseClass captures db and ed at static initialization, so without this rebinding they
        /// would stay on the earlier drawing after a switch. The calls that follow repeat the same
        /// three assignments.
        /// </summary>
        private void DocumentManager_DocumentBecameCurrent(object sender, DocumentCollectionEventArgs e)
        {
            try
            {
                BaseClass.db = HostApplicationServices.WorkingDatabase;
                BaseClass.megData = new MegApp2010.MegDataBase();
                BaseClass.ed =Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
                RemoveEvents1();
                AddEvents1();
            }
            catch { }
        }

        /// <summary>
        /// Registers nothing. Like RemoveEvents1, it only rebinds the three BaseClass fields to the
        /// current document, and it can also be run as a command.
        /// </summary>
        [CommandMethod("AddEvents1")]
        public void AddEvents1()
        {
            try
            {
                BaseClass.ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
                BaseClass.db = HostApplicationServices.WorkingDatabase;
                BaseClass.megData = new MegApp2010.MegDataBase();
            }
            catch { }
        }

        [CommandMethod("RemoveEvents1")]
        public void RemoveEvents1()
        {
            try
            {
                BaseClass.ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
                BaseClass.db = HostApplicationServices.WorkingDatabase;
                BaseClass.megData = new MegApp2010.MegDataBase();
            }
            catch { }
        }
    }
}
