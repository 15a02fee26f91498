/*
 * A WPF window that drives fire elevator shaft drawing tools in Revit by sending work through one
 * shared ExternalEventUtil: every handler clears its delegate, assigns a new one and triggers it.
 * The two section buttons set IsSectionDetail, post Revit's Section command and subscribe
 * Application_DocumentChanged. When the user's new section view is added, that handler
 * unsubscribes, finds the view by name and queues a second delegate. That delegate requests the
 * view change and, in one transaction, sets display, scale, detail and clipping according to the
 * flag. The other buttons forward to FireElevatorCmd methods, open a text-mark window or show and
 * hide a reference image loaded with the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using ObnoRex.RevitApplication;
using ObnoRex.ResidentialWaterMonomer.AidedMark.PipeDiameterCalculate.Cmd;
using ObnoRex.ResidentialWaterMonomer.AidedMark.SolarWaterHeater.Cmd;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.ResidentialWaterMonomer.AidedMark.FireElevatorShaft.Cmd;
using Form = System.Windows.Forms;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.ErrorScreen;
using ObnoRex.RevitCommon.BaseElement;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.FireElevatorShaft.Form
{
    public partial class FireElevatorForm : Window
    {
        /// <summary>
        /// Chooses which settings the queued section delegate applies: true after Button_Click_1
        /// for the detail section, false after Button_Click for the plan section. It is read when
        /// the delegate runs, so the last section button pressed wins.
        /// </summary>
        private bool IsSectionDetail = false;

        /// <summary>
        /// Leaves fireElevatorCmd and eventLayoutFurniture unassigned, while every button handler
        /// except the image toggle dereferences them.
        /// </summary>
        public FireElevatorForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Supplies the UIApplication through CmdData and the drawing methods that the buttons
        /// queue.
        /// </summary>
        private FireElevatorCmd fireElevatorCmd;

        /// <summary>
        /// A single external event shared by all buttons and handed on to WaterMarkForm, so each
        /// trigger replaces whatever delegate was assigned before it.
        /// </summary>
        private ExternalEventUtil eventLayoutFurniture;
        public FireElevatorForm(FireElevatorCmd fireElevatorCmd, ExternalEventUtil eventLayoutFurniture)
        {
            InitializeComponent();
            this.fireElevatorCmd = fireElevatorCmd;
            this.eventLayoutFurniture = eventLayoutFurniture;
        }

        /// <summary>
        /// 平面图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IsSectionDetail = false;
                // The delegate is cleared and reassigned before triggering, so only this click's
                // work runs on the event.
                this.eventLayoutFurniture.ClearExecutedDelegate();
                this.eventLayoutFurniture.ExecutedDelegate = () =>

                {
                    // PostCommand only queues Section, and Revit runs it after this delegate
                    // returns, so the DocumentChanged subscription below is in place before the
                    // user draws the section.
                    fireElevatorCmd.CmdData.Application.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.Section));
                    // Removing before adding keeps exactly one subscription. Delegates built from
                    // the same target and method compare equal, and removing a handler that is
                    // absent does nothing.
                    fireElevatorCmd.CmdData.Application.Application.DocumentChanged -= new
                     EventHandler<Autodesk.Revit.DB.Events.DocumentChangedEventArgs>(Application_DocumentChanged);
                    fireElevatorCmd.CmdData.Application.Application.DocumentChanged += new
                     EventHandler<Autodesk.Revit.DB.Events.DocumentChangedEventArgs>(Application_DocumentChanged);
                };
                this.eventLayoutFurniture.TriggerExecute();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// 剖面视图后置事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Application_DocumentChanged(object sender, Autodesk.Revit.DB.Events.DocumentChangedEventArgs e)
        {

            // Every change to the document reaches this handler while it is subscribed, so it acts
            // only when elements were added. It then looks only at the first added element.
            ICollection<ElementId> addElements = e.GetAddedElementIds();

            if (null != addElements && addElements.Count > 0)
            {
                Document doc = fireElevatorCmd.CmdData.Application.ActiveUIDocument.Document;
                Element element = doc.GetElement(addElements.First());
                // Views report a ViewFamilyType as their type. For any other added element the
                // cast yields null and the handler returns without unsubscribing.
                ViewFamilyType viewFamilyType = doc.GetElement(element.GetTypeId()) as ViewFamilyType;
                if (null != viewFamilyType)
                {
                    if (viewFamilyType.ViewFamily == ViewFamily.Section)
                    {
                        // 获取新生成视图的名称
                        string _name = element.Name;

                        // 卸载事件
                        fireElevatorCmd.CmdData.Application.Application.DocumentChanged -= new
                            EventHandler<Autodesk.Revit.DB.Events.DocumentChangedEventArgs>(Application_DocumentChanged);

                        // 收集
                        IEnumerable<Element> collectionSection = from s in new FilteredElementCollector(doc).OfClass(typeof(ViewSection)) where s.Name == _name select s;

                        // 这里必须使用外部类进行更改视图
                        if (collectionSection.Count() > 0)
                        {
                            // 激活视图
                            try
                            {
                                ViewSection viewSection = collectionSection.First() as ViewSection;
                                this.eventLayoutFurniture.ClearExecutedDelegate();
                                // The view is activated and edited inside this delegate because
                                // the code runs again through the external event rather than
                                // inside the DocumentChanged callback.
                                this.eventLayoutFurniture.ExecutedDelegate = () =>
                                {
                                    try
                                    {
                                        // The view change is only requested. The view settings
                                        // below and the collector use viewSection directly.
                                        fireElevatorCmd.CmdData.Application.ActiveUIDocument.RequestViewChange(viewSection);
                                        if (IsSectionDetail == true)
                                        {
                                            // Detail branch: wireframe display, scale 50, medium
                                            // detail, and far clipping set from what the new
                                            // section shows.
                                            using (Transaction transaction = new Transaction(doc, "修改视图参数"))
                                            {
                                                transaction.Start();
                                                viewSection.DisplayStyle = DisplayStyle.Wireframe;
                                                viewSection.Scale = 50;
                                                viewSection.DetailLevel = ViewDetailLevel.Medium;
                                                // Only elements visible in the new section are
                                                // scanned. The families found decide how deep the
                                                // far clip goes.
                                                FilteredElementCollector coll = new FilteredElementCollector(doc, viewSection.Id);
                                                // Only instances are taken from the view. Element
                                                // types are left out.
                                                var visibleElements = coll.WhereElementIsNotElementType().ToList();
                                                List<Element> clipTargets = new List<Element>();
                                                visibleElements.ForEach(x =>
                                                {
                                                    // An element that is not a FamilyInstance becomes
                                                    // null, so reading Symbol throws. The empty catch
                                                    // then skips it, so only family instances whose
                                                    // family name contains one of the four substrings
                                                    // are collected.
                                                    FamilyInstance family = x as FamilyInstance;
                                                    try
                                                    {
                                                        if (family.Symbol.FamilyName.Contains("太阳能") || family.Symbol.FamilyName.Contains("集热器") || family.Symbol.FamilyName.Contains("雨棚") || family.Symbol.FamilyName.Contains("雨水斗"))
                                                            clipTargets.Add(x);
                                                    }
                                                    catch (Exception)
                                                    {
                                                    }
                                                });
                                                // The two branches set the same parameters: crop
                                                // region 0, far clipping 1, model clip cut-only 1
                                                // and an active crop box. Only the far offset
                                                // differs. When a matching family is visible it is
                                                // 4000 passed through JtUnitConversion.MmToFoot;
                                                // otherwise it is the fixed value written directly,
                                                // without conversion.
                                                if (clipTargets.Count > 0)//有需要参与设置剪裁视图对象
                                                {
                                                    Parameter parameter = viewSection.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION);
                                                    parameter.Set(0);
                                                    parameter = viewSection.get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR);
                                                    parameter.Set(JtUnitConversion.MmToFoot(4000));
                                                    viewSection.get_Parameter(BuiltInParameter.VIEWER_BOUND_FAR_CLIPPING).Set(1);
                                                    viewSection.get_Parameter(BuiltInParameter.VIEWER_MODEL_CLIP_CUT_ONLY).Set(1);
                                                    viewSection.CropBoxActive = true;
                                                }
                                                else
                                                {
                                                    Parameter parameter = viewSection.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION);
                                                    parameter.Set(0);
                                                    parameter = viewSection.get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR);
                                                    parameter.Set(1.6404199475065617);
                                                    viewSection.get_Parameter(BuiltInParameter.VIEWER_BOUND_FAR_CLIPPING).Set(1);
                                                    viewSection.get_Parameter(BuiltInParameter.VIEWER_MODEL_CLIP_CUT_ONLY).Set(1);
                                                    viewSection.CropBoxActive = true;
                                                }

                                                // The failure options are set before Commit, so any
                                                // failures raised while committing these view
                                                // changes go to the WarningSwallower preprocessor.
                                                // Failures are also kept when the transaction rolls
                                                // back.
                                                FailureHandlingOptions failuresHand = transaction.GetFailureHandlingOptions();
                                                failuresHand.SetClearAfterRollback(false);
                                                WarningSwallower warmswallow = new WarningSwallower();
                                                failuresHand.SetFailuresPreprocessor(warmswallow);
                                                transaction.SetFailureHandlingOptions(failuresHand);
                                                transaction.Commit();
                                            }

                                        }
                                        else
                                        {
                                            // Plan branch: wireframe display, scale 100, fine
                                            // detail, and one parameter found by its display name
                                            // set to 1250 converted by MmToFoot.
                                            using (Transaction transaction = new Transaction(doc, "修改视图参数"))
                                            {
                                                transaction.Start();
                                                viewSection.DisplayStyle = DisplayStyle.Wireframe;
                                                viewSection.Scale = 100;
                                                viewSection.DetailLevel = ViewDetailLevel.Fine;
                                                //远剪裁偏移
                                                viewSection.GetParameter("远剪裁偏移").Set(JtUnitConversion.MmToFoot(1250));
                                                transaction.Commit();
                                            }
                                        }
                                    }
                                    catch (Exception f)
                                    {
                                        // Errors thrown inside the queued delegate are shown in a
                                        // Revit dialog, because the surrounding try has already
                                        // returned by the time the delegate runs.
                                        TaskDialog.Show("x", f.Message);
                                    }
                                };
                                this.eventLayoutFurniture.TriggerExecute();

                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 绘制剖面详图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // The flag is set before the section command is posted, so the delegate queued later
            // by Application_DocumentChanged takes the detail branch.
            IsSectionDetail = true;
            this.eventLayoutFurniture.ClearExecutedDelegate();
            this.eventLayoutFurniture.ExecutedDelegate = () =>
            {
                fireElevatorCmd.CmdData.Application.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.Section));
                fireElevatorCmd.CmdData.Application.Application.DocumentChanged -= new
                EventHandler<Autodesk.Revit.DB.Events.DocumentChangedEventArgs>(Application_DocumentChanged);
                fireElevatorCmd.CmdData.Application.Application.DocumentChanged += new
                EventHandler<Autodesk.Revit.DB.Events.DocumentChangedEventArgs>(Application_DocumentChanged);
            };
            this.eventLayoutFurniture.TriggerExecute();

        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            this.eventLayoutFurniture.ClearExecutedDelegate();
            // The method group is assigned directly, so TubeWark runs in the external event's
            // context when it is triggered.
            this.eventLayoutFurniture.ExecutedDelegate = fireElevatorCmd.TubeWark;
            this.eventLayoutFurniture.TriggerExecute();

        }

        /// <summary>
        /// 加载图集图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The image path is fixed under the program folder and does not depend on the active
            // document.
            string path = "";


            path = BuildPath.BPath.ProgramPath + @"\FamilyLib\2018\FireShaft\DF-消防电梯井.png";

            // The Uri constructor needs an absolute path here, which ProgramPath is expected to
            // supply.
            BitmapImage bit = new BitmapImage(new Uri(path));
            im_study.Source = bit;
        }

        /// <summary>
        /// 按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {

            // Only Collapsed becomes Visible. Any other state, Hidden included, becomes Collapsed.
            if (im_study.Visibility == Visibility.Collapsed)
            {
                im_study.Visibility = Visibility.Visible;
            }
            else
            {
                im_study.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 文字标记
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            // The same command and external event are passed along, so delegates that the
            // text-mark window assigns replace this window's delegates on the shared event.
            WaterMarkForm waterMarkForm = new WaterMarkForm(this, fireElevatorCmd, eventLayoutFurniture);
            ObnoRex.RevitCommon.ParentWindowHandle.ParentWPFOwner.SetWinOwner(waterMarkForm);
            // Manual startup location keeps the window's own Left and Top values. Show is
            // modeless, so this form stays usable.
            waterMarkForm.WindowStartupLocation = WindowStartupLocation.Manual;
            waterMarkForm.Show();
        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            this.eventLayoutFurniture.ClearExecutedDelegate();
            // Same clear, assign and trigger pattern, with LeadLabel running in the external
            // event's context.
            this.eventLayoutFurniture.ExecutedDelegate = fireElevatorCmd.LeadLabel;
            this.eventLayoutFurniture.TriggerExecute();
        }

        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
            this.eventLayoutFurniture.ClearExecutedDelegate();
            // FigureAnnotation is queued the same way and replaces any delegate still assigned on
            // the shared event.
            this.eventLayoutFurniture.ExecutedDelegate = fireElevatorCmd.FigureAnnotation;
            this.eventLayoutFurniture.TriggerExecute();
        }
    }
}
