/*
 * Does the Revit-side work for the placement window: it loads chosen family files and lets the
 * user place instances of the selected type. FreePlacement subscribes App_DocumentChanged only
 * while the interactive placement prompt runs. Each new instance of Symbol is recorded, and
 * instances that intersect another element in the active view are collected separately. When the
 * prompt ends, the user may delete the intersecting ones. The window's offset is then applied as
 * elevation to the new instances, and the window is shown again. Both public methods expect doc,
 * uidoc, app and form to be set, and they are run from an external event.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.ResidentialWaterMonomer.HandMembers.form;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;


namespace ObnoRex.ResidentialWaterMonomer.HandMembers.common
{
    /// <summary>
    /// 布置组件方法
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class PlaceComponentsMethod
    {
        /// <summary>
        /// 选择族名类型
        /// </summary>
        public FamilySymbol Symbol { get; set; }

        /// <summary>
        /// 行为
        /// </summary>
        public ExternalCommandData commandData = null;

        /// <summary>
        /// 窗口
        /// </summary>
        public dynamic form = null;

        /// <summary>
        /// Set by the command before use. The placement prompt and the selection go through it.
        /// </summary>
        public UIDocument uidoc;

        public Document doc;

        public Autodesk.Revit.ApplicationServices.Application app;

        private StringBuilder errorMessage = null;
        private StringBuilder userMessage = null;

        /// <summary>
        /// 选择的族集合
        /// </summary>
        private List<ElementId> familyInstanceList = null;
        /// <summary>
        /// 当前批量放置的族集合
        /// </summary>
        private List<ElementId> newFamilyInstanceList = new List<ElementId>();

        /// <summary>
        /// 载入族
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <param name="userMessage"></param>
        public void LoadFamily1(out StringBuilder errorMessage, out StringBuilder userMessage)
        {
            // New builders are created on each call, so the caller's captured variables are
            // replaced, not appended to.
            errorMessage = new StringBuilder();
            userMessage = new StringBuilder();
            try
            {
                string libPath = "";
                // Starts the dialog in the folder Revit lists as its metric library, if there is
                // one. With no such entry, the initial directory is only the relative folder name.
                IDictionary<string, string> paths = doc.Application.GetLibraryPaths();
                if (paths != null)
                {
                    if (paths.ContainsKey("Metric Library"))
                    {
                        libPath = paths["Metric Library"];
                    }
                }
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();

                dialog.RestoreDirectory = true; // 记忆上次操作路径
                dialog.Title = "载入族";
                dialog.InitialDirectory = libPath + "机电";// 默认路径
                dialog.FilterIndex = 1;
                dialog.Filter = "族文件(*.rfa)|*.rfa";
                dialog.Multiselect = true;
                // The result of ShowDialog is ignored. Cancelling leaves FileNames empty, which
                // the next check treats as nothing to load.
                dialog.ShowDialog();
                if (dialog.FileNames.Length < 1)
                {
                    // The window was hidden before this ran, so each exit that returns control to
                    // the user has to make it visible again.
                    form.Visibility = Visibility.Visible;
                    return;
                }

                if (doc == null)
                {
                    JtString.AddLine(userMessage, "文档为空");
                }
                // One transaction wraps every selected file, so all loads commit together.
                using (Transaction trans = new Transaction(this.doc, "载入族"))
                {
                    trans.Start();
                    foreach (string path in dialog.FileNames)
                    {
                        JtFamily.Load(doc, path, BuildPath.BPath.ProgramPath + "\\FamilyLib\\2018\\", out errorMessage);
                        JtFamily.Load(doc, path, BuildPath.BPath.ProgramPath, out errorMessage);
                    }
                    trans.Commit();
                }
                // Rebuilds the tree so newly loaded types appear before the window is shown again.
                form.InitTreeView();
                form.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                JtString.AddLine(userMessage, "载入失败");
                JtString.AddLine(errorMessage, JtException.ExceptionMessage(ex));
            }
        }

        /// <summary>
        /// 自由布置
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <param name="userMessage"></param>
        public void FreePlacement(out StringBuilder errorMessage, out StringBuilder userMessage)
        {
            // Both instance lists are reset on each call, so the finally block handles only
            // instances placed during this prompt.
            errorMessage = new StringBuilder();
            userMessage = new StringBuilder();
            familyInstanceList = new List<ElementId>();
            newFamilyInstanceList = new List<ElementId>();
            try
            {
                // Without a chosen type there is nothing to place. The finally block still runs
                // and shows the window again.
                if (null == Symbol)
                {
                    return;
                }
                // An inactive symbol has to be activated in its own transaction before Revit will
                // place it.
                if (!Symbol.IsActive)
                {
                    using (Transaction trans = new Transaction(doc, "Active"))
                    {
                        trans.Start();
                        Symbol.Activate();
                        trans.Commit();
                    }
                }

                // The handler stays attached only while the blocking prompt runs, so it sees each
                // instance the user places in this session. Ending the prompt, for example with
                // Esc, surfaces as an exception, which the empty catch absorbs before cleanup.
                app.DocumentChanged += App_DocumentChanged;
                uidoc.PromptForFamilyInstancePlacement(Symbol);
            }
            catch (Exception)
            {
            }
            finally
            {
                app.DocumentChanged -= App_DocumentChanged; //取消文档更改
                // The intersecting instances are selected so the user can see them while choosing.
                // The first command link deletes them all in one transaction; any other answer
                // keeps them.
                if (familyInstanceList.Count > 0)
                {
                    try
                    {
                        this.uidoc.Selection.SetElementIds(familyInstanceList);
                        TaskDialog td = new TaskDialog("星河提示");
                        td.MainInstruction = "卫生器具相交";
                        td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "删除");
                        td.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "取消");
                        td.CommonButtons = TaskDialogCommonButtons.Close;
                        td.DefaultButton = TaskDialogResult.Close;
                        TaskDialogResult tdResult = td.Show();
                        if (TaskDialogResult.CommandLink1 == tdResult)
                        {
                            using (Transaction trans = new Transaction(doc, "删除元素"))
                            {
                                trans.Start();
                                foreach (ElementId id in familyInstanceList)
                                {
                                    doc.Delete(id);
                                }
                                trans.Commit();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                try
                {
                    if (newFamilyInstanceList.Count > 0)
                    {
                        using (Transaction trans = new Transaction(doc, "updatePara"))
                        {
                            trans.Start();
                            foreach (ElementId id in newFamilyInstanceList)
                            {
                                Element e = doc.GetElement(id);
                                if (null == e)
                                {
                                    continue;
                                }
                                // A blank or zero offset leaves the elevation untouched. Otherwise
                                // the text is read as millimetres and divided by 304.8 to get
                                // Revit's internal feet, so "1000" gives about 3.281. Text that
                                // double.Parse rejects, such as "-", throws before Commit: no
                                // instance is updated, and the message goes to errorMessage.
                                if (null != form.offset.Text && form.offset.Text != "" && double.Parse(form.offset.Text) != 0)
                                {
                                    e.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM).Set(double.Parse(form.offset.Text)/304.8);
                                }
                            }
                            trans.Commit();
                        }
                    }
                }
                catch (Exception ex)
                {
                    JtString.AddLine(errorMessage, JtException.ExceptionMessage(ex));
                }
                ShowWindowAgain();
            }
        }

        /// <summary>Shows the window hidden while the user worked in Revit (a method of its own, so the placement runs where WPF cannot).</summary>
        private void ShowWindowAgain()
        {
            form.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// 执行修改方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void App_DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            try
            {
                // Only the first added element is examined, which assumes one placement per change
                // event. Instances of other types fail the Symbol id check and are ignored.
                List<Element> list = e.GetAddedElementIds().Select(x => e.GetDocument().GetElement(x)).ToList();
                if (list.Count > 0)
                {
                    FamilyInstance addFamilyInstance = list[0] as FamilyInstance;
                    if (addFamilyInstance != null)
                    {
                        if (Symbol.Id.Equals(addFamilyInstance.Symbol.Id))
                        {
                            newFamilyInstanceList.Add(addFamilyInstance.Id);
                            List<ElementId> idList = new List<ElementId>();
                            // Intersection is tested against elements in the active view, and only
                            // the true/false result is used here.
                            bool isintersect = GetIsIntersectByFilter(ref idList, doc, addFamilyInstance, doc.ActiveView);
                            if (true == isintersect)
                            {
                                familyInstanceList.Add(addFamilyInstance.Id);
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }
        /**
         * <summary>
         * 使用ElementIntersectsElementFilter筛选相交元素
         * </summary>
         */
        private bool GetIsIntersectByFilter(ref List<ElementId> idList, Document doc, FamilyInstance familyInstance, Autodesk.Revit.DB.View view)
        {
            bool flog = false;
            // With inverted set to false, ElementIntersectsElementFilter passes elements whose
            // geometry intersects the instance. The collector limits the search to elements in the
            // given view.
            FilteredElementCollector collector = new FilteredElementCollector(doc, view.Id);
            ElementIntersectsElementFilter filter = new ElementIntersectsElementFilter(familyInstance, false);//false表示只显示相交
            ICollection<ElementId> idCollect = collector.WherePasses(filter).ToElementIds();
            if (idCollect.Count > 0)
            {
                idList = idCollect.ToList();
                flog = true;
            }
            return flog;
        }
    }
}
