/*
 * Runs a repeating sliding animation by chaining four storyboards: the Completed handler of each
 * one starts the next, and the last one starts the first again. Loaded starts the cycle and
 * Unloaded stops it. _storyboard holds whichever storyboard is running, and null means the cycle
 * is stopped. Because Loaded and the handlers use _indicator, OnApplyTemplate must run before
 * Loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace VeltaTro.View.Controls
{
    public partial class EvritraProgressBar : ProgressBar
    {
        private Storyboard _readyToSlideInStoryboard;
        private Storyboard _slideInStoryboard;
        private Storyboard _slideStoryboard;
        private Storyboard _slideOutStoryboard;
        private Grid _indicator;

        /// <summary>
        /// Set to null on Unload, so a Completed event that arrives after the stop returns early
        /// and does not restart the loop.
        /// </summary>
        private Storyboard _storyboard;

        public EvritraProgressBar()
        {
            InitializeComponent();

            // A missing resource key makes "as" return null, and the following += then throws in
            // the constructor.
            _readyToSlideInStoryboard = Resources["ReadyToSlideIn"] as Storyboard;
            _readyToSlideInStoryboard.Completed += ReadyToSlideInStoryboard_Completed;
            _slideInStoryboard = Resources["SlideIn"] as Storyboard;
            _slideInStoryboard.Completed += SlideInStoryboard_Completed;
            _slideStoryboard = Resources["Slide"] as Storyboard;
            _slideStoryboard.Completed += SlideStoryboard_Completed;
            _slideOutStoryboard = Resources["SlideOut"] as Storyboard;
            _slideOutStoryboard.Completed += SlideOutStoryboard_Completed;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // If the template lacks a Grid named PART_Indicator, this is null and the later Begin
            // and alignment calls fail.
            _indicator = GetTemplateChild("PART_Indicator") as Grid;
        }

        private void ProgressBar_Loaded(object sender, RoutedEventArgs e)
        {
            _storyboard = _readyToSlideInStoryboard;
            _storyboard.Begin(_indicator);
        }

        private void ProgressBar_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_storyboard != null)
            {
                _storyboard.Stop();
                _storyboard = null;
            }
            // Puts Value and alignment back to their starting state, so the next Loaded begins the
            // cycle the same way the first one did.
            Value = 0.0;
            _indicator.HorizontalAlignment = HorizontalAlignment.Left;
        }

        private void ReadyToSlideInStoryboard_Completed(object sender, EventArgs e)
        {
            if (_storyboard == null)
                return;
            _storyboard = _slideInStoryboard;
            // This stage and the slide-out stage run against the control itself, while the other
            // two stages run against the indicator.
            _storyboard.Begin(this);
        }

        private void SlideInStoryboard_Completed(object sender, EventArgs e)
        {
            if (_storyboard == null)
                return;
            _storyboard = _slideStoryboard;
            _storyboard.Begin(_indicator);
        }

        private void SlideStoryboard_Completed(object sender, EventArgs e)
        {
            if (_storyboard == null)
                return;
            // Right alignment is set before slide-out, and the slide-out handler sets Left again
            // before the loop restarts.
            _indicator.HorizontalAlignment = HorizontalAlignment.Right;
            _storyboard = _slideOutStoryboard;
            _storyboard.Begin(this);
        }

        private void SlideOutStoryboard_Completed(object sender, EventArgs e)
        {
            if (_storyboard == null)
                return;
            _indicator.HorizontalAlignment = HorizontalAlignment.Left;
            _storyboard = _readyToSlideInStoryboard;
            _storyboard.Begin(_indicator);
        }
    }
}
