/*
 * A WPF window that drives the Revit side of the entry-valve annotation workflow. Each button that
 * touches the model replaces the delegate on the shared external-event helper and triggers it, so
 * the Revit API call runs in Revit's API context and not on the button's own call stack. Two
 * buttons post a Revit command and subscribe to DocumentChanged. The handler catches the section
 * view that command adds, unsubscribes, and queues a second delegate. That delegate opens the view
 * and sets its display, scale, detail level and far clipping. The IsSectionDetail flag, set when
 * the button is clicked and read only inside that later delegate, chooses which of two settings
 * sets is applied.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.AidedMark.TotalValveHome.Cmd;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.RevitCommon.ExpansionModule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.ErrorScreen;

namespace ObnoRex.ResidentialWaterMonomer.AidedMark.TotalValveHome.Form
{
    /// <summary>
    /// TotalValveForm.xaml 的交互逻辑
    /// </summary>
    public partial class TotalValveForm : Window
    {
        /// <summary>
        /// Supplies CmdData.Application and the Dimensioning and LeadLabel methods that the buttons
        /// hand to the external event.
        /// </summary>
        Cmd.TotalValveCmd totalValveCmd;
        /// <summary>
        /// Every button handler clears this helper's delegate, assigns a new one and triggers it,
        /// so the most recent click decides what runs.
        /// </summary>
        ObnoRex.RevitCommon.ExternalEventHelper.ExternalEventUtil eventLayoutFurniture;
        /// <summary>
        /// Written by the two section buttons before their command is posted and read only later
        /// inside the delegate queued from DocumentChanged, so it reflects whichever of those
        /// buttons was clicked last.
        /// </summary>
        bool IsSectionDetail = false;
        /// <summary>
        /// Leaves the command and external-event fields unset, so only the preview image and its
        /// toggle use nothing but the window itself.
        /// </summary>
        public TotalValveForm()
        {
            InitializeComponent();
        }
        public TotalValveForm(Cmd.TotalValveCmd totalValveCmd, ObnoRex.RevitCommon.ExternalEventHelper.ExternalEventUtil eventLayoutFurniture)
        {
            InitializeComponent();
            this.totalValveCmd = totalValveCmd;
            this.eventLayoutFurniture = eventLayoutFurniture;
        }
        /// <summary>
        /// Loads the reference drawing from the program's install folder; any failure, such as a
        /// missing file, is shown with its full exception text and the window still opens without
        /// the image.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                string path = "";
                //获取当前文件完整路径2
                path = BPath.ProgramPath + @"\FamilyLib\2018\TotalValveFamily\入户总阀门接管大样图.png";
                BitmapImage bi = new BitmapImage(new Uri(path));
                im_study.Source = bi;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// A Hidden image is treated like a Visible one and becomes Collapsed.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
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
        /// Replaces whatever delegate an earlier button left on the helper, then has Revit run
        /// Dimensioning through the external event.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            eventLayoutFurniture.ClearExecutedDelegate();
            eventLayoutFurniture.ExecutedDelegate = totalValveCmd.Dimensioning;
            eventLayoutFurniture.TriggerExecute();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // The child form receives this window together with the same command and event helper,
            // so it can queue work on the same external event.
            FigureAnnotationForm figureAnnotationForm = new FigureAnnotationForm(this, totalValveCmd, eventLayoutFurniture);
            RevitCommon.ParentWindowHandle.ParentWPFOwner.SetWinOwner(figureAnnotationForm);
            // Manual placement means the form opens at its own Left/Top values rather than centred
            // on its owner.
            figureAnnotationForm.WindowStartupLocation = WindowStartupLocation.Manual;
            figureAnnotationForm.Show();
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            // False selects the plain section settings applied later: 1:10 scale, fine detail and
            // a 145 mm far clip offset.
            IsSectionDetail = false;
            eventLayoutFurniture.ClearExecutedDelegate();
            eventLayoutFurniture.ExecutedDelegate = () =>
            {
                // A posted command runs only after this delegate returns, so the view it creates
                // is picked up through DocumentChanged and not here.
                totalValveCmd.CmdData.Application.PostCommand(RevitCommandId.LookupPostableCommandId((PostableCommand)32955));
                // Removing the handler before adding it keeps a single subscription when the
                // button is clicked repeatedly.
                this.totalValveCmd.CmdData.Application.Application.DocumentChanged -= Application_DocumentChanged;
                this.totalValveCmd.CmdData.Application.Application.DocumentChanged += Application_DocumentChanged;
            };
            eventLayoutFurniture.TriggerExecute();
        }
        /// <summary>
        /// Inspects only the first added element. When that element's type is a section
        /// ViewFamilyType, the handler unsubscribes at once, so later model edits do not retrigger
        /// it, and then queues the view setup through the external event.
        /// </summary>
        private void Application_DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            ICollection<ElementId> elementIds = e.GetAddedElementIds();
            if (elementIds != null&& elementIds.Count>0)
            {
                Document doc = totalValveCmd.CmdData.Application.ActiveUIDocument.Document;
                Element element = doc.GetElement(elementIds.First());
                
                // Added elements whose type is not a ViewFamilyType, or whose family is not
                // Section, leave the subscription in place for the next change.
                if (doc.GetElement(element.GetTypeId()) is Autodesk.Revit.DB.ViewFamilyType viewFamilyType)
                {
                    
                    if (viewFamilyType.ViewFamily==ViewFamily.Section)
                    {
                        this.totalValveCmd.CmdData.Application.Application.DocumentChanged -= Application_DocumentChanged;
                        var _name = element.Name;
                        // Finds the section view by matching its name; if several views share that
                        // name, the first one found is used.
                        IEnumerable<Element> dwDetailView = new Autodesk.Revit.DB.FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.ViewSection)).Where(el => el.Name == _name);
                        if (dwDetailView.Count() > 0)
                        {
                            try
                            {
                                ViewSection viewSection = dwDetailView.First() as ViewSection;
                                eventLayoutFurniture.ClearExecutedDelegate();
                                // The settings need an open transaction, which this event handler
                                // does not start, so the work is queued on the external event.
                                eventLayoutFurniture.ExecutedDelegate = () =>
                                {
                                    try
                                    {
                                        totalValveCmd.CmdData.Application.ActiveUIDocument.RequestViewChange(viewSection);
                                        if (IsSectionDetail)
                                        {
                                            // Detail mode uses wireframe display, 1:50 scale and
                                            // coarse detail.
                                            using (Transaction trans = new Transaction(doc, "修改视图参数"))
                                            {
                                                trans.Start();
                                                viewSection.DisplayStyle = DisplayStyle.Wireframe;
                                                viewSection.Scale = 50;
                                                viewSection.DetailLevel = ViewDetailLevel.Coarse;
                                                // Collects the non-type elements in the active view
                                                // and keeps family instances whose family name
                                                // contains any of four fixed substrings. Elements
                                                // that are not family instances throw inside the try
                                                // and are skipped by the empty catch.
                                                FilteredElementCollector filteredElementCollector = new FilteredElementCollector(doc, doc.ActiveView.Id);
                                                List<Element> elementList = filteredElementCollector.WhereElementIsNotElementType().ToList();
                                                List<Element> collenue = new List<Element>();
                                                elementList.ForEach(x =>
                                                {
                                                    FamilyInstance familyInstance = x as FamilyInstance;
                                                    try
                                                    {
                                                        if (familyInstance.Symbol.FamilyName.Contains("太阳能") || familyInstance.Symbol.FamilyName.Contains("集热器") || familyInstance.Symbol.FamilyName.Contains("雨棚")|| familyInstance.Symbol.FamilyName.Contains("雨水斗"))
                                                        {
                                                            collenue.Add(x);
                                                        }
                                                    }
                                                    catch (Exception)
                                                    {
                                                        
                                                    }

                                                });
                                                // With matches present, the far clip offset is
                                                // pulled in by 5000 mm (16.404 ft). For example, an
                                                // offset of 20 ft becomes 3.596 ft, while an offset
                                                // of 10 ft would go negative and is left unchanged.
                                                if (collenue.Count > 0)
                                                {
                                                    var newValue1 = viewSection.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION_FAR_CLIP_OFFSET).AsDouble() - JtUnitConversion.MmToFoot(5000);
                                                    var farCropRegionVisibility = viewSection.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION_FAR_CLIP_OFFSET_VISIBILITY);
                                                    farCropRegionVisibility.Set(0);
                                                    var farCropRegion = viewSection.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION_FAR_CLIP_OFFSET);
                                                    if (newValue1 > 0)
                                                    {
                                                        farCropRegion.Set(newValue1);
                                                    }
                                                    // Both branches finish by setting the rear clip
                                                    // distance and far-clipping parameters to 1 and
                                                    // turning the crop box on.
                                                    viewSection.get_Parameter(BuiltInParameter.VIEWER_REAR_CLIP_DIST).Set(1);
                                                    viewSection.get_Parameter(BuiltInParameter.VIEWER_BOUND_FAR_CLIPPING).Set(1);
                                                    viewSection.CropBoxActive = true;

                                                }
                                                else
                                                {
                                                    var farCropRegionVisibility = viewSection.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION_FAR_CLIP_OFFSET_VISIBILITY);
                                                    farCropRegionVisibility.Set(0);
                                                    var farCropRegion = viewSection.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION_FAR_CLIP_OFFSET);
                                                    // With no matches, the far clip offset is fixed at
                                                    // 1.2 in Revit's internal feet, about 366 mm.
                                                    farCropRegion.Set(1.2);
                                                    viewSection.get_Parameter(BuiltInParameter.VIEWER_REAR_CLIP_DIST).Set(1);
                                                    viewSection.get_Parameter(BuiltInParameter.VIEWER_BOUND_FAR_CLIPPING).Set(1);
                                                    viewSection.CropBoxActive = true;
                                                }
                                                // The failures preprocessor must be attached before
                                                // Commit so that warnings raised while committing go
                                                // to WarningSwallower.
                                                FailureHandlingOptions failOpt = trans.GetFailureHandlingOptions();
                                                failOpt.SetClearAfterRollback(false);
                                                //忽略报错
                                                WarningSwallower warningSwallower = new WarningSwallower();
                                                failOpt.SetFailuresPreprocessor(warningSwallower);
                                                trans.SetFailureHandlingOptions(failOpt);
                                                trans.Commit();
                                            }
                                        }
                                        else
                                        {
                                            using (Transaction trans = new Transaction(doc, "修改视图参数"))
                                            {
                                                trans.Start();
                                                viewSection.DisplayStyle = DisplayStyle.Wireframe;
                                                viewSection.Scale = 10;
                                                viewSection.DetailLevel = ViewDetailLevel.Fine;
                                                // The far clip offset is found by its localized
                                                // parameter name and set to 145 mm, which converts
                                                // to about 0.476 ft.
                                                viewSection.GetParameter("远剪裁偏移").Set(JtUnitConversion.MmToFoot(145));
                                                trans.Commit();
                                            }

                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Errors are reported in a dialog instead of propagating
                                        // out of the external event.
                                        TaskDialog.Show("x", ex.Message);
                                    }
                                   
                                };
                                // The queued delegate runs when Revit raises the external event,
                                // after this handler has returned.
                                eventLayoutFurniture.TriggerExecute();
                            }
                            catch (Exception)
                            {
                            }
                        }

                    }
                }            
            }
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            // True selects the detail settings: 1:50 scale, coarse detail and far clipping that
            // depends on the matching family instances.
            IsSectionDetail = true;
            eventLayoutFurniture.ClearExecutedDelegate();
            eventLayoutFurniture.ExecutedDelegate = () =>
            {
                // Posts a different command id than the plain section button, but feeds the same
                // DocumentChanged handler.
                totalValveCmd.CmdData.Application.PostCommand(RevitCommandId.LookupPostableCommandId((PostableCommand)33298));
                this.totalValveCmd.CmdData.Application.Application.DocumentChanged -= Application_DocumentChanged;
                this.totalValveCmd.CmdData.Application.Application.DocumentChanged += Application_DocumentChanged;
            };
            eventLayoutFurniture.TriggerExecute();
        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            eventLayoutFurniture.ClearExecutedDelegate();
            // Hands LeadLabel to the external event, replacing any delegate that is still pending.
            eventLayoutFurniture.ExecutedDelegate = totalValveCmd.LeadLabel;
            eventLayoutFurniture.TriggerExecute();
        }
    }
}
