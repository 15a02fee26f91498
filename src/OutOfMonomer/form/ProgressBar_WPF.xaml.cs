/*
 * A WPF window that shows progress. `update` sets the bar to the given index, then invokes
 * `updateProgressBaDelegate` through the dispatcher at Background priority with the bar's value
 * property and the index as a double. The window closes itself once the index equals the bar's
 * Maximum.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace ObnoRex.ResidentialWaterMonomer.OutOfMonomer.form
{
    /// <summary>
    /// ProgressBar_WPF.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressBar_WPF : Window
    {

        public UpdateProgressBarDelegate updateProgressBaDelegate;
        public ProgressBar_WPF()
        {
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            InitializeComponent();
        }
        public void update(int index)
        {
            progressBar.Value = index;

            this.Dispatcher.Invoke(updateProgressBaDelegate, System.Windows.Threading.DispatcherPriority.Background, new object[] { ProgressBar.ValueProperty, Convert.ToDouble(index) });



            // The test compares the raw index, not the bar's value. With Maximum 100,
            // `update(100)` closes the window, but a call that skips from 99 to 101 never does.
            if (index == progressBar.Maximum)
            {
                this.Close();
            }
        }
        public delegate void UpdateProgressBarDelegate(DependencyProperty dp, Object value);
    }
}
