/*
 * Holds the state of a coordinate-transformation dialog: the scheme name, source and target
 * projection settings, an editable table of common points, and four- and seven-parameter objects.
 * Every property setter raises PropertyChanged so bound controls refresh. Choosing the parameter
 * type switches which parameter panel is visible. The two calculate commands turn the point table
 * into a source-to-target dictionary and hand it to the matching parameter object's
 * CalculateTransParam; any exception from that is shown in a message box rather than propagated.
 */
using GalaSoft.MvvmLight.Command;
using GISSaaS.Coord;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Point = GISSaaS.Coord.Point;

namespace CoordTransforms
{
    internal class CoordTransViewModel : INotifyPropertyChanged
    {
        public string SchemeName
        {
            get { return schemeName; }
            // The name sent with PropertyChanged is read from the string resources by number
            // instead of written inline, so bindings only see the change when that resource entry
            // matches the property's name; the other setters in this class follow the same
            // pattern.
            set { schemeName = value; RaisePropertyChanged(StringResources.StringResources.GetString(20812)); }
        }

        public CoordTransParamType CoordTransParamType
        {
            get { return coordTransParamType; }
            set
            {
                coordTransParamType = value;
                // Each visibility setter raises its own notification before the type's
                // notification below. A value other than 四参数 or 七参数 leaves both panels as they
                // were.
                if (coordTransParamType == CoordTransParamType.四参数)
                {
                    FourParamVisibility = System.Windows.Visibility.Visible;
                    SevenParamVisibility = System.Windows.Visibility.Collapsed;
                }
                else if (coordTransParamType == CoordTransParamType.七参数)
                {
                    FourParamVisibility = System.Windows.Visibility.Collapsed;
                    SevenParamVisibility = System.Windows.Visibility.Visible;
                }
                RaisePropertyChanged(StringResources.StringResources.GetString(20836));
            }
        }

        public ObservableCollection<PointModels.SamePointItem> SamePoints
        {
            get { return samePoints; }
            set { samePoints = value; RaisePropertyChanged(StringResources.StringResources.GetString(20878)); }
        }

        /// <summary>
        /// Each row becomes one pair: X1, Y1 and H1 build the key point, and X2, Y2 and H2 build
        /// the value point; IsSwitchXY plays no part here. This gives null, not an empty
        /// dictionary, when the table is null or has no rows. If two rows give source Points that
        /// are equal under Point's own equality, Add throws ArgumentException, which the calculate
        /// methods show in a message box.
        /// </summary>
        public Dictionary<Point, Point> GetSamePointPairs()
        {
            Dictionary<Point, Point> dictPoint = null;
            if (SamePoints != null && SamePoints.Count > 0)
            {
                dictPoint = new Dictionary<Point, Point>();
                foreach (PointModels.SamePointItem item in SamePoints)
                {
                    dictPoint.Add(new Point(item.X1, item.Y1, item.H1), new Point(item.X2, item.Y2, item.H2));
                }
            }
            return dictPoint;
        }


        public FourParameter FourParameter
        {
            get { return fourParameter; }
            set { fourParameter = value; RaisePropertyChanged(StringResources.StringResources.GetString(20902)); }
        }

        public SevenParameter SevenParameter
        {
            get { return sevenParameter; }
            set { sevenParameter = value; RaisePropertyChanged(StringResources.StringResources.GetString(20932)); }
        }

        public Visibility FourParamVisibility
        {
            get { return fourParamVisibility; }
            set { fourParamVisibility = value; RaisePropertyChanged(StringResources.StringResources.GetString(20964)); }
        }

        public Visibility SevenParamVisibility
        {
            get { return sevenParamVisibility; }
            set { sevenParamVisibility = value; RaisePropertyChanged(StringResources.StringResources.GetString(21006)); }
        }

        public Models.ProjectInfo SourceProjectInfo
        {
            get { return sourceProjectInfo; }
            set { sourceProjectInfo = value; RaisePropertyChanged(StringResources.StringResources.GetString(21050)); }
        }

        public Models.ProjectInfo TargetProjectInfo
        {
            get { return targetProjectInfo; }
            set { targetProjectInfo = value; RaisePropertyChanged(StringResources.StringResources.GetString(21088)); }
        }

        public bool IsSwitchXY
        {
            get { return isSwitchXY; }
            set { isSwitchXY = value; RaisePropertyChanged(StringResources.StringResources.GetString(21126)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The type and parameter fields are assigned directly, so no notifications fire and the
        /// type setter's visibility switch is bypassed. sevenParamVisibility keeps
        /// default(Visibility), which is Visible, so the initial state (Visible for seven,
        /// Collapsed for four) matches the 七参数 default.
        /// </summary>
        public CoordTransViewModel()
        {
            coordTransParamType = CoordTransParamType.七参数;
            fourParameter = new FourParameter();
            sevenParameter = new SevenParameter();
            fourParamVisibility = Visibility.Collapsed;
            SamePoints = new ObservableCollection<PointModels.SamePointItem>();
            SourceProjectInfo = new Models.ProjectInfo();
            TargetProjectInfo = new Models.ProjectInfo();
        }

        /// <summary>
        /// Each read builds a new RelayCommand with no CanExecute delegate, so the command is
        /// always enabled.
        /// </summary>
        public System.Windows.Input.ICommand CaluFourParamCommand
        {
            get { return new RelayCommand(CalculateFourParam); }
        }

        public System.Windows.Input.ICommand CaluSevenParamCommand
        {
            get { return new RelayCommand(CalculateSevenParam); }
        }

        public void RaisePropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber that detaches between the
            // null check and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void CalculateFourParam()
        {
            try
            {
                // GetSamePointPairs is passed on as is, including null when the table is empty;
                // how that case is handled is up to CalculateTransParam.
                FourParameter.CalculateTransParam(GetSamePointPairs());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, StringResources.StringResources.GetString(21150));
            }
        }

        private void CalculateSevenParam()
        {
            try
            {
                SevenParameter.CalculateTransParam(GetSamePointPairs());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, StringResources.StringResources.GetString(21158));
            }
        }
        private string schemeName;

        private CoordTransParamType coordTransParamType;

        private ObservableCollection<PointModels.SamePointItem> samePoints;

        private FourParameter fourParameter;

        private SevenParameter sevenParameter;

        private Visibility fourParamVisibility, sevenParamVisibility;

        private Models.ProjectInfo sourceProjectInfo, targetProjectInfo;

        private bool isSwitchXY;
    }
}
