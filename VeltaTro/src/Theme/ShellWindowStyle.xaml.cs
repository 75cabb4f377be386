/*
 * Code-behind for the shell window's resource dictionary. Each handler goes from the clicked
 * element's templated parent to the window that hosts it, then drags, minimizes or closes that
 * window.
 */
using System.Windows;
using System.Windows.Input;

namespace VeltaTro.Theme
{
    public partial class ShellWindowStyle : ResourceDictionary
    {
        // Interaction logic for ShellWindowStyle.xaml
        public ShellWindowStyle()
        {
            InitializeComponent();
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //拖动
            var target = ((FrameworkElement)sender).TemplatedParent;
            var window = Window.GetWindow(target);
            window.DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // In silent mode the close button in the window chrome does nothing, so the window
            // can't be closed from there.
            if (RT.IsSilent)
            {
                return;
            }

            var target = ((FrameworkElement)sender).TemplatedParent;
            var window = Window.GetWindow(target);
            window.Close();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            //最小化
            var target = ((FrameworkElement)sender).TemplatedParent;
            var window = Window.GetWindow(target);
            window.WindowState = WindowState.Minimized;
        }
    }
}
