using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly)]

namespace Tests
{
	/// <summary>What the tests share: the program folder, private members, and closing dialogs.</summary>
	static class Ui
	{
		/// <summary>The test output folder holds the game's files, as the game's own folder does.</summary>
		public static readonly string ProgramFolder = AppDomain.CurrentDomain.BaseDirectory;

		/// <summary>A new empty working folder, made current.</summary>
		public static string NewFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "linegame-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			Environment.CurrentDirectory = folder;
			return folder;
		}

		public static object Call(object target, string name, params object[] args)
		{
			Type type = target as Type ?? target.GetType();
			MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
				.First(m => m.Name == name && m.GetParameters().Length == args.Length
					&& m.GetParameters().Zip(args, (p, a) => a == null || p.ParameterType.IsInstanceOfType(a)).All(fits => fits));
			try { return method.Invoke(target is Type ? null : target, args); }
			catch (TargetInvocationException e) { throw e.InnerException; }
		}

		/// <summary>The control of that type and text (or, with text null, the first of that type) on a window.</summary>
		public static T Find<T>(Control parent, string text = null) where T : Control
		{
			return parent.Controls.OfType<T>().First(c => text == null || c.Text == text);
		}

		/// <summary>The colour that reached the screen at a point of a window.</summary>
		public static Color OnScreen(Control window, Point at)
		{
			using (Bitmap shot = new Bitmap(1, 1))
			{
				using (Graphics g = Graphics.FromImage(shot))
					g.CopyFromScreen(window.PointToScreen(at), Point.Empty, new Size(1, 1));
				return shot.GetPixel(0, 0);
			}
		}

		public static T Get<T>(object target, string name)
		{
			return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
		}

		public static void Set(object target, string name, object value)
		{
			target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
		}

		/// <summary>Runs action; each window it opens (a message box, a dialog) is closed by a timer, and counted.</summary>
		public static int CloseDialogs(Action action, Action<Form> onDialog = null)
		{
			HashSet<Form> known = new HashSet<Form>(Application.OpenForms.Cast<Form>());
			int closed = 0;
			using (Timer timer = new Timer())
			{
				timer.Interval = 300;
				timer.Tick += delegate
				{
					foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
						if (!known.Contains(form) && form.Visible)
						{
							known.Add(form);
							closed++;
							if (onDialog != null) onDialog(form);
							if (!form.IsDisposed && form.DialogResult == DialogResult.None) form.Close();
						}
				};
				timer.Start();
				action();
			}
			return closed;
		}
	}
}
