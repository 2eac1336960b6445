/*
 * Holds no page state of its own: CurrentPage and TotalPage are just the text of two text blocks,
 * so the owner parses them and keeps the page inside its range. Each button click raises a
 * bubbling routed event that is registered on the class. The owner can subscribe through the CLR
 * events or a XAML attribute. Because the events bubble, a handler on any ancestor can catch
 * clicks from several pagers and tell them apart by e.Source.
 */
using System.Windows;
using System.Windows.Controls;

namespace VibrationManage.WpfControls.DataGrid
{
    /// <summary>
    /// Page buttons with "CurrentPage / TotalPage" between them; each button raises its routed
    /// event and the owner loads the page.
    /// </summary>
    public partial class Pager : UserControl
    {
        /// <summary>
        /// Registered once per class, under the names that XAML uses, either as FirstPage on the
        /// element or as Pager.FirstPage on an ancestor.
        /// </summary>
        public static readonly RoutedEvent FirstPageEvent = EventManager.RegisterRoutedEvent("FirstPage", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Pager));
        public static readonly RoutedEvent PreviousPageEvent = EventManager.RegisterRoutedEvent("PreviousPage", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Pager));
        public static readonly RoutedEvent NextPageEvent = EventManager.RegisterRoutedEvent("NextPage", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Pager));
        public static readonly RoutedEvent LastPageEvent = EventManager.RegisterRoutedEvent("LastPage", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Pager));

        /// <summary>
        /// The CLR event only wraps the routed event, so a handler added with += here and one added
        /// with AddHandler on an ancestor are both called.
        /// </summary>
        public event RoutedEventHandler FirstPage
        {
            add { AddHandler(FirstPageEvent, value); }
            remove { RemoveHandler(FirstPageEvent, value); }
        }

        public event RoutedEventHandler PreviousPage
        {
            add { AddHandler(PreviousPageEvent, value); }
            remove { RemoveHandler(PreviousPageEvent, value); }
        }

        public event RoutedEventHandler NextPage
        {
            add { AddHandler(NextPageEvent, value); }
            remove { RemoveHandler(NextPageEvent, value); }
        }

        public event RoutedEventHandler LastPage
        {
            add { AddHandler(LastPageEvent, value); }
            remove { RemoveHandler(LastPageEvent, value); }
        }

        /// <summary>
        /// Plain text, not a number: the buttons raise their events whatever page is shown.
        /// </summary>
        public string CurrentPage
        {
            get { return txtCurrentPage.Text; }
            set { txtCurrentPage.Text = value; }
        }

        public string TotalPage
        {
            get { return txtTotalPage.Text; }
            set { txtTotalPage.Text = value; }
        }

        public Pager()
        {
            InitializeComponent();
        }

        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            // The Pager raises the event, so handlers see the Pager as e.Source, not the button.
            RaiseEvent(new RoutedEventArgs(FirstPageEvent));
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(PreviousPageEvent));
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(NextPageEvent));
        }

        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(LastPageEvent));
        }
    }
}
