// Stands in for the user in front of the phone's dialogs: Xamarin.Forms alerts and action sheets
// (the MessagingCenter messages the Android platform answers), Android AlertDialogs and the
// sign-in page. Each dialog is printed and logged; its answer comes from Dialogs.Handler if set,
// else from standard input (numbered choices; end of input answers cancel). The answer is worked
// out off the main thread and handed back on it, so showing a dialog never blocks the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Headless
{
	/// <summary>One dialog as the user saw it.</summary>
	public sealed class Dialog
	{
		internal Dialog(string kind, string title, string message, string[] buttons)
		{
			Kind = kind;
			Title = title;
			Message = message;
			Buttons = buttons;
		}

		/// <summary>"Alert", "ActionSheet", "AlertDialog" or "SignIn".</summary>
		public string Kind { get; }

		public string Title { get; }

		public string Message { get; }

		/// <summary>Alert: accept then cancel. ActionSheet: destruction, the choices, cancel.
		/// AlertDialog: its first then second button. SignIn: none.</summary>
		public string[] Buttons { get; }

		public override string ToString() =>
			$"{Kind}: {Title}{(Message == null ? "" : ": " + Message)} [{string.Join(", ", Buttons)}]";
	}

	public static class Dialogs
	{
		static readonly object subscriber = new object();
		static readonly List<Dialog> log = new List<Dialog>();
		static readonly object stdinGate = new object();
		static bool endOfInput;

		/// <summary>Answers each dialog: returns the button text (Alert, ActionSheet, AlertDialog)
		/// or the login name (SignIn); null cancels. Called on a background
		/// thread. When null, dialogs are answered from standard input.</summary>
		public static Func<Dialog, string> Handler { get; set; }

		/// <summary>Every dialog shown since the last Ui.Reset, oldest first.</summary>
		public static IReadOnlyList<Dialog> Log
		{
			get { lock (log) return log.ToArray(); }
		}

		/// <summary>Forms.Init: answer the alerts and action sheets that pages send (once, however
		/// often Init runs).</summary>
		internal static void Install()
		{
			MessagingCenter.Unsubscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName);
			MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName);
			MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) =>
			{
				string[] buttons = new[] { args.Accept, args.Cancel }.Where(b => b != null).ToArray();
				Ask("Alert", args.Title, args.Message, buttons, answer => args.SetResult(answer != null && answer == args.Accept));
			});
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, args) =>
			{
				var buttons = new List<string>();
				if (args.Destruction != null) buttons.Add(args.Destruction);
				buttons.AddRange(args.Buttons ?? Enumerable.Empty<string>());
				if (args.Cancel != null) buttons.Add(args.Cancel);
				Ask("ActionSheet", args.Title, null, buttons.ToArray(), answer => args.SetResult(answer ?? args.Cancel));
			});
		}

		internal static void ClearLog()
		{
			lock (log)
				log.Clear();
		}

		/// <summary>Shows a dialog: prints and logs it now, then gets the answer off the main thread
		/// and runs onAnswer with it on the main thread.</summary>
		internal static void Ask(string kind, string title, string message, string[] buttons, Action<string> onAnswer)
		{
			var dialog = new Dialog(kind, title, message, buttons);
			lock (log)
				log.Add(dialog);
			Output.Line($"[{Tag(kind)}] {title}{(message == null ? "" : ": " + message)} [{string.Join(", ", buttons)}]");
			int generation = Ui.Generation;
			Func<Dialog, string> handler = Handler;
			Task.Run(() =>
			{
				string answer;
				try
				{
					answer = handler != null ? handler(dialog) : ReadAnswer(dialog);
				}
				catch (Exception e)
				{
					Output.Error("[dialog] the answer handler failed, so the dialog is cancelled: " + e);
					answer = null;
				}
				Output.Line("[answer] " + (answer ?? "(cancel)"));
				MainLoop.Post(() =>
				{
					if (generation == Ui.Generation)
						onAnswer(answer);
				});
			});
		}

		static string Tag(string kind)
		{
			switch (kind)
			{
				case "Alert": return "alert";
				case "ActionSheet": return "sheet";
				case "AlertDialog": return "dialog";
				default: return "sign-in";
			}
		}

		/// <summary>A number picks a button, a button's text picks it, any other line is typed text
		/// (SignIn) or cancel; an empty line or the end of input cancels.</summary>
		static string ReadAnswer(Dialog dialog)
		{
			lock (stdinGate)
			{
				bool typed = dialog.Kind == "SignIn";
				string choices = string.Join("  ", dialog.Buttons.Select((b, i) => $"{i + 1}) {b}"));
				Output.Line("  " + (typed ? "type the text, or " : "") + (choices.Length > 0 ? choices + "  " : "") + "(empty: cancel)");
				string line = null;
				if (!endOfInput)
				{
					try { line = Console.In.ReadLine(); }
					catch (Exception) { line = null; }
					endOfInput = line == null;
				}
				line = line?.Trim();
				if (string.IsNullOrEmpty(line))
					return null;
				if (int.TryParse(line, out int number) && number >= 1 && number <= dialog.Buttons.Length && !typed)
					return dialog.Buttons[number - 1];
				if (dialog.Buttons.Contains(line) || typed)
					return line;
				return null;
			}
		}
	}
}
