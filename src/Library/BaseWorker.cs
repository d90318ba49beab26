using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Library.BaseWorker
{
	/// <summary>
	/// Reports the end of a background run with the items it handled.
	/// </summary>
	public delegate void WorkerCompletedEventHandler<T>(object sender, bool ifSuccessful, List<T> ret);

	/// <summary>
	/// Reports an error of a background run.
	/// </summary>
	public delegate void WorkerExceptionEventHandler(object sender, Exception ex);

	/// <summary>
	/// Reports the progress of a transfer.
	/// </summary>
	public delegate void WorkerProgressEventHandler(object sender, long currentValue, long totalValue, string description);

	/// <summary>
	/// A task on items of a tree list, run on the calling thread.
	/// </summary>
	public abstract class BaseWorker<T> where T : ItemEventArgs
	{
		protected CtrlBaseTreeList<T> m_treeList;

		protected ItemType m_itemType;

		protected FrmProgress m_frmProgress;

		public void Run(IList<T> args)
		{
			Run(args, false, false, null);
		}

		/// <summary>
		/// Runs the task, with a progress form owned by owner while it runs when showProgress is set;
		/// raiseProgress has transfers report their progress. Errors reach the caller.
		/// </summary>
		public void Run(IList<T> args, bool showProgress, bool raiseProgress, IWin32Window owner)
		{
			FrmProgress.Run(showProgress, owner, form =>
			{
				m_frmProgress = form;
				try
				{
					_RunAfter(_Run(args, raiseProgress));
				}
				finally
				{
					m_frmProgress = null;
				}
			});
		}

		protected abstract IList<T> _Run(IList<T> args, bool raiseProgress);

		/// <summary>
		/// Runs after the task with its result.
		/// </summary>
		protected virtual IList<T> _RunAfter(IList<T> param)
		{
			return param;
		}
	}

	/// <summary>
	/// Downloads items into local files, on the calling thread or in the background.
	/// </summary>
	public abstract class DownloadWorker<T> : BaseWorker<T> where T : ItemEventArgs
	{
		private Thread m_thread;

		private volatile bool m_cancelled;

		public event WorkerCompletedEventHandler<T> WorkerCompleted;

		public event WorkerExceptionEventHandler WorkerException;

		public event WorkerProgressEventHandler WorkerProgress;

		public bool InProgress
		{
			get { return m_thread != null && m_thread.IsAlive; }
		}

		/// <summary>
		/// Downloads an item and returns its file's path.
		/// </summary>
		protected abstract string Download(T args, bool ifRaiseProgress);

		protected abstract void CancelDownload();

		protected override IList<T> _Run(IList<T> args, bool raiseProgress)
		{
			List<T> done = new List<T>();
			foreach (T item in args)
			{
				if (m_cancelled)
				{
					throw new OperationCanceledException();
				}
				item.BinaryFilePath = Download(item, raiseProgress);
				done.Add(item);
			}
			return done;
		}

		/// <summary>
		/// Downloads on a worker thread, after stopping a run still going; the end is reported by
		/// WorkerCompleted, errors other than a cancel by WorkerException.
		/// </summary>
		public void BeginRun(IList<T> args, bool showProgress, bool raiseProgress)
		{
			if (InProgress)
			{
				Cancel();
				m_thread.Join();
			}
			m_cancelled = false;
			m_thread = new Thread(() =>
			{
				List<T> ret = new List<T>();
				bool ok = false;
				try
				{
					ret.AddRange(_RunAfter(_Run(args, raiseProgress)));
					ok = true;
				}
				catch (Exception ex)
				{
					if (!m_cancelled)
					{
						WorkerException?.Invoke(this, ex);
					}
				}
				WorkerCompleted?.Invoke(this, ok, ret);
			}) { IsBackground = true };
			m_thread.Start();
		}

		/// <summary>
		/// Stops the running download, which then ends unsuccessful.
		/// </summary>
		public void Cancel()
		{
			m_cancelled = true;
			CancelDownload();
		}

		/// <summary>
		/// Reports a transfer's progress to WorkerProgress and the progress form.
		/// </summary>
		protected void OnWorkerProgress(long currentValue, long totalValue, string description)
		{
			WorkerProgress?.Invoke(this, currentValue, totalValue, description);
			m_frmProgress?.Step(description);
		}
	}

	/// <summary>
	/// Loads a host's items from the server and merges them into its list.
	/// </summary>
	public abstract class LoadWorker<T> where T : ItemEventArgs
	{
		protected ItemType m_itemType;

		public ITreeListHost<T> Host { get; set; }

		/// <summary>
		/// Loads the items changed after fromTimestamp.
		/// </summary>
		protected abstract IList<T> LoadDB(DateTime fromTimestamp);

		/// <summary>
		/// Loads every item when ifReload is set, else only those newer than the newest in the list,
		/// and merges them into the list.
		/// </summary>
		public void Run(bool ifReload, bool showProgress, bool raiseProgress, IWin32Window owner)
		{
			FrmProgress.Run(showProgress, owner, form =>
			{
				form?.Step(m_itemType.ToString());
				ICollection<T> held = Host.TreeList.Args;
				DateTime from = ifReload || held.Count == 0 ? DateTime.MinValue : held.Max(args => args.Timestamp);
				Host.TreeList.AddArgsRange(LoadDB(from), true);
			});
		}
	}

	/// <summary>
	/// Removes items from the user's log on the server and from the list.
	/// </summary>
	public class RemoveWorker<T> : BaseWorker<T> where T : ItemEventArgs
	{
		protected override IList<T> _Run(IList<T> args, bool raiseProgress)
		{
			ServerProvider.Server.RemoveLogs(m_itemType, Client.Global.Global.LoginUserId, args.Select(item => item.ItemId).ToList());
			foreach (T item in args.ToList())
			{
				m_treeList.RemoveArgs(item);
			}
			return args;
		}
	}

	/// <summary>
	/// Stores the read state of items on the server.
	/// </summary>
	public class MarkReadWorker<T> : BaseWorker<T> where T : ItemEventArgs
	{
		protected override IList<T> _Run(IList<T> args, bool raiseProgress)
		{
			foreach (T item in args)
			{
				ServerProvider.Server.MarkRead(m_itemType, Client.Global.Global.LoginUserId, item.ItemId, item.IsRead);
			}
			return args;
		}
	}

	/// <summary>
	/// Base of the workers that edit items; it holds their list and item type.
	/// </summary>
	public class EditWorker<T> where T : ItemEventArgs
	{
		protected CtrlBaseTreeList<T> m_treeList;

		protected ItemType m_itemType;
	}

	/// <summary>
	/// Counts the unread items of a list.
	/// </summary>
	public class CountWorker<T> where T : ItemEventArgs
	{
		private readonly CtrlBaseTreeList<T> m_treeList;

		public CountWorker(ItemType itemType, CtrlBaseTreeList<T> treeList)
		{
			m_treeList = treeList;
		}

		public int Count { get; private set; }

		public void ResetCount()
		{
			Count = m_treeList.Args.Count(args => !args.IsRead);
		}
	}
}
