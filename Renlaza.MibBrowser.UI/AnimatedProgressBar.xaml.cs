/*
 * Shows and hides a thin indeterminate bar whose gradient stops are moved by a looping storyboard.
 * Showing the bar makes it visible and starts the animation, and hiding it stops the animation and
 * collapses the bar.
 */
using Renlaza.MibBrowser.SnmpDiscovery;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Renlaza.MibBrowser.UI;

/// <summary>
/// Interaction logic for AnimatedProgressBar.xaml
/// </summary>
public partial class AnimatedProgressBar : UserControl
{
    private Storyboard ProgressBarStoryboard;

    public AnimatedProgressBar()
    {
        this.InitializeComponent();

        ProgressBarStoryboard = (Storyboard)FindResource("ProgressBarAnimation");
    }

    public void OnStartLoading(object sender, EventArgs e)
    {
        ShowLoader();
    }

    public void ShowLoader()
    {
        Loader.Visibility = Visibility.Visible;
        // The true argument makes the storyboard controllable, so the later Stop(this) in
        // HideLoader can halt it.
        ProgressBarStoryboard.Begin(this, true);
    }


    public void HideLoader()
    {
        ProgressBarStoryboard.Stop(this);
        Loader.Visibility = Visibility.Collapsed;
    }
}
