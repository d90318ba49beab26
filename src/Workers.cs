using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.Client.Global;
using PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Calendar.Action.EventArgs;
using PELDEBEX.Client.Framework.Calendar.Editor.EventArgs;

namespace PELDEBEX.Client.Calendar.LogPanel
{
    /// <summary>
    /// Workers for logpanel
    /// </summary>
    public class DownloadWorker : PELDEBEX.Library.BaseWorker.DownloadWorker<NewCalendarEventArgs>
    {
        private ICalendarDB m_db;

        /// <summary>
        /// Creates a new DownloadWorker
        /// </summary>
        /// <param name="treeList"></param>
        public DownloadWorker(CtrlBaseTreeList<NewCalendarEventArgs> treeList)
        {
            m_treeList = treeList;
            m_itemType = ItemType.Calendar;
        }

        /// <summary>
        /// Downloads a calendar item from the server
        /// </summary>
        /// <param name="args"></param>
        /// <param name="ifRaiseProgress"></param>
        protected override string Download(NewCalendarEventArgs args, bool ifRaiseProgress)
        {
            // The DB is fetched on every call and kept in m_db so CancelDownload can reach the
            // same instance that is transferring.
            m_db = ServerProvider.Server.CalendarDB;
            if (ifRaiseProgress)
            {
                // A handler is attached only when the caller wants progress, so a silent download
                // reports nothing to the worker.
                m_db.OnProgress += m_db_OnProgress;
            }

            try
            {
                return m_db.Download(args.ItemId);
            }
            finally
            {
                if (ifRaiseProgress)
                {
                    // Unsubscribing in finally, even when Download throws, keeps the shared
                    // CalendarDB from holding a handler on this worker and firing into it on a
                    // later transfer.
                    m_db.OnProgress -= m_db_OnProgress;
                }
            }
        }
        /// <summary>
        /// Raises worker progress from each transfer event of the calendar DB; it only receives
        /// events while Download has it subscribed.
        /// </summary>
        void m_db_OnProgress(object o, FileTransferEventArgs s)
        {
            this.OnWorkerProgress(s.BytesTransferred, s.BytesTotal, s.Message);
        }

        /// <summary>
        /// Cancels the download
        /// </summary>
        protected override void CancelDownload()
        {
            // Cancels through the DB last fetched by Download, so a cancel affects whichever
            // transfer that instance has running; before the first download there is none.
            m_db?.CancelFileUpload();
        }
    }

    /// <summary>
    /// Edit the item
    /// </summary>
    public class EditWorker : PELDEBEX.Library.BaseWorker.EditWorker<NewCalendarEventArgs>
    {
        /// <summary>
        /// Creates a new EditWorker
        /// </summary>
        /// <param name="treeList"></param>
        public EditWorker(CtrlBaseTreeList<NewCalendarEventArgs> treeList)
        {
            m_treeList = treeList;
            m_itemType = ItemType.Calendar;
        }
    }

    /// <summary>
    /// Loads the logpanel
    /// </summary>
    public class LoadWorker : PELDEBEX.Library.BaseWorker.LoadWorker<NewCalendarEventArgs>
    {
        private readonly ICalendarDB m_itemDB;

        /// <summary>
        /// Creates a new LoadWorker
        /// </summary>
        /// <param name="host"></param>
        /// <param name="itemDB"></param>
        public LoadWorker(ITreeListHost<NewCalendarEventArgs> host, ICalendarDB itemDB)
        {
            this.Host = host;
            m_itemDB = itemDB;
            m_itemType = ItemType.Calendar;
        }

        /// <summary>
        /// Loads items
        /// </summary>
        /// <param name="fromTimestamp"></param>
        /// <returns></returns>
        protected override IList<NewCalendarEventArgs> LoadDB(DateTime fromTimestamp)
        {
            // The login user id is passed twice, once as the user whose entries are read and once
            // in the last argument; only entries changed since fromTimestamp come back.
            return m_itemDB.ReadAll(Global.Global.LoginUserId, fromTimestamp, Global.Global.LoginUserId).Select(GetArgs).ToList();
        }

        /// <summary>
        /// Creates the event args for a calendar user item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public NewCalendarEventArgs GetArgs(CalendarUser item)
        {
            // The cast assumes every CalendarUser from ReadAll is also a Calendar; one that is not
            // throws InvalidCastException and fails the whole load. The new-state fields are
            // carried over as they are.
            return new NewCalendarEventArgs((PELDEBEX.ServerCluster.Calendar.Calendar)item, item.ItemNewDirection, item.ItemNewIsKnown, item.ItemNewIsRead, item.ItemNewTimestamp);
        }
    }

