using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using VeltaTro.ViewModel;
using WpfExtension.Enums;

namespace VeltaTro.View
{
    /// <summary>
    /// The program's one window: it shows the selected page of the wizard and the messages over it.
    /// </summary>
    public partial class Shell : Window
    {
        public Shell()
        {
            InitializeComponent();
            Loaded += (sender, e) => ((ShellViewModel)DataContext).LoadedCommand.Execute(null);
        }

        /// <summary>
        /// Plays the profile's page transition when a page replaces another.
        /// </summary>
        private void PageHost_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            var duration = TimeSpan.FromMilliseconds(300);
            switch (RT.ToolProfile.PageTransitionAnimation)
            {
                case PageTransitionType.Fade:
                    PageHost.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, duration));
                    break;
                case PageTransitionType.Slide:
                    ((TranslateTransform)PageHost.RenderTransform).BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(PageHost.ActualWidth, 0, duration));
                    break;
            }
        }
    }
}
