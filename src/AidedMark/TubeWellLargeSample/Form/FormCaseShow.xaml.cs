/*
 * A WPF window that shows two reference pictures of the pipe well, a plan view and a section view,
 * loaded as PNG files from the program folder when the window opens. It also makes the plan
 * picture bigger while the pointer moves over a control and returns it to a small size when the
 * pointer leaves.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.ExternalEventHelper;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Mechanical;
using ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Cmd;
using ObnoRex.RevitCommon.MEP.RooM.WaterSupplyPipeRoomDesign;
using ObnoRex.RevitCommon.MEP.RooM.CommonUtility;
using ObnoRex.RevitCommon.MEP.Pipeing.MainPipe.WaterSupplyPipe;
using ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Helper;
using ObnoRex.RevitCommon.Snoop.Collections;
using ObnoRex.RevitCommon;
using UIExtend;
using ObnoRex.ResidentialWaterMonomer.BuildPath;//绘制平面路径(新)
using ObnoRex.RevitCommon.Maths;
using ObnoRex.RevitCommon.MEP.System;//管线方法(新)
using ObnoRex.ResidentialWaterMonomer.Relevance.EnvUtils.General;
using Microsoft.Win32;
namespace ObnoRex.ResidentialWaterMonomer.AidedMark.TubeWellLargeSample.Form
{
    /// <summary>
    /// Interaction logic for FormCaseShow.xaml
    /// </summary>
    public partial class FormCaseShow : Window
    {
        public FormCaseShow()
        {
            InitializeComponent();
             
        }
        /// <summary>
        /// 窗体加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string path_flat = "";//平面图
            string path_profile = "";//剖面图
            //平面图
            path_flat = BPath.ProgramPath + "\\FamilyLib\\2018\\TubeWell\\DF-管井平面图.png";
            //剖面图
            path_profile = BPath.ProgramPath + "\\FamilyLib\\2018\\TubeWell\\DF-管井剖面图.png";
            // new Uri(string) accepts only an absolute path here, so BPath.ProgramPath must be a
            // rooted folder; a relative path makes this line throw UriFormatException before any
            // image is shown.
            BitmapImage flat = new BitmapImage(new Uri(path_flat));
            BitmapImage profile = new BitmapImage(new Uri(path_profile));
            //赋值
            im_flat.Source = flat;
            im_profile.Source = profile;

        }
        /// <summary>
        /// 缩小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sadasd_MouseLeave(object sender, MouseEventArgs e)
        {
            // This undoes the 400x400 size set on mouse move and returns the plan image to
            // 100x100. Only im_flat changes size; im_profile keeps its XAML size.
            im_flat.Width = 100;
            im_flat.Height = 100;
            
        }
        /// <summary>
        /// 放大
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sadasd_MouseMove(object sender, MouseEventArgs e)
        {
            // MouseMove fires again and again while the pointer moves, and each call sets the same
            // 400x400 size. The image therefore stays enlarged until MouseLeave shrinks it back to
            // 100x100.
            im_flat.Width = 400;
            im_flat.Height = 400;
        }
    }
}
