/*
 * WPF window that lists placeable family types in a tree, shows a preview of the chosen one and
 * starts either placement or family loading. The tree is built from the document for each category
 * label passed in, grouped by family name. Selecting a node sets symbol and the preview image. The
 * buttons hide the window and queue PlaceComponentsMethod work through the external event, and
 * that work shows the window again. The offset box accepts only characters that can form a number,
 * and FreePlacement reads its text as the elevation.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.ResidentialWaterMonomer.HandMembers.common;
using ObnoRex.ResidentialWaterMonomer.HandMembers.entity;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TreeView = System.Windows.Controls.TreeView;

namespace ObnoRex.ResidentialWaterMonomer.HandMembers.form
{
    /// <summary>
    /// PlaceComponentsForm.xaml 的交互逻辑
    /// </summary>
    public partial class PlaceComponentsForm : Window
    {
        Document doc = null;
        public FamilySymbol symbol = null;
        ExternalEventHandlerBase externalEventLayout = null;
        PlaceComponentsMethod layoutCmd = null;
        ExternalCommandData commandData = null;
        private List<string> accessories = new List<string>();
        /// <summary>
        /// Starts as the same builder as the command's errorMessage. The queued calls reassign it
        /// through their out parameters.
        /// </summary>
        StringBuilder cathMessage = null;
        StringBuilder userMessage = null;
        private string selectedName = "";
        /// <summary>
        /// Creates the message builders handed back to the caller and keeps references to them, so
        /// messages added here reach the same objects.
        /// </summary>
        public PlaceComponentsForm(ExternalCommandData _commandData,ExternalEventHandlerBase _externalEventLayout,PlaceComponentsMethod _layoutCmd,List<String> accessories,
            out StringBuilder errorMessage, out StringBuilder userMessage)
        {
            InitializeComponent();
            commandData = _commandData;
            doc = _commandData.Application.ActiveUIDocument.Document;
            layoutCmd = _layoutCmd;
            externalEventLayout = _externalEventLayout;
            this.accessories = accessories;
            errorMessage = new StringBuilder();
            userMessage = new StringBuilder();
            this.cathMessage = errorMessage;
            this.userMessage = userMessage;
        }

        /// <summary>
        /// 初始化树
        /// </summary>
        public void InitTreeView()
        {
            try
            {
                // ItemsSource is cleared before Items.Clear because WPF does not allow Items to be
                // modified while ItemsSource is set. This lets the method run again after families
                // are loaded.
                departmentTree.ItemsSource = null;
                departmentTree.Items.Clear();
                List<TVWinodwsData> tvWindowsDataList = new List<TVWinodwsData>();
                List<TVWinodwsData> tvDataListTmp = null;
                // nameList spans all categories, so a family name already listed under an earlier
                // category is not listed again.
                List<string> nameList = new List<string>();
                List<FamilySymbol> familySymbolList = null;
                StringBuilder sb = new StringBuilder();
                // Builds a three-level tree of category label, then family name, then types. A
                // family with types A and B gives one family node whose children are A and B.
                foreach (string name in accessories)
                {
                    sb.Append(name);
                    if (name.Equals("卫浴"))
                    {
                        familySymbolList = new FilteredElementCollector(doc)
                       .OfClass(typeof(FamilySymbol))
                       .OfCategory(BuiltInCategory.OST_PlumbingFixtures)
                       .Cast<FamilySymbol>()
                       .ToList();
                    }
                    if (name.Equals("管道附件"))
                    {
                        familySymbolList = new FilteredElementCollector(doc)
                       .OfClass(typeof(FamilySymbol))
                       .OfCategory(BuiltInCategory.OST_PipeAccessory)
                       .Cast<FamilySymbol>()
                       .ToList();
                    }
                    if (name.Equals("火警设备"))
                    {
                        familySymbolList = new FilteredElementCollector(doc)
                        .OfClass(typeof(FamilySymbol))
                        .OfCategory(BuiltInCategory.OST_FireAlarmDevices)
                        .Cast<FamilySymbol>()
                        .ToList();
                    }
                if (doc!= null)
                {
                    // A category with no loaded types gets no node at all.
                    if (familySymbolList.Count == 0) continue;
                    try
                    {
                            List<TVWinodwsData> tvDetailList = new List<TVWinodwsData>();
                        foreach (FamilySymbol tempSymbol in familySymbolList)
                        {
                            string nametmp = tempSymbol.Family.Name;
                            if (!nameList.Contains(nametmp))
                            {
                                    tvDataListTmp = new List<TVWinodwsData>();
                                // Rescans the whole list to gather every type of this family. The
                                // family node carries the first type met as its own familySymbol.
                                foreach (FamilySymbol elementN in familySymbolList)
                                {
                                    if (elementN.Family.Name.Equals(nametmp))
                                    {
                                            tvDataListTmp.Add(new TVWinodwsData
                                            {
                                                Id = elementN.Id,
                                                Name = elementN.Name,
                                                familySymbol = elementN
                                            });
                                    }
                                }
                                TVWinodwsData tvDetailData = new TVWinodwsData
                                {
                                    Name = nametmp,
                                    familySymbol = tempSymbol,
                                    tvItemsDatas = tvDataListTmp
                                };
                                // Re-marks the previously chosen type after a rebuild. Matching is
                                // by type name alone, so a same-named type in any family is marked
                                // too.
                                if (layoutCmd.Symbol != null)
                                {
                                    TVWinodwsData tvTemp = tvDataListTmp.Find(x => x.familySymbol.Name.Equals(layoutCmd.Symbol.Name));
                                    if (tvTemp != null)
                                    {
                                        tvTemp.IsSelected = true;
                                    }
                                }
                                tvDetailList.Add(tvDetailData);
                                nameList.Add(nametmp);
                            }
                        }
                        TVWinodwsData tvData = new TVWinodwsData
                        {
                            Name = name,
                            tvItemsDatas = tvDetailList
                        };
                        tvWindowsDataList.Add(tvData);
                    }
                    catch (Exception ex)
                    {
                        JtString.AddLine(cathMessage,JtException.ExceptionMessage(ex));   
                    } 
                }
                }
                departmentTree.ItemsSource = tvWindowsDataList;
            }
            catch (Exception ex)
            {
                JtString.AddLine(cathMessage, JtException.ExceptionMessage(ex));
            }
        }

        /// <summary>
        /// 获取选择条目
        /// </summary>
        public void getSelected()
        {
            try
            {
                // Category nodes carry no familySymbol, so selecting one keeps the previous symbol
                // and preview.
                TVWinodwsData tvSelectedItem = this.departmentTree.SelectedItem as TVWinodwsData;
                if (tvSelectedItem != null)
                {
                    if (tvSelectedItem.familySymbol != null)
                    {
                        symbol = tvSelectedItem.familySymbol;
                        selectedName = symbol.FamilyName;
                    }
                }
                if (symbol != null)
                {
                    // The preview is requested at 200 by 200 pixels. A null bitmap leaves the old
                    // image in place.
                    System.Drawing.Size sizes = new System.Drawing.Size();
                    sizes.Height = 200;
                    sizes.Width = 200;
                    System.Drawing.Bitmap bitmap = symbol.GetPreviewImage(sizes);
                    if (bitmap != null)
                    {
                        // The PNG bytes are copied into a second stream that the BitmapImage
                        // keeps, so the first stream and the GDI bitmap can be disposed right
                        // away.
                        MemoryStream ms = new MemoryStream();
                        bitmap.Save(ms, ImageFormat.Png);
                        BitmapImage bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = new MemoryStream(ms.ToArray());
                        bitmapImage.EndInit();
                        ms.Dispose();
                        bitmap.Dispose();
                        this.iamge_name.Source = bitmapImage;
                    }
                }
            }
            catch (Exception ex)
            {
                JtString.AddLine(cathMessage, JtException.ExceptionMessage(ex));
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitTreeView();
        }

        private void departmentTree_Selected(object sender, RoutedEventArgs e)
        {
            // Deferred to background priority so getSelected reads SelectedItem after the tree has
            // finished the selection change.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new NoArgDelegate(()=> {
                getSelected();
            }));
        }   
        private delegate void NoArgDelegate();

        private void btn1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a selection, the message is only recorded and the window stays open.
                if (symbol == null)
                {
                    JtString.AddLine(cathMessage, "请选择要布置的卫浴器具!");
                    return;
                }
                layoutCmd.Symbol = symbol;
                // Hidden rather than closed, so FreePlacement can show it again through
                // ShowWindowAgain once placement ends.
                this.Visibility = Visibility.Hidden;
                // The delegate is replaced on each click, so only the latest action runs when
                // Revit raises the event.
                externalEventLayout.ClearExecutedDelegate();
                externalEventLayout.ExecutedDelegate = () =>
                {
                    layoutCmd.FreePlacement(out cathMessage, out userMessage);
                };
                externalEventLayout.TriggerExecute();
            }
            catch (Exception ex)
            {
                JtString.AddLine(cathMessage, JtException.ExceptionMessage(ex));
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // LoadFamily1 makes the window visible again after the file dialog, whether or not
            // files were picked.
            this.Visibility = Visibility.Hidden;
            externalEventLayout.ClearExecutedDelegate();
            externalEventLayout.ExecutedDelegate = () =>
            {
                layoutCmd.LoadFamily1(out cathMessage, out userMessage);
            };
            externalEventLayout.TriggerExecute();
           
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Keeps the last chosen type on the method object, which InitTreeView uses to
            // preselect it.
            layoutCmd.Symbol = symbol;
        }

        private void offset_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks typed text that holds anything but digits, '.' or '-'. It does not check
            // their order, so "1-.2" can still be typed.
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("[^0-9.-]+");
            e.Handled = re.IsMatch(e.Text);
        }
        public bool isNumberic(string _string)
        {

            // Checks characters only: "12.5" and "-3" pass, "12a" and an empty string fail, and
            // "1-2" also passes.
            if (string.IsNullOrEmpty(_string))

                return false;

            foreach (var c in _string)
            {

                if (!char.IsDigit(c) && c != '.' && c != '-')

                    return false;

            }

            return true;

        }
        private void offset_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked here because a TextBox does not raise PreviewTextInput for it.
            if (e.Key == Key.Space) e.Handled = true;
        }

        private void offset_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Pasted data without a string form is rejected outright, and string data has to pass
            // isNumberic.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {

                String text = (String)e.DataObject.GetData(typeof(String));


                if (!isNumberic(text)) { e.CancelCommand(); }

            }
            else
            {

                e.CancelCommand();

            }
        }
    }
}
