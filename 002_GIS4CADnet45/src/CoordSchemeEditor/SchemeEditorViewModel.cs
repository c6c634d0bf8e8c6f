/*
 * Backs a dialog that edits coordinate transformation schemes between a fixed source and target
 * coordinate system, together with the list of same-name control points that each scheme holds.
 * The constructor uses the two systems to decide whether the control-point panel and projection
 * fields are enabled. It then loads stored schemes from application settings, where each is kept
 * as a JSON string, and can select and fill a scheme passed in. The scheme commands save and
 * delete through Settings.Default.Schemes and then reload the list, which resets the selection to
 * a blank unnamed entry at index 0. The control-point commands read and write a text file, edit
 * the six input coordinates, and keep point numbers sequential.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using NetTopologySuite.Geometries;
using GIS4CAD;
using GISSaaS.Coord;
using Newtonsoft.Json;
using SimpleMvvmToolkit;
using System.Collections.ObjectModel;
using AppMessages;
using CoordTransforms;
using Dialogs;
using Host;
using Models;
using PointModels;

namespace CoordSchemeEditor
{
    /// <summary>
    /// View model for the scheme editor. Schemes, SelectedScheme and the six SamePoint input values
    /// are the state that the commands read and change. The control-point commands dereference
    /// SelectedScheme directly, so they rely on the constructor having loaded the list and selected
    /// an entry.
    /// </summary>
    internal class SchemeEditorViewModel : ViewModelBase<SchemeEditorViewModel>
    {
        /// <summary>
        /// 源坐标系
        /// </summary>
        private CoordinateSystemName _sourceCoordSystem;

        /// <summary>
        ///  目标坐标系
        /// </summary>
        private CoordinateSystemName _targetCoordSystem;

        /// <summary>
        /// 坐标转换设置方案列表
        /// </summary>
        private ObservableCollection<CoordTransViewModel> _schemes = new ObservableCollection<CoordTransViewModel>();

        /// <summary>
        /// 当前选中的坐标转换方案
        /// </summary>
        private CoordTransViewModel _selectedScheme = null;

        /// <summary>
        /// 是否进行相同点转换
        /// </summary>
        private bool _isSamePointsEnabled;

        /// <summary>
        /// 源坐标投影信息是否启用
        /// </summary>
        private bool _isSourceProjectParamEnabled;

        /// <summary>
        /// 目标坐标投影信息是否启用
        /// </summary>
        private bool _isTargetProjectParamEnabled;

        /// <summary>
        /// 使用方案时，窗口高度
        /// </summary>
        private int _windowHeight = 205;

        /// <summary>
        /// 坐标转换方案高度
        /// </summary>
        private int _schemeHeight;

        /// <summary>
        /// 相同点高度
        /// </summary>
        private int _samePointHeight;

        /// <summary>
        /// Dialog返回值
        /// </summary>
        private bool? _dialogResult;

        /// <summary>
        /// 选择的相同点
        /// </summary>
        private SamePointItem _selectedSamePoint;

        /// <summary>
        /// 源X1
        /// </summary>
        private double? _samePointX1;

        /// <summary>
        /// 源Y1
        /// </summary>
        private double? _samePointY1;

        /// <summary>
        /// 源H1
        /// </summary>
        private double? _samePointH1;

        /// <summary>
        /// 目标X2
        /// </summary>
        private double? _samePointX2;

        /// <summary>
        /// 目标Y2
        /// </summary>
        private double? _samePointY2;

        /// <summary>
        /// 目标H2
        /// </summary>
        private double? _samePointH2;

        /// <summary>
        /// 构造函数
        /// </summary>
        public SchemeEditorViewModel(CoordinateSystemName source, CoordinateSystemName target, CoordTransViewModel scheme = null)
        {
            // Control points are only needed when the two systems lie on different ellipsoids, as
            // judged by CoordTrans.EllipsoidEqual. With the same ellipsoid, the panel is disabled
            // and its height set to zero below.
            IsSamePointsEnabled = !CoordTrans.EllipsoidEqual(source, target);
            _sourceCoordSystem = source;
            _targetCoordSystem = target;
            // Projection parameters are editable only for the four projected systems listed in
            // IsProjectParamEnable. For example, CGS2000 gives false and CGS2000Projection gives
            // true.
            IsSourceProjectParamEnabled = IsProjectParamEnable(source);
            IsTargetProjectParamEnabled = IsProjectParamEnable(target);

            if (IsSamePointsEnabled)
            {
                // Sends a 505 dialog height through the MvvmLight messenger and gives the scheme
                // row 28 and the control-point area 270. The else branch sends 205 and sets both
                // heights to 0. WindowHeight itself is not changed here.
                Messenger.Default.Send(505.0, Messages.DialogHeightToken);
                SchemeHeight = 28;
                SamePointHeight = 270;
            }
            else
            {
                Messenger.Default.Send(205.0, Messages.DialogHeightToken);
                SchemeHeight = 0;
                SamePointHeight = 0;
            }

            // Rebuilds Schemes from settings and selects the blank entry at index 0, which also
            // clears the six input coordinates through the SelectedScheme setter. The incoming
            // scheme is applied only after this step.
            LoadSchemeFromSetting();
            if (scheme != null)
            {
                // Matches the incoming scheme to a stored one by name, ignoring case, so "Plan A"
                // selects a stored "plan a". With no match, the blank entry stays selected and
                // receives the values copied below, but not the name.
                var preScheme = Schemes.FirstOrDefault(m => m != null && !string.IsNullOrWhiteSpace(m.SchemeName) && m.SchemeName.Equals(scheme.SchemeName, StringComparison.OrdinalIgnoreCase));
                if (preScheme != null)
                {
                    SelectedScheme = preScheme;
                }

                // Null collections and projection info are replaced with new empty objects, so
                // later code such as Add and UpdateUINo can use SamePoints without a null check.
                if (scheme.SamePoints != null)
                {
                    SelectedScheme.SamePoints = scheme.SamePoints;
                }
                else
                {
                    SelectedScheme.SamePoints = new ObservableCollection<SamePointItem>();
                }

                if (scheme.SourceProjectInfo != null)
                {
                    SelectedScheme.SourceProjectInfo = scheme.SourceProjectInfo;
                }
                else
                {
                    SelectedScheme.SourceProjectInfo = new ProjectInfo();
                }

                if (scheme.TargetProjectInfo != null)
                {
                    SelectedScheme.TargetProjectInfo = scheme.TargetProjectInfo;
                }
                else
                {
                    SelectedScheme.TargetProjectInfo = new ProjectInfo();
                }

                // These values are assigned unconditionally, overwriting whatever the matched
                // stored scheme held.
                SelectedScheme.IsSwitchXY = scheme.IsSwitchXY;
                SelectedScheme.CoordTransParamType = scheme.CoordTransParamType;
                SelectedScheme.FourParameter = scheme.FourParameter;
                SelectedScheme.SevenParameter = scheme.SevenParameter;
            }
        }

        /// <summary>
        /// 坐标系是否为投影坐标系（投影参数是否可用）
        /// </summary>
        /// <param name="cor"></param>
        /// <returns></returns>
        private bool IsProjectParamEnable(CoordinateSystemName cor)
        {
            // Only the four projected systems enable projection parameters. Every other value,
            // including the geographic systems and ErrorCoordinate, falls to the default and
            // returns false.
            switch (cor)
            {
                case CoordinateSystemName.RGF93Projection:
                case CoordinateSystemName.BJS54Projection:
                case CoordinateSystemName.CGS2000Projection:
                case CoordinateSystemName.WGS84Projection:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 获取可选方案 之前创建或保存的坐标转换方案
        /// </summary>
        public ObservableCollection<CoordTransViewModel> Schemes
        {
            get
            {
                return _schemes;
            }

            set
            {
                // Replacing the whole collection raises a change notification so bound lists pick
                // up the new instance. LoadSchemeFromSetting depends on this each time it rebuilds
                // the list.
                _schemes = value;
                this.NotifyPropertyChanged(m => m.Schemes);
            }
        }

        /// <summary>
        /// 选择的坐标转换方案
        /// </summary>
        public CoordTransViewModel SelectedScheme
        {
            get
            {
                return _selectedScheme;
            }

            set
            {
                // Selecting any non-null scheme empties the six input coordinates, so values typed
                // for one scheme do not carry over to another. Setting null leaves them as they
                // are.
                _selectedScheme = value;
                this.NotifyPropertyChanged(m => m.SelectedScheme);
                if (SelectedScheme != null)
                {
                    ClearSamePointCoord();
                }
            }
        }

        /// <summary>
        /// 是否进行相同点转换
        /// </summary>
        public bool IsSamePointsEnabled
        {
            get
            {
                return _isSamePointsEnabled;
            }

            set
            {
                _isSamePointsEnabled = value;
                this.NotifyPropertyChanged(m => m.IsSamePointsEnabled);
            }
        }

        /// <summary>
        /// 源坐标投影信息是否启用
        /// </summary>
        public bool IsSourceProjectParamEnabled
        {
            get
            {
                return _isSourceProjectParamEnabled;
            }

            set
            {
                _isSourceProjectParamEnabled = value;
                this.NotifyPropertyChanged(m => m.IsSourceProjectParamEnabled);
            }
        }

        /// <summary>
        /// 目标坐标投影信息是否启用
        /// </summary>
        public bool IsTargetProjectParamEnabled
        {
            get
            {
                return _isTargetProjectParamEnabled;
            }

            set
            {
                _isTargetProjectParamEnabled = value;
                this.NotifyPropertyChanged(m => m.IsTargetProjectParamEnabled);
            }
        }

        /// <summary>
        /// 窗口高度
        /// </summary>
        public int WindowHeight
        {
            get
            {
                return _windowHeight;
            }

            set
            {
                _windowHeight = value;
                this.NotifyPropertyChanged(m => m.WindowHeight);
            }
        }

        /// <summary>
        /// 坐标转换方案框高度
        /// </summary>
        public int SchemeHeight
        {
            get
            {
                return _schemeHeight;
            }

            set
            {
                _schemeHeight = value;
                this.NotifyPropertyChanged(m => m.SchemeHeight);
            }
        }

        /// <summary>
        /// 同名点框高度
        /// </summary>
        public int SamePointHeight
        {
            get
            {
                return _samePointHeight;
            }

            set
            {
                _samePointHeight = value;
                this.NotifyPropertyChanged(m => m.SamePointHeight);
            }
        }

        /// <summary>
        /// Dialog返回值
        /// </summary>
        public bool? DialogResult
        {
            get
            {
                return _dialogResult;
            }

            set
            {
                // Set to true by OKCommand and to false by CancelCommand. It stays null until one
                // of them runs.
                _dialogResult = value;
                this.NotifyPropertyChanged(m => m.DialogResult);
            }
        }

        /// <summary>
        /// 选择的同名点
        /// </summary>
        public SamePointItem SelectedSamePoint
        {
            get
            {
                return _selectedSamePoint;
            }

            set
            {
                // Choosing a point copies its six values into the input fields, where Update can
                // change them. Setting the selection to null keeps the last values in the fields.
                _selectedSamePoint = value;
                this.NotifyPropertyChanged(m => m.SelectedSamePoint);
                if (SelectedSamePoint != null)
                {
                    SamePointX1 = SelectedSamePoint.X1;
                    SamePointY1 = SelectedSamePoint.Y1;
                    SamePointH1 = SelectedSamePoint.H1;
                    SamePointX2 = SelectedSamePoint.X2;
                    SamePointY2 = SelectedSamePoint.Y2;
                    SamePointH2 = SelectedSamePoint.H2;
                }
            }
        }

        /// <summary>
        /// 源X1
        /// </summary>
        public double? SamePointX1
        {
            get
            {
                return _samePointX1;
            }

            set
            {
                // A null value means the field is empty. ValidateSamePoint requires the X and Y
                // values, while Add and Update treat a null height as 0.
                _samePointX1 = value;
                this.NotifyPropertyChanged(m => m.SamePointX1);
            }
        }

        /// <summary>
        /// 源Y1
        /// </summary>
        public double? SamePointY1
        {
            get
            {
                return _samePointY1;
            }

            set
            {
                _samePointY1 = value;
                this.NotifyPropertyChanged(m => m.SamePointY1);
            }
        }

        /// <summary>
        /// 源H1
        /// </summary>
        public double? SamePointH1
        {
            get
            {
                return _samePointH1;
            }

            set
            {
                _samePointH1 = value;
                this.NotifyPropertyChanged(m => m.SamePointH1);
            }
        }

        /// <summary>
        /// 目标X2
        /// </summary>
        public double? SamePointX2
        {
            get
            {
                return _samePointX2;
            }

            set
            {
                _samePointX2 = value;
                this.NotifyPropertyChanged(m => m.SamePointX2);
            }
        }

        /// <summary>
        /// 目标Y2
        /// </summary>
        public double? SamePointY2
        {
            get
            {
                return _samePointY2;
            }

            set
            {
                _samePointY2 = value;
                this.NotifyPropertyChanged(m => m.SamePointY2);
            }
        }

        /// <summary>
        /// 目标H2
        /// </summary>
        public double? SamePointH2
        {
            get
            {
                return _samePointH2;
            }

            set
            {
                _samePointH2 = value;
                this.NotifyPropertyChanged(m => m.SamePointH2);
            }
        }

        /// <summary>
        /// 界面加载命令
        /// </summary>
        public ICommand LoadedCommand
        {
            get
            {
                // Runs an empty action, so invoking it when the view loads changes nothing.
                return new RelayCommand(()=> { });
            }
        }

        /// <summary>
        /// 读取同名点方案命令
        /// </summary>
        public ICommand ReadSamePointFile
        {
            get
            {
                // Each read of a command property builds a new RelayCommand around the same
                // private method. The commands hold no state of their own.
                return new RelayCommand(ReadSamePoints);
            }
        }

        /// <summary>
        /// 将同名点中的地理坐标转换为投影坐标
        /// </summary>
        /// <param name="point"></param>
        private void SwitchCoord(SamePointItem point)
        {
            //转换为投影坐标
            if (CoordTrans.IsGeographicCoordinate(new Coordinate(point.X1, point.Y1)))
            {
                // A point counts as geographic if CoordTrans.IsGeographicCoordinate says so for
                // its (X1, Y1). It is then projected from the source system into the projected
                // system of the same datum, e.g. CGS2000 to CGS2000Projection. X1 and Y1 are
                // overwritten in place and H1 is left untouched.
                var targetCor = PlanarCoordSystem(_sourceCoordSystem);
                // ErrorCoordinate means PlanarCoordSystem has no projected counterpart for the
                // source system, for instance when it is already projected, so the point stays
                // unchanged.
                if (targetCor != CoordinateSystemName.ErrorCoordinate)
                {
                    var p = new CoordTrans(_sourceCoordSystem, targetCor).TransCoord(new GISSaaS.Coord.Point(point.X1, point.Y1));
                    point.X1 = p.X;
                    point.Y1 = p.Y;
                }
            }

            if (CoordTrans.IsGeographicCoordinate(new Coordinate(point.X2, point.Y2)))
            {
                // The target half does the same with X2/Y2 and the target system, whether or not
                // the source half was converted.
                var targetCor = PlanarCoordSystem(_targetCoordSystem);
                if (targetCor != CoordinateSystemName.ErrorCoordinate)
                {
                    var p = new CoordTrans(_targetCoordSystem, targetCor).TransCoord(new GISSaaS.Coord.Point(point.X2, point.Y2));
                    point.X2 = p.X;
                    point.Y2 = p.Y;
                }
            }
        }

        /// <summary>
        /// 获取投影坐标系
        /// </summary>
        /// <param name="cor"></param>
        /// <returns></returns>
        private CoordinateSystemName PlanarCoordSystem(CoordinateSystemName cor)
        {
            // Starts from ErrorCoordinate, so any system other than the four geographic ones
            // handled below maps to it. For example, WGS84 gives WGS84Projection, while
            // WGS84Projection gives ErrorCoordinate.
            var tarCor = CoordinateSystemName.ErrorCoordinate;
            if (cor == CoordinateSystemName.CGS2000)
            {
                tarCor = CoordinateSystemName.CGS2000Projection;
            }
            else if (cor == CoordinateSystemName.RGF93)
            {
                tarCor = CoordinateSystemName.RGF93Projection;
            }
            else if (cor == CoordinateSystemName.WGS84)
            {
                tarCor = CoordinateSystemName.WGS84Projection;
            }
            else if (cor == CoordinateSystemName.BJS54)
            {
                tarCor = CoordinateSystemName.BJS54Projection;
            }

            return tarCor;
        }

        /// <summary>
        /// 保存同名点方案命令
        /// </summary>
        public ICommand SaveSamePointFile
        {
            get
            {
                return new RelayCommand(WriteSamePoints);
            }
        }
        /// <summary>
        /// 同名点数据XY轴交换命令
        /// </summary>
        public ICommand SwitchSamePointXY
        {
            get
            {
                return new RelayCommand(SwitchSamePoint);
            }
        }

        /// <summary>
        /// 添加当前同名点
        /// </summary>
        public ICommand AddSamePoint
        {
            get
            {
                return new RelayCommand(Add);
            }
        }

        /// <summary>
        /// 更新同名点
        /// </summary>
        public ICommand UpdateSamePoint
        {
            get
            {
                return new RelayCommand(Update);
            }
        }

        /// <summary>
        /// 删除选择的同名点
        /// </summary>
        public ICommand DeleteSamePoint
        {
            get
            {
                return new RelayCommand(Delete);
            }
        }

        /// <summary>
        /// 确定对话框
        /// </summary>
        public ICommand OKCommand
        {
            get
            {
                // Only records a positive result in DialogResult. Nothing is written to settings
                // here, so unsaved edits exist only in the SelectedScheme object.
                return new RelayCommand(()=>
                {
                    DialogResult = true;
                });
            }
        }

        /// <summary>
        /// 取消对话框
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Records a negative result. Edits already made to SelectedScheme and its
                    // points are not rolled back by this command.
                    DialogResult = false;
                });
            }
        }

        /// <summary>
        /// 保存方案
        /// </summary>
        public ICommand SaveSchemeCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // An unnamed selection, normally the blank entry at index 0, is saved as a new
                    // scheme under a name typed into the SchemeName dialog. A named selection is
                    // instead rewritten in place.
                    if (SelectedScheme == null || string.IsNullOrWhiteSpace(SelectedScheme.SchemeName))
                    {
                        //输入方案名称
                        var schemeName = new SchemeName();
                        schemeName.Owner = PluginSettings.SchemeEditorWindow;
                        schemeName.ShowDialog();
                        // Closing the name dialog without confirming leaves DialogResult false or
                        // null, and nothing is saved.
                        if (schemeName.DialogResult.HasValue)
                        {
                            //成功输入方案名称
                            if (schemeName.DialogResult.Value)
                            {
                                var name = schemeName.txtName.Text;
                                if (string.IsNullOrWhiteSpace(name))
                                {
                                    MessageBoxHelper.ShowMessage(PluginSettings.SchemeEditorWindow, "方案名称不可为空!", null, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                                    return;
                                }

                                //判断是否已存在相同名称的方案
                                if (Schemes.Any(m => m != null && !string.IsNullOrWhiteSpace(m.SchemeName) && m.SchemeName.Equals(name, StringComparison.OrdinalIgnoreCase)))
                                {
                                    // Names are compared ignoring case, so "Plan" is rejected when
                                    // "PLAN" already exists. Entries with blank or null names are
                                    // skipped by the check.
                                    MessageBoxHelper.ShowMessage(PluginSettings.SchemeEditorWindow, "方案名称已存在，请修改!", null, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                                    return;
                                }

                                //保存方案
                                var scheme = new CoordTransViewModel
                                {
                                    SchemeName = name,
                                    CoordTransParamType = SelectedScheme.CoordTransParamType,
                                    FourParameter = SelectedScheme.FourParameter,
                                    SevenParameter = SelectedScheme.SevenParameter,
                                    SamePoints = SelectedScheme.SamePoints,
                                    SourceProjectInfo = SelectedScheme.SourceProjectInfo,
                                    TargetProjectInfo = SelectedScheme.TargetProjectInfo,
                                    IsSwitchXY = SelectedScheme.IsSwitchXY
                                };

                                // The new scheme takes the current editor values under the typed
                                // name and is appended as one JSON string to the settings
                                // collection. That collection is created first when no scheme has
                                // been stored yet.
                                var v = JsonConvert.SerializeObject(scheme);
                                if (Settings.Default.Schemes == null)
                                {
                                    Settings.Default.Schemes = new System.Collections.Specialized.StringCollection();
                                }
                                Settings.Default.Schemes.Add(v);
                                Settings.Default.Save();
                                // Reloading selects the blank entry again and clears the inputs.
                                // The new scheme is then found by name and selected, so editing
                                // continues on it.
                                LoadSchemeFromSetting();
                                var i = Schemes.FirstOrDefault(m => m != null && !string.IsNullOrWhiteSpace(m.SchemeName) && m.SchemeName.Equals(name, StringComparison.OrdinalIgnoreCase));
                                if(i!=null)
                                    SelectedScheme = i;
                                MessageBoxHelper.ShowMessage(PluginSettings.SchemeEditorWindow, "方案已保存!", null, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                                return;
                            }
                        }
                    }
                    else
                    {
                        //直接保存为当前方案
                        SaveSchemeSettings();
                        // A named scheme is already an element of Schemes, so SaveSchemeSettings,
                        // which rewrites every named entry, stores its edits without reloading the
                        // list.
                        MessageBoxHelper.ShowMessage(PluginSettings.SchemeEditorWindow, "方案已保存!", null, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    }
                });
            }
        }

        /// <summary>
        /// 删除方案
        /// </summary>
        public ICommand DeleteSchemeCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Nothing happens without a selection. The blank entry has no name, so the
                    // lookup below finds nothing for it and it is never removed.
                    if (SelectedScheme == null)
                        return;
                    
                    // The confirmation uses a Windows Forms message box, and any answer other than
                    // OK cancels the deletion.
                    if (System.Windows.Forms.MessageBox.Show("是否删除当前选择的方案?", "提示", System.Windows.Forms.MessageBoxButtons.OKCancel)
                        != System.Windows.Forms.DialogResult.OK)
                        return;

                    // The scheme to remove is found again by case-insensitive name rather than by
                    // reference, so the first entry whose name matches is the one removed.
                    var scheme = Schemes.FirstOrDefault(a => a != null && !string.IsNullOrWhiteSpace(a.SchemeName) && a.SchemeName.Equals(SelectedScheme.SchemeName, StringComparison.OrdinalIgnoreCase));
                    if (scheme != null)
                    {
                        Schemes.Remove(scheme);
                        // Settings are rewritten from the remaining named schemes and the list is
                        // reloaded, which leaves the blank entry selected.
                        SaveSchemeSettings();
                        LoadSchemeFromSetting();
                    }
                });
            }
        }

        /// <summary>
        /// 加载配置文件中的转换方案
        /// </summary>
        private void LoadSchemeFromSetting()
        {
            // Builds a fresh collection each time. Index 0 is a blank CoordTransViewModel with no
            // name, followed by one deserialized scheme per stored JSON string in settings order.
            // With two stored strings, the list holds three entries.
            Schemes = new ObservableCollection<CoordTransViewModel>();
            Schemes.Add(new CoordTransViewModel());
            if(Settings.Default.Schemes != null)
            {
                foreach (var v in Settings.Default.Schemes)
                {
                    CoordTransViewModel scheme = JsonConvert.DeserializeObject<CoordTransViewModel>(v);
                    Schemes.Add(scheme);
                }
            }
            // Index 0 is the blank entry, and selecting it through the setter also clears the six
            // input coordinates.
            SelectedScheme = Schemes[0];
        }

        /// <summary>
        /// 保存方案到配置文件
        /// </summary>
        private void SaveSchemeSettings()
        {
            // Replaces the stored collection as a whole, so settings end up holding exactly the
            // named entries of Schemes, in list order.
            Settings.Default.Schemes = new System.Collections.Specialized.StringCollection();
            foreach (var scheme in Schemes)
            {
                // Entries without a name, such as the blank entry at index 0, are skipped and
                // never stored.
                if (scheme == null || string.IsNullOrWhiteSpace(scheme.SchemeName))
                    continue;
                var v = JsonConvert.SerializeObject(scheme);
                Settings.Default.Schemes.Add(v);
            }
            Settings.Default.Save();
        }

        /// <summary>
        /// 更新ui中显示序号
        /// </summary>
        private void UpdateUINo()
        {
            // Renumbers points 1 to n by list position. After removing the second of three points,
            // the remaining two become 1 and 2.
            for (var j = 0; j < SelectedScheme.SamePoints.Count; j++)
            {
                SelectedScheme.SamePoints[j].PointNumber = j + 1;
            }
        }

        /// <summary>
        /// 验证同名点数据是否有效
        /// </summary>
        /// <returns>是否有效</returns>
        private bool ValidateSamePoint()
        {
            // Checks X and Y of both source and target, in this order, and shows only the first
            // missing one. Heights may stay empty; Add and Update then use 0.
            if (!SamePointX1.HasValue)
            {
                MessageBoxHelper.ShowMessage(PluginSettings.SchemeEditorWindow, "请录入源同名点X1大小!", null, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return false;
            }

            if (!SamePointY1.HasValue)
            {
                MessageBoxHelper.ShowMessage(PluginSettings.SchemeEditorWindow, "请录入源同名点Y1大小!", null, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return false;
            }

            if (!SamePointX2.HasValue)
            {
                MessageBoxHelper.ShowMessage(PluginSettings.SchemeEditorWindow, "请录入目标同名点X2大小!", null, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return false;
            }

            if (!SamePointY2.HasValue)
            {
                MessageBoxHelper.ShowMessage(PluginSettings.SchemeEditorWindow, "请录入目标同名点Y2大小!", null, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 清空同名点数据
        /// </summary>
        private void ClearSamePointCoord()
        {
            // Setting each property rather than the field raises change notifications, so the
            // bound input boxes empty.
            SamePointX1 = null;
            SamePointY1 = null;
            SamePointH1 = null;
            SamePointX2 = null;
            SamePointY2 = null;
            SamePointH2 = null;
        }

        private void ReadSamePoints()
        {
            // Reads a text file with one point per line in the form X1,Y1,H1:X2,Y2,H2. Invariant
            // culture means the decimal separator is a dot. For example,
            // "100.5,200.25,10:101,201,11" gives X1 100.5 and H2 11.
            var openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "转换控制参数文件|*.txt";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // The point list is replaced before reading, so the points held before are
                    // dropped even if the file later fails to parse.
                    SelectedScheme.SamePoints = new ObservableCollection<SamePointItem>();
                    using (StreamReader streamReader = new StreamReader(openFileDialog.FileName))
                    {
                        string text;
                        while ((text = streamReader.ReadLine()) != null)
                        {
                            // Each side must carry three comma-separated numbers, including
                            // height. A line without a colon or with fewer values throws an index
                            // error, which the catch below reports the same way as a number that
                            // fails to parse.
                            string[] pair = text.Split(new char[]{':'});
                            string[] sourceValues = pair[0].Split(new char[]{','});
                            string[] targetValues = pair[1].Split(new char[]{','});
                            SamePointItem o = new SamePointItem
                            {
                                PointNumber = (SelectedScheme.SamePoints.Count + 1),
                                X1 = double.Parse(sourceValues[0], CultureInfo.InvariantCulture),
                                Y1 = double.Parse(sourceValues[1], CultureInfo.InvariantCulture),
                                H1 = double.Parse(sourceValues[2], CultureInfo.InvariantCulture),
                                X2 = double.Parse(targetValues[0], CultureInfo.InvariantCulture),
                                Y2 = double.Parse(targetValues[1], CultureInfo.InvariantCulture),
                                H2 = double.Parse(targetValues[2], CultureInfo.InvariantCulture)
                            };
                            // Point numbers follow read order and start at 1.
                            SelectedScheme.SamePoints.Add(o);
                        }
                        streamReader.Close();
                        return;
                    }
                }
                catch
                {
                    // Any exception stops reading. Points parsed from earlier lines remain in the
                    // new list.
                    MessageBoxHelper.ShowMessage(PluginSettings.SchemeEditorWindow, "源点文件格式不正确!", null, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }
            }
        }

        private void WriteSamePoints()
        {
            // Writes every point of the selected scheme in the same X1,Y1,H1:X2,Y2,H2 form that
            // ReadSamePoints accepts, using invariant culture. StreamWriter overwrites an existing
            // file at the chosen path.
            var saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Filter = "转换控制参数文件|*.txt";
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                using (StreamWriter streamWriter = new StreamWriter(saveFileDialog.FileName))
                {
                    foreach (var v in SelectedScheme.SamePoints)
                    {
                        streamWriter.WriteLine(v.X1.ToString(CultureInfo.InvariantCulture) + ',' + v.Y1.ToString(CultureInfo.InvariantCulture) + ',' + v.H1.ToString(CultureInfo.InvariantCulture) + ':' + v.X2.ToString(CultureInfo.InvariantCulture) + ',' + v.Y2.ToString(CultureInfo.InvariantCulture) + ',' + v.H2.ToString(CultureInfo.InvariantCulture));
                    }
                    streamWriter.Close();
                    return;
                }
            }
        }

        private void SwitchSamePoint()
        {
            // Swaps X and Y in place for both the source and target of every point, so running it
            // twice restores the original values. PointNumber and heights stay unchanged.
            if (SelectedScheme != null && SelectedScheme.SamePoints != null)
            {
                foreach (SamePointItem v in SelectedScheme.SamePoints)
                {
                    double x = v.X1;
                    v.X1 = v.Y1;
                    v.Y1 = x;
                    x = v.X2;
                    v.X2 = v.Y2;
                    v.Y2 = x;
                }
            }
        }

        private void Add()
        {
            if (ValidateSamePoint())
            {
                // Empty heights become 0 before the duplicate check, so an empty H1 matches a
                // stored point whose H1 is 0.
                double h1 = (SamePointH1.HasValue ? SamePointH1.Value : 0);
                double h2 = (SamePointH2.HasValue ? SamePointH2.Value : 0);
                foreach (SamePointItem v in SelectedScheme.SamePoints)
                {
                    // A point counts as a duplicate only when all six values are exactly equal. A
                    // difference in any single value allows the add.
                    if (v.X1 == this.SamePointX1.Value && v.Y1 == this.SamePointY1.Value && v.H1 == h1 && v.X2 == this.SamePointX2.Value && v.Y2 == this.SamePointY2.Value && v.H2 == h2)
                    {
                        MessageBoxHelper.ShowMessage(PluginSettings.SchemeEditorWindow, "相同坐标点已存在，不可重复添加!", null, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                        return;
                    }
                }
                // The new point is numbered one past the current count, which keeps the numbers
                // sequential because Delete renumbers through UpdateUINo.
                var o = new SamePointItem
                {
                    PointNumber = (SelectedScheme.SamePoints.Count + 1),
                    X1 = SamePointX1.Value,
                    Y1 = SamePointY1.Value,
                    H1 = h1,
                    X2 = SamePointX2.Value,
                    Y2 = SamePointY2.Value,
                    H2 = h2
                };
                SelectedScheme.SamePoints.Add(o);
                // Inputs are cleared only after a successful add. A rejected duplicate keeps them
                // so they can be corrected.
                ClearSamePointCoord();
            }
        }

        private void Update()
        {
            // Needs a selected point and valid inputs. The point is changed in place and keeps its
            // PointNumber and position; no duplicate check is made here.
            if (SelectedSamePoint != null&&ValidateSamePoint())
            {
                SelectedSamePoint.X1 = (SamePointX1.Value);
                SelectedSamePoint.Y1 = (SamePointY1.Value);
                SelectedSamePoint.H1 = (SamePointH1.HasValue ? SamePointH1.Value : 0);
                SelectedSamePoint.X2 = (SamePointX2.Value);
                SelectedSamePoint.Y2 = (SamePointY2.Value);
                SelectedSamePoint.H2 = (SamePointH2.HasValue ? SamePointH2.Value : 0);
            }
        }

        private void Delete()
        {
            if (SelectedSamePoint != null)
            {
                // After removal, the remaining points are renumbered from 1 and the six input
                // fields are cleared.
                SelectedScheme.SamePoints.Remove(SelectedSamePoint);
                UpdateUINo();
                ClearSamePointCoord();
            }
        }
    }
}
