using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorreTor.Module;

namespace ScrollViewerMonitor
{
	/// <summary>
	/// The attached property AtEndCommand: set on a ScrollViewer or on an element that holds one
	/// (such as a ListBox), it runs the command with the parameter true whenever a scroll change
	/// leaves the view at the end of its content.
	/// </summary>
	public static class ScrollViewerMonitor
	{
		public static readonly DependencyProperty AtEndCommandProperty =
			DependencyProperty.RegisterAttached("AtEndCommand", typeof(ICommand), typeof(ScrollViewerMonitor),
				new PropertyMetadata(null, OnAtEndCommandChanged));

		public static ICommand GetAtEndCommand(DependencyObject obj)
		{
			return (ICommand)obj.GetValue(AtEndCommandProperty);
		}

		public static void SetAtEndCommand(DependencyObject obj, ICommand value)
		{
			obj.SetValue(AtEndCommandProperty, value);
		}

		/// <summary>
		/// The ScrollViewer already hooked for an element, so a second Loaded does not hook it
		/// twice.
		/// </summary>
		private static readonly DependencyProperty ScrollViewerProperty =
			DependencyProperty.RegisterAttached("ScrollViewer", typeof(ScrollViewer), typeof(ScrollViewerMonitor),
				new PropertyMetadata(null));

		/// <summary>
		/// The command is read again on every scroll change, so only the first set needs to hook
		/// anything.
		/// </summary>
		private static void OnAtEndCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			FrameworkElement element = d as FrameworkElement;
			if (element == null || e.OldValue != null)
			{
				return;
			}
			// Loaded comes again whenever the element returns to the tree, and Hook then keeps the
			// ScrollViewer it found.
			element.Loaded += new RoutedEventHandler(Element_Loaded);
			if (element.IsLoaded)
			{
				Hook(element);
			}
		}

		private static void Element_Loaded(object sender, RoutedEventArgs e)
		{
			Hook((FrameworkElement)sender);
		}

		private static void Hook(FrameworkElement element)
		{
			ScrollViewer viewer = element as ScrollViewer;
			if (viewer == null)
			{
				// An element that is collapsed when it loads has no template yet, and a later
				// show raises no second Loaded: the template is applied here, so its ScrollViewer
				// is there to hook.
				element.ApplyTemplate();
				viewer = Common.FindChildOfType<ScrollViewer>(element);
			}
			ScrollViewer old = (ScrollViewer)element.GetValue(ScrollViewerProperty);
			if (viewer == null || viewer == old)
			{
				return;
			}
			element.SetValue(ScrollViewerProperty, viewer);
			viewer.ScrollChanged += (s, args) =>
			{
				if (IsAtEnd(viewer))
				{
					ICommand command = GetAtEndCommand(element);
					if (command != null && command.CanExecute(true))
					{
						command.Execute(true);
					}
				}
			};
		}

		/// <summary>
		/// At the end when any direction that can scroll has reached its scrollable extent, or
		/// when the content fits and nothing can scroll, so a first page that does not fill the
		/// view still asks for the next one. Scroll changes come only when the offset, viewport
		/// or extent changes, so a list with no more pages is not asked again and again.
		/// </summary>
		private static bool IsAtEnd(ScrollViewer viewer)
		{
			bool vertical = viewer.ScrollableHeight > 0;
			bool horizontal = viewer.ScrollableWidth > 0;
			if (!vertical && !horizontal)
			{
				return true;
			}
			return (vertical && viewer.VerticalOffset >= viewer.ScrollableHeight)
				|| (horizontal && viewer.HorizontalOffset >= viewer.ScrollableWidth);
		}
	}
}
