/*
 * Lets the user choose which valve families to label. On load, one check box is built for each
 * instance in TubeWellCmd.lableValues and pre-checked when its system type mentions 给水. On
 * confirm, the checked family names are appended to valueNames and CollectValveName is queued on
 * the external event, while the window stays open.
 */
using Autodesk.Revit.DB;
using ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Cmd;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Form
{
    /// <summary>
    /// LeadLabelForm.xaml 的交互逻辑
    /// </summary>
    public partial class LeadLabelForm : Window
    {
        LordFeaturesForm lordFeaturesForm;
        TubeWellCmd tubeWellCmd;
        ExternalEventUtil eventLayoutFurniture;
        private int tbCount = 0;
        List<FamilyInstance> instances = new List<FamilyInstance>();
        List<UIElement> uIs = new List<UIElement>();
        public LeadLabelForm()
        {
            InitializeComponent();
        }
        public LeadLabelForm(LordFeaturesForm lordFeaturesForm, TubeWellCmd tubeWellCmd, ExternalEventUtil eventLayoutFurniture)
        {
            InitializeComponent();
            this.lordFeaturesForm = lordFeaturesForm;
            this.tubeWellCmd = tubeWellCmd;
            this.eventLayoutFurniture = eventLayoutFurniture;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Takes the same list object as tubeWellCmd, not a copy.
            instances = tubeWellCmd.lableValues;
            try
            {
                foreach (var valve in instances)
                {
                    // The counter gives each box a unique registered name, tb_cbName1, tb_cbName2
                    // and so on, because WPF rejects duplicate names.
                    tbCount = tbCount + 1;
                    CheckBox cb = new CheckBox() { };
                    cb.Width = 100;
                    cb.Height = 20;
                    if (valve.GetParameter("系统类型").AsValueString().Contains("给水"))
                    {
                        cb.IsChecked = true;
                    }
                    else
                    {
                        cb.IsChecked = false;
                    }
                    // Labelled with the family name, the same text later passed on, so two
                    // instances of one family give two boxes with the same label.
                    cb.Content = valve.Symbol.GetParameter("族名称").AsString();
                    cb.Margin = new Thickness() { Left = 0, Top = 0, Right = 0, Bottom = 10 };
                    sp_name.RegisterName("tb_cbName" + tbCount.ToString(), cb);
                    this.sp_name.Children.Add(cb);
                }
            }
            catch (Exception ee)
            {
                // An exception stops further boxes from being added; boxes created before it
                // remain on the form.
                MessageBox.Show(ee.ToString());
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // uIs is rebuilt on every press so each box is listed once.
            uIs.Clear();
            foreach (var item in sp_name.Children)
            {
                if (item is CheckBox cb)
                {
                    uIs.Add(cb);
                }
            }
            foreach (CheckBox element in uIs)
            {
                // Only a value of true counts; an unchecked or indeterminate (null) box is
                // skipped.
                if (element.IsChecked == true)
                {
                    // Names are appended to whatever valueNames already holds; nothing here clears
                    // it.
                    tubeWellCmd.valueNames.Add(element.Content.ToString());
                }
            }
            // The delegate is replaced with CollectValveName and raised through the external
            // event; the window is not closed here.
            eventLayoutFurniture.ClearExecutedDelegate();
            eventLayoutFurniture.ExecutedDelegate = tubeWellCmd.CollectValveName;
            eventLayoutFurniture.TriggerExecute();
        }
    }
}
