/*
 * Describes one node of a checkable level tree, holding a Revit Level, display text and nested
 * Children. Only IsChecked raises PropertyChanged, so check-box state is the only value a bound
 * control sees updated.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.ComponentModel;

namespace ObnoRex.ResidentialWaterMonomer.Pretreat.pojo
{
    public class LevelPropertyNodeItem : INotifyPropertyChanged
    {
        public string Icon { get; set; }
        public string DisplayName { get; set; }

        public string Name { get; set; }

        public Level levelInfo { get; set; }

        public bool IsSelected { get; set; }
        public bool IsExpanded { get; set; }

        public bool isChecked { get; set; }

        /// <summary>
        /// Marked XmlIgnore so XML serialization stores the checked state once, through isChecked;
        /// setting isChecked directly raises no notification.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                this.isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsChecked"));
            }
        }

        public List<LevelPropertyNodeItem> Children { get; set; }
        public LevelPropertyNodeItem()
        {
            // Children starts as an empty list, so callers can add child nodes without creating it
            // first.
            Children = new List<LevelPropertyNodeItem>();
        }

        public override string ToString()
        {
            // Returns Name, which WPF shows for this node when no template is set.
            return Name.ToString();
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
