/*
 * Holds the projection settings for one side of a transformation: zone width, projection number,
 * central meridian, and a flag for whether the projection number is included. Each setter raises
 * PropertyChanged so bindings update. A new instance starts with a zone width of 3 and the flag
 * set to true, while the projection number and meridian stay null until they are set.
 */
using GalaSoft.MvvmLight.Command;
using System.ComponentModel;
using System.Windows;

namespace Models
{
    internal class ProjectInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Nullable, so an empty input box can be bound as null rather than being forced to 0.
        /// </summary>
        public double? ZoneWide
        {
            get { return zoneWide; }
            set
            {
                zoneWide = value; RaisePropertyChanged(StringResources.StringResources.GetString(20666));
            }
        }
        public int? ProjNo
        {
            get { return projNo; }
            set
            {
                projNo = value; RaisePropertyChanged(StringResources.StringResources.GetString(20686));
            }
        }
        public double? Meridian
        {
            get { return meridian; }
            set
            {
                meridian = value; RaisePropertyChanged(StringResources.StringResources.GetString(20702));
            }
        }
        public bool IsContianProjNO
        {
            get { return isContainProjNo; }
            set { isContainProjNo = value; RaisePropertyChanged(StringResources.StringResources.GetString(20722)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Fields are assigned directly, so no notifications fire during construction.
        /// </summary>
        public ProjectInfo()
        {
            zoneWide = 3;
            isContainProjNo = true;
        }
        private double? zoneWide;

        private int? projNo;

        private double? meridian;

        private bool isContainProjNo;
    }
}
