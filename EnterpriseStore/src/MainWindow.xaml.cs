using System.Windows;

namespace Enterprise_Store
{
    /// <summary>
    /// Lists the installed packages of the DataBinding application with their applications.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow(DataBinding app)
        {
            InitializeComponent();
            DataContext = app;
        }
    }
}
