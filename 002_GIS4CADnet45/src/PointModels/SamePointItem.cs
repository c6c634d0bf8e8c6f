/*
 * One row of the common-point table. It holds a point number, a source position (X1, Y1, H1) and a
 * target position (X2, Y2, H2), and each setter raises PropertyChanged under a resource-looked-up
 * name so edited grid cells refresh. CoordTransViewModel.GetSamePointPairs reads the six
 * coordinates of each row to build its source-to-target pairs; PointNumber is not used there.
 */
using System.ComponentModel;

namespace PointModels
{
    internal class SamePointItem : INotifyPropertyChanged
    {
        public int PointNumber
        {
            get { return pointNumber; }
            // The notification is raised even when the new value equals the old one.
            set { pointNumber = value; RaisePropertyChanged(StringResources.StringResources.GetString(20756)); }
        }
        /// <summary>
        /// Coordinates are plain doubles, so a cell that was never filled takes part in the pair as
        /// 0, not as a missing value.
        /// </summary>
        public double X1
        {
            get { return x1; }
            set { x1 = value; RaisePropertyChanged(StringResources.StringResources.GetString(20764)); }
        }
        public double Y1
        {
            get { return y1; }
            set { y1 = value; RaisePropertyChanged(StringResources.StringResources.GetString(20772)); }
        }
        public double H1
        {
            get { return h1; }
            set { h1 = value; RaisePropertyChanged(StringResources.StringResources.GetString(20780)); }
        }
        public double X2
        {
            get { return x2; }
            set { x2 = value; RaisePropertyChanged(StringResources.StringResources.GetString(20788)); }
        }
        public double Y2
        {
            get { return y2; }
            set { y2 = value; RaisePropertyChanged(StringResources.StringResources.GetString(20796)); }
        }
        public double H2
        {
            get { return h2; }
            set { h2 = value; RaisePropertyChanged(StringResources.StringResources.GetString(20804)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local before the null check, so a listener that detaches at
        /// the same time cannot cause a NullReferenceException.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private int pointNumber;

        private double x1;

        private double y1;

        private double h1;

        private double x2;

        private double y2;

        private double h2;
    }
}
