/*
 * A WPF window that lists rooms from a Revit document. Clicking an entry shows and selects that
 * room in the model. The button hands a delete of the collected elements to an external event
 * handler and then closes the window. The parameterless constructor leaves the document, command,
 * element list and handler unset, so the button only works on a window built with the full
 * constructor.
 */
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.cmd;
using ObnoRex.RevitCommon.ExternalEventHelper;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.InfoCheck.Residential.Entity;
using System.Windows.Input;

namespace ObnoRex.ResidentialWaterMonomer.OutOfMonomer.form
{
    /// <summary>
    /// ArcSewageForm.xaml 的交互逻辑
    /// </summary>
    public partial class ArcSewageForm : Window
    {
        private UIDocument UIDoc { get; set; }

        private ArcSewageTreatmentCmd arcSewageCmd;

        private List<ListViewInfo_Model> listViewInfo_Models;

        /// <summary>
        /// Elements passed to the delete command, kept apart from the rooms shown in the list.
        /// </summary>
        private List<Element> all;

        private ExternalEventHandlerBase externalEventLayout = null;

        public ArcSewageForm(UIDocument UIDoc,ArcSewageTreatmentCmd arcSewageCmd, List<Room> rooms,List<Element> all,ExternalEventHandlerBase _externalEventLayout)
        {
            this.arcSewageCmd = arcSewageCmd;
            this.UIDoc = UIDoc;
            this.all = all;
            InitializeComponent();
            // The rooms are bound directly as items, so SelectedItem in Click is a Room or null.
            Infos.ItemsSource = rooms;
            this.externalEventLayout = _externalEventLayout;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ArcSewageForm()
        {
            InitializeComponent();
        }

        private void Click(object sender, MouseButtonEventArgs e)
        {
            Room room =Infos.SelectedItem as Room;
            // If nothing is selected, or the item is not a Room, the click is ignored.
            if (room == null)
            {
                return;
            }
            this.UIDoc.ShowElements(room.Id);
            // Replaces the current selection with this single room.
            this.UIDoc.Selection.SetElementIds(new List<ElementId> { room.Id });
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.externalEventLayout.ClearExecutedDelegate();
            // Deletion is only queued here. arcSewageCmd.Delete(all) runs when Revit raises the external
            // event, after this window has closed, and it removes every collected element, not
            // just the listed rooms.
            this.externalEventLayout.ExecutedDelegate = delegate
            {
                arcSewageCmd.Delete(all);
            };
            this.externalEventLayout.TriggerExecute();
            this.Close();
        }
    }
}