    /// <summary>
    /// Mark item read
    /// </summary>
    public class MarkReadWorker : PELDEBEX.Library.BaseWorker.MarkReadWorker<NewCalendarEventArgs>
    {
        /// <summary>
        /// Creates a new MarkReadWorker
        /// </summary>
        /// <param name="treeList"></param>
        public MarkReadWorker(CtrlBaseTreeList<NewCalendarEventArgs> treeList)
        {
            m_treeList = treeList;
            m_itemType = ItemType.Calendar;
        }
    }

    /// <summary>
    /// Open the calendar item
    /// </summary>
    public class OpenWorker :  PELDEBEX.Library.BaseWorker.DownloadWorker<NewCalendarEventArgs>
    {
        private ICalendarDB m_db;

        /// <summary>
        /// Creates a new OpenWorker
        /// </summary>
        /// <param name="treeList"></param>
        public OpenWorker(CtrlBaseTreeList<NewCalendarEventArgs> treeList)
        {
            m_treeList = treeList;
            m_itemType = ItemType.Calendar;
        }

        /// <summary>
        /// Downloads a calendar item from the server
        /// </summary>
        /// <param name="args"></param>
        /// <param name="ifRaiseProgress"></param>
        protected override string Download(NewCalendarEventArgs args, bool ifRaiseProgress)
        {
            // Same download steps as DownloadWorker: the DB is fetched fresh and kept for
            // CancelDownload, and the progress handler is attached only on request.
            m_db = ServerProvider.Server.CalendarDB;
            if (ifRaiseProgress)
            {
                m_db.OnProgress += m_db_OnProgress;
            }

            try
            {
                return m_db.Download(args.ItemId);
            }
            finally
            {
                if (ifRaiseProgress)
                {
                    // Removed in finally so the handler never outlives the download, even when it
                    // fails.
                    m_db.OnProgress -= m_db_OnProgress;
                }
            }
        }
        void m_db_OnProgress(object o, FileTransferEventArgs s)
        {
            this.OnWorkerProgress(s.BytesTransferred, s.BytesTotal, s.Message);
        }

        /// <summary>
        /// Cancels the download
        /// </summary>
        protected override void CancelDownload()
        {
            m_db.CancelFileUpload();
        }
        /// <summary>
        /// Opens the item
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        protected override IList<NewCalendarEventArgs> _RunAfter(IList<NewCalendarEventArgs> param)
        {
            foreach (NewCalendarEventArgs calenderArgs in param)
            {
                // Null entries in the list are skipped and open no viewer.
                if (calenderArgs != null)
                {
                    Actions.PerformAction(Actions.ViewItem, this, new ViewAppointmentArgs(calenderArgs.Calendar, calenderArgs.BinaryFilePath));
                }
            }
            // The base step still runs after the viewers are requested, and its result is what
            // this step returns.
            return base._RunAfter(param);
        }
    }

    /// <summary>
    /// Remove object 
    /// </summary>
    public class RemoveWorker : PELDEBEX.Library.BaseWorker.RemoveWorker<NewCalendarEventArgs>
    {
        /// <summary>
        /// Creates a new RemoveWorker
        /// </summary>
        /// <param name="treeList"></param>
        public RemoveWorker(CtrlBaseTreeList<NewCalendarEventArgs> treeList)
        {
            m_treeList = treeList;
            m_itemType = ItemType.Calendar;
        }
    }

    /// <summary>
    /// Copies the calendar items to the clipboard
    /// </summary>
    public class CopyWorker : DownloadWorker
    {
        /// <summary>
        /// Creates a new CopyWorker
        /// </summary>
        /// <param name="treeList"></param>
        public CopyWorker(CtrlBaseTreeList<NewCalendarEventArgs> treeList) : base(treeList)
        {
        }

        /// <summary>
        /// Puts the downloaded files on the clipboard as a file-drop list
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        protected override IList<NewCalendarEventArgs> _RunAfter(IList<NewCalendarEventArgs> param)
        {
            StringCollection files = new StringCollection();
            files.AddRange(param.Select(calenderArgs => calenderArgs.BinaryFilePath).ToArray());
            Clipboard.SetFileDropList(files);
            return base._RunAfter(param);
        }
    }

    /// <summary>
    /// Opens the comment of the calendar item
    /// </summary>
    public class CommentWorker : DownloadWorker
    {
        /// <summary>
        /// Creates a new CommentWorker
        /// </summary>
        /// <param name="treeList"></param>
        public CommentWorker(CtrlBaseTreeList<NewCalendarEventArgs> treeList) : base(treeList)
        {
        }

        /// <summary>
        /// Asks for the comment view of each downloaded item
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        protected override IList<NewCalendarEventArgs> _RunAfter(IList<NewCalendarEventArgs> param)
        {
            foreach (NewCalendarEventArgs calenderArgs in param)
            {
                Actions.PerformAction(Actions.ViewComment, this, new ViewAppointmentArgs(calenderArgs.Calendar, calenderArgs.BinaryFilePath));
            }
            return base._RunAfter(param);
        }
    }
}
