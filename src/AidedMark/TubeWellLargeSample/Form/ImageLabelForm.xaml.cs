/*
 * Collects a view name and numbered note lines for a pipe-well detail image and hands them to
 * TubeWellCmd. Note boxes can be added and removed at runtime under generated names. On confirm,
 * the texts are appended to tb_ann, ImageLabel is queued on the external event, and the window
 * closes.
 */
using ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Cmd;
using ObnoRex.RevitCommon.ExternalEventHelper;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Form
{
    /// <summary>
    /// ImageLabelForm.xaml 的交互逻辑
    /// </summary>
    public partial class ImageLabelForm : Window
    {
        LordFeaturesForm lordFeaturesForm;
        TubeWellCmd tubeWellCmd;
        private List<UIElement> elements = new List<UIElement>();
        private List<string> boxText = new List<string>();
        ExternalEventUtil eventLayoutFurniture;
        /// <summary>
        /// Holds the highest suffix in use for generated box names; it starts at 2 because tb_Ann1
        /// and tb_Ann2 are already on the form.
        /// </summary>
        private int tbCount = 2;
        public ImageLabelForm()
        {
            InitializeComponent();
        }
        public ImageLabelForm(LordFeaturesForm lordFeaturesForm, TubeWellCmd tubeWellCmd, ExternalEventUtil eventLayoutFurniture)
        {
            InitializeComponent();
            this.lordFeaturesForm = lordFeaturesForm;
            this.tubeWellCmd = tubeWellCmd;
            this.eventLayoutFurniture = eventLayoutFurniture;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Incremented before naming, so the first added box is tb_Ann3; the prefilled text
            // below applies only when removals had brought the count down to 1.
            tbCount = tbCount + 1;
            TextBox tb = new TextBox() { };
            tb.Width = 200;
            tb.Height = 20;
            tb.HorizontalAlignment = HorizontalAlignment.Right;
            if (tbCount == 2)
            {
                tb.Text = "2、分集水器箱体根据甲方要求设置。";
            }
            tb.Margin = new Thickness() { Left = 0, Top = 0, Right = 0, Bottom = 5 };
            //将我们动态创建出来的TextBox注册到窗口上这样我们可以通过FindName的方式来寻找
            //由于在同一窗口上动态创建出多个Name相同的TextBox，会报错。为了区别，所以用动态的Name
            sp_tb.RegisterName("tb_Ann" + tbCount.ToString(), tb);
            //将动态创建出来的这个TextBox添加到sp上
            this.sp_tb.Children.Add(tb);
        }
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Only the box with the current highest suffix, the last one added, is removed.
            var textbox = (sp_tb.FindName("tb_Ann" + tbCount.ToString())) as TextBox;
            if (textbox != null)
            {
                sp_tb.Children.Remove(textbox);
                // The name is unregistered so a later add can register it again, since WPF rejects
                // a duplicate registered name.
                sp_tb.UnregisterName("tb_Ann" + (tbCount).ToString());
            }
            tbCount--;//删除一个后箱体数量减1
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tb_name.Text = tubeWellCmd.viewName;
            tb_Ann1.Text = "1、管井安装前应与当地应与当地自来水公司对接，按照其要求设置阀门管件及水表。";
            tb_Ann2.Text = "2、管井安装前应与当地热力公司对接，按照其要求设置阀门管件及分户热量";

        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Text boxes are taken directly from sp_tb and one level down inside DockPanels,
                // in panel order, so the notes keep their on-screen order.
                foreach (var item in sp_tb.Children)
                {
                    if (item is DockPanel dp)
                    {
                        foreach (var i in dp.Children)
                        {
                            if (i is TextBox)
                            {
                                elements.Add(i as UIElement);
                            }
                        }
                    }
                    if (item is TextBox tb)
                    {
                        elements.Add(tb);
                    }
                }
                foreach (TextBox tx in elements)
                {
                    tubeWellCmd.tb_ann.Add(tx.Text);
                }
                // Cleared so a second press does not append the same boxes again.
                elements.Clear();
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            tubeWellCmd.viewName = tb_name.Text;
            // The delegate is cleared before ImageLabel is assigned, and the call goes through the
            // external event so it runs where the Revit API may be used.
            eventLayoutFurniture.ClearExecutedDelegate();
            eventLayoutFurniture.ExecutedDelegate = tubeWellCmd.ImageLabel;
            eventLayoutFurniture.TriggerExecute();
            this.Close();
        }
    }
}
