/*
 * Lists the Elemente items passed in by the caller in the Infos control. A mouse click on the
 * selected entry zooms the Revit view to that element and makes it the only selected element,
 * using the document given to the two-argument constructor.
 */
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.FormUtil.entity;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ObnoRex.ResidentialWaterMonomer.FormUtil.form
{
    /// <summary>
    /// Interaction logic for ShowElement.xaml
    /// </summary>
    public partial class ShowElement : Window
    {

        private UIDocument UIDoc;

        private Elemente el;

        public ShowElement(UIDocument UIDoc,List<Elemente> els)
        {
            this.UIDoc = UIDoc;
            InitializeComponent();
            Infos.ItemsSource = els;
        }

        /// <summary>
        /// Leaves UIDoc unset; the Click handler uses UIDoc, which only the other constructor
        /// assigns.
        /// </summary>
        public ShowElement()
        {
            InitializeComponent();
        }

        private void Click(object sender, MouseButtonEventArgs e)
        {
            Elemente el = Infos.SelectedItem as Elemente;
            // Nothing is selected, or the item is not an Elemente, so there is no element to show.
            if (el == null)
            {
                return;
            }
            UIDoc.ShowElements(new Autodesk.Revit.DB.ElementId(el.Id));
            // Builds the ElementId again from the same integer Id and replaces the whole current
            // selection with that one element.
            UIDoc.Selection.SetElementIds(new List<Autodesk.Revit.DB.ElementId>() { new Autodesk.Revit.DB.ElementId(el.Id) });
        }
    }
}
