/*
 * Shows song pages in a WebView2 control and drives them by injecting JavaScript: a page load
 * resets the scroll to the top, manual buttons scroll by 100 pixels, and an autoscroll loop moves
 * one pixel per step at a speed set by scrollValue. The flip buttons mirror the page with a CSS
 * scale transform held in flipValue, and that value also sets which way autoscroll moves. Speed,
 * flip state, the running flag and the MainWindow reference mw are static, so every instance of
 * this window shares them. The transpose buttons pass mw to static MainWindow methods and then
 * show MainWindow.transpVal.
 */
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Song_Manager;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Song_Viewer
{
    /// <summary>
    /// Interaction logic for ContentWindow.xaml
    /// </summary>
    public partial class ContentWindow : Window
    {
        /// <summary>
        /// Autoscroll speed step, held between 0 and 20 by the plus and minus buttons; a higher
        /// value gives a shorter delay in Autoscroll.
        /// </summary>
        public static int scrollValue = 10;
        public static bool scrollEnabled = false;
        // Counts the Autoscroll loops started; a loop ends once a newer one has started.
        private static int scrollRun = 0;
        /// <summary>
        /// Always one of four "x,y" pairs, placed as-is into CSS scale(); a y of -1 means the page
        /// is flipped vertically.
        /// </summary>
        public static string flipValue = "1,1";

        public static MainWindow mw;

        public void loadwebpage(string link)
        {
            // Before WebView2 has initialized, CoreWebView2 is null, so the call is dropped
            // without navigating.
            if (contentBrowser != null)
            {
                if (contentBrowser.CoreWebView2 != null)
                {
                    contentBrowser.CoreWebView2.Navigate(link);

                    // Sent just after Navigate starts, without awaiting it.
                    contentBrowser.CoreWebView2.ExecuteScriptAsync("window.scrollTo({ top: 0, behavior: 'smooth' })");
                }
            }

        }


        /// <summary>
        /// async void, so callers cannot await the scroll or see its errors.
        /// </summary>
        public async void scrollmeDown()
        {

            await contentBrowser.ExecuteScriptAsync("window.scrollBy(0, 100)");

        }

        public async void scrollmeUp()
        {

            await contentBrowser.ExecuteScriptAsync("window.scrollBy(0, -100)");

        }

        public ContentWindow()
        {
            InitializeComponent();
            ((App)Application.Current).WindowPlace.Register(this, "ContentWindow");
            // Setting Source also starts WebView2 initialization; the start page is read from the
            // application's base directory.
            this.contentBrowser.Source = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\start.htm");

        }

        private void TitleBar_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void TitleBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                if (this.WindowState == WindowState.Normal)
                {
                    this.WindowState = System.Windows.WindowState.Maximized;
                }
                else
                {
                    this.WindowState = System.Windows.WindowState.Normal;
                }
            }
        }


        private void AsPlus_Click(object sender, RoutedEventArgs e)
        {
            // The cap of 20 keeps the Autoscroll delay at 190 - 180 = 10 ms or more.
            if (scrollValue < 20) { scrollValue = scrollValue + 1; }
            AsValue.Text = scrollValue.ToString();
        }

        private void AsMinus_Click(object sender, RoutedEventArgs e)
        {
            if (scrollValue > 0) { scrollValue = scrollValue - 1; }
            AsValue.Text = scrollValue.ToString();
            // Lowering the speed to 0 while scrolling stops the loop and puts the Play button
            // back.
            if (scrollEnabled == true)
            {
                if (scrollValue == 0)
                {
                    scrollEnabled = false;
                    AsPause.Visibility = Visibility.Hidden;
                    AsPlay.Visibility = Visibility.Visible;
                }
            }

        }

        private void AsPlay_Click(object sender, RoutedEventArgs e)
        {
            if (scrollEnabled == false)
            {
                // Playing at speed 0 is bumped to 1, so the page moves with a 181 ms delay.
                if (scrollValue == 0) { scrollValue = 1; }
                Autoscroll();
                AsPlay.Visibility = Visibility.Hidden;
                AsPause.Visibility = Visibility.Visible;
            }
        }

        private void AsPause_Click(object sender, RoutedEventArgs e)
        {
            if (scrollEnabled == true) { scrollEnabled = false; }
            AsPlay.Visibility = Visibility.Visible;
            AsPause.Visibility = Visibility.Hidden;
        }


        /// <summary>
        /// Runs until scrollEnabled turns false; each pass awaits, so Pause and the speed buttons
        /// still get handled between steps. A new call ends the loop that was running, so Pause
        /// and Play within one step don't leave two loops.
        /// </summary>
        public async void Autoscroll()
        {
            scrollEnabled = true;
            // Each call takes a new run number. If Pause then Play happen within one step, the old
            // loop wakes with run 1 while scrollRun is 2, so it exits and only the new loop goes
            // on.
            int run = ++scrollRun;
            while (scrollEnabled == true && run == scrollRun)
            {
                AsValue.Text = scrollValue.ToString();
                // The two unflipped-vertical states scroll down one pixel. When y is -1 the page
                // is drawn upside down, so the loop scrolls up instead.
                if (flipValue == "1,1" || flipValue == "-1,1")
                {
                    await contentBrowser.ExecuteScriptAsync("window.scrollBy({top:1,behavior: 'auto' })");
                }
                else
                {
                    await contentBrowser.ExecuteScriptAsync("window.scrollBy({top:-1,behavior: 'auto' })");
                }

                // Delay is 190 - 9 × scrollValue ms: speed 1 gives 181 ms, 10 gives 100 ms and 20
                // gives 10 ms. The speed is read on every pass, so button changes take effect on
                // the next step.
                await Task.Delay(190 - (scrollValue * 9));
            }
        }

        private void FlipH_Click(object sender, RoutedEventArgs e)
        {
            // Flips the sign of x and keeps y, moving between the four states in pairs.
            if (flipValue == "1,1")
            {
                flipValue = "-1,1";
            }
            else
            {
                if (flipValue == "-1,1")
                {
                    flipValue = "1,1";
                }
                else
                {
                    if (flipValue == "1,-1")
                    {
                        flipValue = "-1,-1";
                    }
                    else
                    {
                        if (flipValue == "-1,-1")
                        {
                            flipValue = "1,-1";
                        }
                    }
                }
            }
            // Assumes CoreWebView2 has initialized, unlike loadwebpage.
            contentBrowser.CoreWebView2.ExecuteScriptAsync("document.body.style.transform = 'scale(" + flipValue + ")';");
        }

        private void FlipV_Click(object sender, RoutedEventArgs e)
        {
            // Flips the sign of y and keeps x.
            if (flipValue == "1,1")
            {
                flipValue = "1,-1";
            }
            else
            {
                if (flipValue == "-1,1")
                {
                    flipValue = "-1,-1";
                }
                else
                {
                    if (flipValue == "1,-1")
                    {
                        flipValue = "1,1";
                    }
                    else
                    {
                        if (flipValue == "-1,-1")
                        {
                            flipValue = "-1,1";
                        }
                    }
                }

            }
            // Once flipped vertically, the page start sits at the bottom, so the view jumps far
            // down with top 100000. Otherwise it goes back to the top.
            if (flipValue == "-1,-1" | flipValue == "1,-1")
            {
                contentBrowser.CoreWebView2.ExecuteScriptAsync("document.body.style.transform = 'scale(" + flipValue + ")';\r\nwindow.scrollTo({ top: 100000, behavior: 'smooth' });");
            }
            else
            {
                contentBrowser.CoreWebView2.ExecuteScriptAsync("document.body.style.transform = 'scale(" + flipValue + ")';\r\nwindow.scrollTo({ top: 0, behavior: 'smooth' });");
            }

        }



        private void transpDown_Click(object sender, RoutedEventArgs e)
        {
            // Reads the shared value back from MainWindow.transpVal so the display matches what
            // TranspDown set.
            MainWindow.TranspDown(mw);
            transpVal.Text = MainWindow.transpVal.ToString();
        }

        private void transpUp_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.TranspUp(mw);
            transpVal.Text = MainWindow.transpVal.ToString();
        }
    }
}
