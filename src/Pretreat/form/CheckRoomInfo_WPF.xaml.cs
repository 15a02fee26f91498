/*
 * Shows a list of room check results in a Revit add-in window and, when a row is double-clicked,
 * switches to a plan view of that row's room, selects the element and brings it into view. The
 * window is its own DataContext, so XAML bindings read ListViewInfo_Models directly, and replacing
 * that list through its setter raises PropertyChanged to refresh them.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.InfoCheck.Residential.Entity;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObnoRex.ResidentialWaterMonomer.Pretreat.form
{
    /// <summary>
    /// CheckRoomInfo_WPF.xaml 的交互逻辑
    /// </summary>
    public partial class CheckRoomInfo_WPF : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private UIDocument UIDoc;
        private List<ListViewInfo_Model> listViewInfo_Models;

        public List<ListViewInfo_Model> ListViewInfo_Models
        {
            get { return listViewInfo_Models; }
            set
            {
                this.listViewInfo_Models = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ListViewInfo_Models"));
            }
        }

        public CheckRoomInfo_WPF(UIDocument UIDoc, List<ListViewInfo_Model> listViewInfo_Models)
        {
            this.UIDoc = UIDoc;
            // Assigns the backing field, which raises no change event; none is needed because the
            // bindings first read the list after DataContext is set below.
            this.listViewInfo_Models = listViewInfo_Models;
            InitializeComponent();
            // Set after InitializeComponent so the bindings declared in XAML resolve against this
            // window's properties.
            this.DataContext = this;
        }

        private void Infos_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            var item = dataGrid.SelectedItem as ListViewInfo_Model;
            if (item == null)
                return;
            var room = UIDoc.Document.GetElement(item.ElementId) as Room;
            // Gets a plan view for the room through the GetViewPlan extension method.
            var viewPlan = room.GetViewPlan(UIDoc.Document, null, "建筑建模");
            // The view is switched before selecting and showing the element, so ShowElements works
            // in the room's plan.
            UIDoc.ActiveView = viewPlan;
            UIDoc.Selection.SetElementIds(new List<ElementId>() { item.ElementId });
            UIDoc.ShowElements(new List<ElementId>() { item.ElementId });
        }
    }
}
