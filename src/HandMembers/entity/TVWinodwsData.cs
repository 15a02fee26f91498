/*
 * Holds one node of a tree of Revit family data: the element Id, name and FamilySymbol, with its
 * child nodes in tvItemsDatas. Only IsSelected raises PropertyChanged. Bound views therefore
 * follow changes to the check state, but not later changes to the other properties.
 */
using Autodesk.Revit.DB;
using System.ComponentModel;
using System.Collections.Generic;

namespace ObnoRex.ResidentialWaterMonomer.HandMembers.entity
{
    
    public class TVWinodwsData: INotifyPropertyChanged
    {

        #region 获取族的信息
        public ElementId Id
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public FamilySymbol familySymbol
        {
            get;
            set;
        }
        #endregion


        #region 获取树下的数据
        /// <summary>
        /// Child nodes of this node; null until assigned.
        /// </summary>
        public List<TVWinodwsData> tvItemsDatas
        {
            get;
            set;
        }
        #endregion

        #region 判断族是否被选中

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Skips the notification when the value is unchanged, so setting the same state
                // again fires no event.
                if(isSelected!=value)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
