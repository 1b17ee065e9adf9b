/*
 * A horizontal ScrollViewer that publishes two read-only Visibility properties telling a template
 * whether content lies beyond the left edge and beyond the right edge of the viewport. Both values
 * are recomputed after every ScrollChanged event and every measure pass. Each result is stored in
 * a protected field and then pushed into the dependency property through its key. The CLR getters
 * and bindings therefore report the same value.
 */
using System.Windows;
using System.Windows.Controls;

namespace WDUtilities
{
	public class EcoSystemScrollViewer : ScrollViewer
	{
		public static readonly DependencyProperty ComputedHorizontalScrollBarLeftThumbVisibilityProperty;
		public static readonly DependencyProperty ComputedHorizontalScrollBarRightThumbVisibilityProperty;
		public static readonly DependencyPropertyKey ComputedHorizontalScrollBarLeftThumbVisibilityPropertyKey;
		public static readonly DependencyPropertyKey ComputedHorizontalScrollBarRightThumbVisibilityPropertyKey;

		static EcoSystemScrollViewer()
		{
			// Overriding the default style key makes WPF look up a style keyed to this type
			// instead of reusing the plain ScrollViewer style, so its template can bind to the new
			// properties.
			PropertyMetadata metadata = new FrameworkPropertyMetadata(typeof(EcoSystemScrollViewer));
			ScrollViewer.DefaultStyleKeyProperty.OverrideMetadata(typeof(EcoSystemScrollViewer), metadata);
			// Both properties are registered read-only, so only code holding the keys can set
			// them; their default is Visible until the first measure or scroll recomputes them.
			ComputedHorizontalScrollBarLeftThumbVisibilityPropertyKey =
				DependencyProperty.RegisterReadOnly("ComputedHorizontalScrollBarLeftThumbVisibility",
													typeof(Visibility),
													typeof(EcoSystemScrollViewer),
													new FrameworkPropertyMetadata(Visibility.Visible));
			ComputedHorizontalScrollBarRightThumbVisibilityPropertyKey =
				DependencyProperty.RegisterReadOnly("ComputedHorizontalScrollBarRightThumbVisibility",
													typeof(Visibility),
													typeof(EcoSystemScrollViewer),
													new FrameworkPropertyMetadata(Visibility.Visible));

			// Bindings and templates use these DependencyProperty identifiers, while SetValue
			// calls must use the matching keys.
			ComputedHorizontalScrollBarLeftThumbVisibilityProperty = ComputedHorizontalScrollBarLeftThumbVisibilityPropertyKey.DependencyProperty;
			ComputedHorizontalScrollBarRightThumbVisibilityProperty = ComputedHorizontalScrollBarRightThumbVisibilityPropertyKey.DependencyProperty;
		}

		public EcoSystemScrollViewer()
		{
			ScrollChanged += OnScrollChanged;
		}

		/// <summary>
		/// With ScrollableWidth 200: offset 0 hides left and shows right, offset 50 shows both,
		/// offset 200 shows left and hides right. When the horizontal bar is not visible, the
		/// fields keep their last values and are simply pushed again.
		/// </summary>
		void OnScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
		{
			// this function operates only if the horizontal scrollbar is associated with a scroll viewer
			if (ComputedHorizontalScrollBarVisibility == Visibility.Visible)
			{
				_thumbVisibilityLeft = (HorizontalOffset == 0) ? Visibility.Hidden : Visibility.Visible;
				_thumbVisibilityRight = (HorizontalOffset < ScrollableWidth) ? Visibility.Visible : Visibility.Hidden;
			}
			SetValue(ComputedHorizontalScrollBarLeftThumbVisibilityPropertyKey, _thumbVisibilityLeft);
			SetValue(ComputedHorizontalScrollBarRightThumbVisibilityPropertyKey, _thumbVisibilityRight);
		}

		/// <summary>
		/// Returns the field rather than calling GetValue; this matches the property because every
		/// assignment to the field is followed by SetValue.
		/// </summary>
		public Visibility ComputedHorizontalScrollBarLeftThumbVisibility
		{
			get
			{
				return _thumbVisibilityLeft;
			}
		}

		public Visibility ComputedHorizontalScrollBarRightThumbVisibility
		{
			get
			{
				return _thumbVisibilityRight;
			}
		}

		/// <summary>
		/// Returns a zero size when there is no UIElement visual child, which is the case before
		/// the template has been applied. Unlike the scroll handler, this path hides both
		/// indicators whenever the horizontal bar is not visible. Any exception thrown during the
		/// measure also yields a zero size.
		/// </summary>
		protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
		{
			if (VisualChildrenCount <= 0 || GetVisualChild(0) as System.Windows.UIElement == null) return new System.Windows.Size();

			try
			{
				System.Windows.Size size = base.MeasureOverride(constraint);

				if (ComputedHorizontalScrollBarVisibility == Visibility.Visible)
				{
					_thumbVisibilityLeft = (HorizontalOffset == 0) ? Visibility.Hidden : Visibility.Visible;
					_thumbVisibilityRight = (HorizontalOffset < ScrollableWidth) ? Visibility.Visible : Visibility.Hidden;
				}
				else
				{
					_thumbVisibilityLeft = Visibility.Hidden;
					_thumbVisibilityRight = Visibility.Hidden;
				}

				SetValue(ComputedHorizontalScrollBarLeftThumbVisibilityPropertyKey, _thumbVisibilityLeft);
				SetValue(ComputedHorizontalScrollBarRightThumbVisibilityPropertyKey, _thumbVisibilityRight);
				return size;
			}

			catch { return new System.Windows.Size(); }
		}

		/// <summary>
		/// Both fields start as Visibility.Visible, the enum's zero value, which matches the
		/// registered default.
		/// </summary>
		protected Visibility _thumbVisibilityLeft;
		protected Visibility _thumbVisibilityRight;
	}
}
