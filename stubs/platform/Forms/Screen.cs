// Stands in for the Xamarin.Forms Android platform's page renderers: it shows the application's
// main page or its top modal page, lays it out at the phone's size, marks every page in the shown
// trees platform-enabled, sends Appearing/Disappearing as pages come onto and leave the screen
// (navigation push/pop, modal push/pop, tab and flyout detail changes, a new MainPage), and prints
// each change of the page shown: "[page] <Title> (<TypeName>)".
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Headless
{
	internal static class Screen
	{
		static readonly ConditionalWeakTable<Page, object> hooked = new ConditionalWeakTable<Page, object>();
		static Application app;
		static List<Page> attached = new List<Page>();
		static bool scheduled;

		/// <summary>The page the user sees: the innermost current page of the top root.</summary>
		public static Page CurrentPage { get; private set; }

		public static void Show(Application application)
		{
			Clear();
			app = application;
			app.PropertyChanged += OnAppPropertyChanged;
			app.ModalPushed += OnModalChanged;
			app.ModalPopped += OnModalChanged;
			Schedule();
		}

		public static void Clear()
		{
			if (app != null)
			{
				app.PropertyChanged -= OnAppPropertyChanged;
				app.ModalPushed -= OnModalChanged;
				app.ModalPopped -= OnModalChanged;
			}
			app = null;
			attached = new List<Page>();
			CurrentPage = null;
		}

		static void OnAppPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Application.MainPage))
				Schedule();
		}

		static void OnModalChanged(object sender, System.EventArgs e) => Schedule();

		static void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(NavigationPage.CurrentPage):
				case nameof(FlyoutPage.Detail):
				case nameof(FlyoutPage.Flyout):
					Schedule();
					break;
			}
		}

		/// <summary>Like a renderer's next layout pass: the screen is brought up to date once the
		/// current main-thread work is done.</summary>
		static void Schedule()
		{
			if (scheduled)
				return;
			scheduled = true;
			MainLoop.Post(Update);
		}

		static void Update()
		{
			scheduled = false;
			if (app == null)
				return;

			var roots = new List<Page>();
			if (app.MainPage != null)
				roots.Add(app.MainPage);
			roots.AddRange(app.NavigationProxy.ModalStack);

			Page shown = roots.Count > 0 ? Leaf(roots[roots.Count - 1]) : null;
			if (shown != CurrentPage)
			{
				CurrentPage = shown;
				if (shown != null)
					Output.Line($"[page] {shown.Title} ({shown.GetType().Name})");
			}

			var screen = new Rectangle(Point.Zero, Device.Info.ScaledScreenSize);
			foreach (Page root in roots)
			{
				foreach (Page page in Tree(root).ToList())
				{
					if (hooked.TryGetValue(page, out _) == false)
					{
						hooked.Add(page, null);
						page.PropertyChanged += OnPagePropertyChanged;
					}
					((IVisualElementController)page).IsPlatformEnabled = true;
				}
				if (root.Bounds != screen)
					root.Layout(screen);
			}

			var now = new List<Page>();
			if (roots.Count > 0)
				AddAttached(roots[roots.Count - 1], now);
			foreach (Page page in Enumerable.Reverse(attached))
			{
				if (!now.Contains(page))
					page.SendDisappearing();
			}

			List<Page> before = attached;
			attached = now;
			foreach (Page page in now)
			{
				if (page.Bounds.Width <= 0)
					page.Layout(screen);
				if (!before.Contains(page))
					page.SendAppearing();
			}
		}

		/// <summary>The page and every page below it (navigation stack, tabs, flyout and detail).</summary>
		static IEnumerable<Page> Tree(Page page)
		{
			yield return page;
			foreach (Page child in ((IElementController)page).LogicalChildren.OfType<Page>())
			{
				foreach (Page descendant in Tree(child))
					yield return descendant;
			}
		}

		/// <summary>The pages whose views are on the screen, outermost first.</summary>
		static void AddAttached(Page page, List<Page> list)
		{
			if (page == null)
				return;
			list.Add(page);
			if (page is IPageContainer<Page> container)
				AddAttached(container.CurrentPage, list);
			else if (page is FlyoutPage flyout)
			{
				AddAttached(flyout.Flyout, list);
				AddAttached(flyout.Detail, list);
			}
		}

		static Page Leaf(Page page)
		{
			if (page is IPageContainer<Page> container && container.CurrentPage != null)
				return Leaf(container.CurrentPage);
			if (page is FlyoutPage flyout && flyout.Detail != null)
				return Leaf(flyout.Detail);
			return page;
		}
	}
}
