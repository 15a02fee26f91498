/*
 * Holds pre-calculation values as a data-binding model: a project name, an equipment name, and
 * five numeric Gs/Ps values. Setting a numeric property to a new value raises PropertyChanged with
 * that property's name, so bound views refresh.
 */
using System;
using System.ComponentModel;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.entity
{
    [Serializable]
    public class PreInfoEntity : INotifyPropertyChanged
    {
        string proName;
        string equipmentName;

        /// <summary>
        /// Like ProName, this setter raises no change notification, so bound views do not refresh
        /// when it is reassigned.
        /// </summary>
        public string EquipmentName
        {
            get { return equipmentName; }
            set { equipmentName = value; }
        }
        double gsequivalent;

        public event PropertyChangedEventHandler PropertyChanged;

        public double Gsequivalent
        {
            get { return gsequivalent; }
            set
            {
                // The exact double comparison skips the event when the same value is reassigned.
                // Any bit difference counts as a change, such as 0.1+0.2 against 0.3. NaN never
                // equals itself, so reassigning NaN raises the event every time.
                if (gsequivalent != value)
                {
                    gsequivalent = value;
                    // The string must match the property name exactly, or bindings listening for
                    // GsTraffic miss the update.
                    OnPropertyChanged("Gsequivalent");
                }
            }
        }
        double gsTraffic;

        public double GsTraffic
        {
            get { return gsTraffic; }
            set
            {
                if (gsTraffic != value)
                {
                    gsTraffic = value;
                    OnPropertyChanged("GsTraffic");
                }
            }
        }
        double gsPressure;

        public double GsPressure
        {
            get { return gsPressure; }
            set
            {
                if (gsPressure != value)
                {
                    gsPressure = value;
                    OnPropertyChanged("GsPressure");
                }
            }
        }
        double psequivalent;

        public double Psequivalent
        {
            get { return psequivalent; }
            set
            {
                if (psequivalent != value)
                {
                    psequivalent = value;
                    OnPropertyChanged("Psequivalent");
                }
            }
        }
        double psTraffic;

        public double PsTraffic
        {
            get { return psTraffic; }
            set
            {
                if (psTraffic != value)
                {
                    psTraffic = value;
                    OnPropertyChanged("PsTraffic");
                }
            }
        }

        public string ProName
        {
            get { return proName; }
            set { proName = value; }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so setting a property only stores the value.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
