using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;
using PELDEBEX.Client.Config;

namespace PELDEBEX.Client.Framework
{
	/// <summary>
	/// Handles an event or action raised on a module.
	/// </summary>
	public delegate System.EventArgs ModuleEventHandler(string eventName, object sender, System.EventArgs args);

	/// <summary>
	/// One module of the client: the handlers registered on it, by event or action name.
	/// </summary>
	public class ModuleInfo
	{
		private readonly Dictionary<string, List<ModuleEventHandler>> m_handlers = new Dictionary<string, List<ModuleEventHandler>>();

		/// <summary>
		/// Registers a handler for a name. An exclusive handler replaces those registered before it.
		/// </summary>
		public void AddSupportedEvent(string eventName, ModuleEventHandler handler, bool exclusive)
		{
			lock (m_handlers)
			{
				List<ModuleEventHandler> list;
				if (!m_handlers.TryGetValue(eventName, out list))
				{
					m_handlers[eventName] = list = new List<ModuleEventHandler>();
				}
				if (exclusive)
				{
					list.Clear();
				}
				list.Add(handler);
			}
		}

		public void RemoveSupportedEvent(string eventName, ModuleEventHandler handler)
		{
			lock (m_handlers)
			{
				List<ModuleEventHandler> list;
				if (m_handlers.TryGetValue(eventName, out list))
				{
					list.Remove(handler);
				}
			}
		}

		/// <summary>
		/// Calls every handler registered for the name and returns the last handler's result.
		/// </summary>
		public System.EventArgs RaiseEvent(string eventName, object sender, System.EventArgs args)
		{
			ModuleEventHandler[] handlers;
			lock (m_handlers)
			{
				List<ModuleEventHandler> list;
				handlers = m_handlers.TryGetValue(eventName, out list) ? list.ToArray() : new ModuleEventHandler[0];
			}
			System.EventArgs result = null;
			foreach (ModuleEventHandler handler in handlers)
			{
				result = handler(eventName, sender, args);
			}
			return result;
		}
	}

	/// <summary>
	/// The client's modules by name.
	/// </summary>
	public static class ModuleInfoCollection
	{
		private static readonly Dictionary<string, ModuleInfo> m_modules = new Dictionary<string, ModuleInfo>();

		/// <summary>
		/// The module that carries the events every module shares.
		/// </summary>
		public static ModuleInfo DefaultModule { get; } = new ModuleInfo();

		/// <summary>
		/// The module of a name, created on first use.
		/// </summary>
		public static ModuleInfo GetModule(string name)
		{
			lock (m_modules)
			{
				ModuleInfo module;
				if (!m_modules.TryGetValue(name, out module))
				{
					m_modules[name] = module = new ModuleInfo();
				}
				return module;
			}
		}
	}

	/// <summary>
	/// Names of the modules.
	/// </summary>
	public static class Modules
	{
		public const string MainFormModule = "Main.Modules.FrmMain";
		public const string LogPanelModule = "Main.Modules.LogPanel";
		public const string StatusPanelModule = "Main.Modules.StatusPanel";
		public const string ViewerPanelModule = "Main.Modules.ViewerPanel";
		public const string CalendarLogModule = "Calendar.LogPanel.Modules.CtrlCalendarLog";
	}

	/// <summary>
	/// Names of the module events.
	/// </summary>
	public static class ModuleEvents
	{
		public const string Add = "Add";
		public const string Group = "Group";
		public const string Update = "Update";
		public const string Delete = "Delete";
		public const string Show = "Show";
		public const string UpdateComment = "UpdateComment";
		public const string ConnectionStatus = "ConnectionStatus";
	}

	/// <summary>
	/// Names of the main form's actions.
	/// </summary>
	public static class ModuleActions
	{
		public const string SelectItems = "SelectItems";
	}

	/// <summary>
	/// Names of the actions, and the way to perform them.
	/// </summary>
	public static class Actions
	{
		public const string CalendarRequestStatusUpdate = "CalendarRequestStatusUpdate";
		public const string ShowCalendarViewer = "ShowCalendarViewer";
		public const string ClearCalendarViewer = "ClearCalendarViewer";
		public const string ShowProgress = "ShowProgress";
		public const string ViewItem = "ViewItem";
		public const string ViewComment = "ViewComment";

		private static readonly ILogger _logger = AppLogger.CreateLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

		/// <summary>
		/// Calls the handlers registered for the action on a module.
		/// </summary>
		public static System.EventArgs PerformAction(string module, string action, object sender, System.EventArgs args)
		{
			_logger.LogDebug("Perform {0} on {1}", action, module);
			return ModuleInfoCollection.GetModule(module).RaiseEvent(action, sender, args);
		}

		/// <summary>
		/// Calls the handlers registered for the action on the default module.
		/// </summary>
		public static System.EventArgs PerformAction(string action, object sender, System.EventArgs args)
		{
			_logger.LogDebug("Perform {0}", action);
			return ModuleInfoCollection.DefaultModule.RaiseEvent(action, sender, args);
		}
	}

	/// <summary>
	/// A user control that is a module of the client: it registers its handlers when created and
	/// removes them when disposed.
	/// </summary>
	public abstract class BaseUserControl : UserControl
	{
		private bool m_painted;

		/// <summary>
		/// Raised once, after the control has completed its first paint.
		/// </summary>
		public event EventHandler FullyPainted;

		/// <summary>
		/// Registers the control's module handlers.
		/// </summary>
		public abstract void RegisterHandlers();

		/// <summary>
		/// Removes what RegisterHandlers registered.
		/// </summary>
		protected abstract void DisposeModule();

		protected override void OnHandleCreated(System.EventArgs e)
		{
			base.OnHandleCreated(e);
			HookPaint(this);
		}

		/// <summary>
		/// Watches the paint of the control and of every control inside it, since a control that its
		/// children cover is not painted itself.
		/// </summary>
		private void HookPaint(Control control)
		{
			control.Paint += OnFirstPaint;
			foreach (Control child in control.Controls)
			{
				HookPaint(child);
			}
		}

		private void OnFirstPaint(object sender, PaintEventArgs e)
		{
			if (!m_painted)
			{
				m_painted = true;
				// Posted, so the handlers run once the paint under way has finished.
				BeginInvoke(new Action(() => FullyPainted?.Invoke(this, System.EventArgs.Empty)));
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposeModule();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Registers handlers on named modules; hides Component.Events inside module controls.
		/// </summary>
		protected new static class Events
		{
			public static void AddSupportedEvent(string module, string eventName, ModuleEventHandler handler)
			{
				ModuleInfoCollection.GetModule(module).AddSupportedEvent(eventName, handler, false);
			}

			public static void RemoveSupportedEvent(string module, string eventName, ModuleEventHandler handler)
			{
				ModuleInfoCollection.GetModule(module).RemoveSupportedEvent(eventName, handler);
			}
		}
	}
}

namespace PELDEBEX.Client.Framework.Attributes
{
	/// <summary>
	/// Names the module a control is.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ModuleAttribute : Attribute
	{
		public ModuleAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}
}
