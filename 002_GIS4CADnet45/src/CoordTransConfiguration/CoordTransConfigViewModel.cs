/*
 * View model for a dialog that picks a source and a target coordinate system, a layer and a
 * transformation scheme, and turns them into a CoordTrans. LoadedCommand fills the source list and
 * layer list; when a CoordTrans was passed to the constructor, it also preselects both systems and
 * opens the scheme editor. Choosing a source runs CreateRefreshTargetsCommand, which rebuilds the
 * target list and drops the chosen scheme. Choosing a target runs CreateResetProjectCommand.
 * CoordTransConfigCommand stores the scheme the user accepts in the editor, and the CoordTrans
 * property combines the selections and that scheme. UpdateCoordTransConfigVisibility decides
 * whether the parameter entry is shown.
 */
using CadLayers;
using CoordSchemeEditor;
using CoordTransforms;
using GalaSoft.MvvmLight.Command;
using GISSaaS.Coord;
using GisClientUtilities;
using Host;
using PreviewWindows;
using SimpleMvvmToolkit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace CoordTransConfiguration
{
    /// <summary>
    /// 转换坐标参数选择窗口的viewmodel
    /// </summary>
    internal class CoordTransConfigViewModel : ViewModelBase<CoordTransConfigViewModel>
    {
        /// <summary>
        /// Transform given to the constructor; it is read only in LoadedCommand to preselect the
        /// source and target systems, and null means the dialog starts with nothing selected.
        /// </summary>
        GISSaaS.Coord.CoordTrans coordTrans;

        /// <summary>
        /// 选中的坐标转换参数方案
        /// </summary>
        private CoordTransViewModel selectedScheme;

        /// <summary>
        /// The argument is optional, so the dialog can be opened with no existing transform.
        /// </summary>
        public CoordTransConfigViewModel(GISSaaS.Coord.CoordTrans coordTrans = null)
        {
            this.coordTrans = coordTrans;
        }

        /// <summary>
        /// Key is the CoordinateSystemName member name, which sourceSystem and targetSystem parse
        /// back with Enum.Parse; Value is the display text.
        /// </summary>
        private Dictionary<string, string> sourceCSs;
        /// <summary>
        /// 源坐标系集合
        /// </summary>
        public Dictionary<string, string> SourceCSs
        {
            get { return sourceCSs; }
            set
            {
                sourceCSs = value;
                //数据绑定
                NotifyPropertyChanged(m => m.SourceCSs);
            }
        }

        /// <summary>
        /// Null means no source is selected, and sourceSystem then reports
        /// CoordinateSystemName.None.
        /// </summary>
        private KeyValuePair<string, string>? sourceCS;
        /// <summary>
        /// 选中的源坐标系
        /// </summary>
        public KeyValuePair<string, string>? SourceCS
        {
            get { return sourceCS; }
            set
            {
                sourceCS = value;
                //数据绑定
                NotifyPropertyChanged(m => m.SourceCS);
            }
        }

        /// <summary>
        /// Always a filtered copy of SourceCSs, produced by CreateRefreshTargetsCommand for the
        /// current source.
        /// </summary>
        private Dictionary<string, string> targetCSs;
        /// <summary>
        /// 目标坐标系集合
        /// </summary>
        public Dictionary<string, string> TargetCSs
        {
            get { return targetCSs; }
            set
            {
                targetCSs = value;
                //数据绑定
                NotifyPropertyChanged(m => m.TargetCSs);
            }
        }

        private KeyValuePair<string, string>? targetCS;
        /// <summary>
        /// 选中的目标坐标系
        /// </summary>
        public KeyValuePair<string, string>? TargetCS
        {
            get { return targetCS; }
            set
            {
                targetCS = value;
                //数据绑定
                NotifyPropertyChanged(m => m.TargetCS);
            }
        }

        /// <summary>
        /// Starts collapsed and is recomputed by UpdateCoordTransConfigVisibility whenever the
        /// source or target changes.
        /// </summary>
        private Visibility _isCoordTransConfigVisibility = Visibility.Collapsed;
        /// <summary>
        /// 坐标转换参数统一输入是否可用
        /// </summary>
        public Visibility IsCoordTransConfigVisibility
        {
            get { return _isCoordTransConfigVisibility; }
            set
            {
                _isCoordTransConfigVisibility = value;
                NotifyPropertyChanged(m => m.IsCoordTransConfigVisibility);
            }
        }

        /// <summary>
        /// 内部源坐标系
        /// </summary>
        CoordinateSystemName sourceSystem
        {
            get
            {
                // Without a selection this returns None instead of parsing; the keys that are
                // parsed come from GetDictCSs, so they are enum member names.
                if (SourceCS == null)
                    return CoordinateSystemName.None;
                return (CoordinateSystemName)Enum.Parse(typeof(CoordinateSystemName), SourceCS.Value.Key);
            }
        }

        /// <summary>
        /// 内部目标坐标系
        /// </summary>
        CoordinateSystemName targetSystem
        {
            get
            {
                // Same rule as sourceSystem, applied to the target selection.
                if (TargetCS == null)
                    return CoordinateSystemName.None;
                return (CoordinateSystemName)Enum.Parse(typeof(CoordinateSystemName), TargetCS.Value.Key);
            }
        }

        /// <summary>
        /// 获取坐标系集合
        /// </summary>
        private Dictionary<string, string> GetDictCSs()
        {
            Dictionary<string, string> dictNames = new Dictionary<string, string>();
            // Builds the list from every CoordinateSystemName member name, so each key can be
            // parsed back into the enum.
            foreach (var item in ClientHelpers.GetEnumNames<CoordinateSystemName>())
            {
                // Names containing any of these three substrings never appear in either list.
                if (item.Contains("国家") || item.Contains("兰伯特") || item.Contains("天地图"))
                    continue;
                // Enum member names are unique, so Add cannot hit a duplicate key here.
                dictNames.Add(item, CoordTrans.GetCoordinateSystemTypeText(item));
            }

            return dictNames;
        }

        /// <summary>
        /// Filled in LoadedCommand from the working database, with the all-layers entry inserted at
        /// index 0.
        /// </summary>
        private ObservableCollection<string> layerNames;
        /// <summary>
        /// 图层集合
        /// </summary>
        public ObservableCollection<string> LayerNames
        {
            get { return layerNames; }
            set
            {
                layerNames = value;
                NotifyPropertyChanged(x => x.LayerNames);
            }
        }

        private string layerName;
        /// <summary>
        /// 选中的图层
        /// </summary>
        public string LayerName
        {
            get { return layerName; }
            set
            {
                layerName = value;
                NotifyPropertyChanged(x => x.LayerName);
            }
        }

        /// <summary>
        /// Bound flag that is only stored and raised here; it is not read anywhere in this class.
        /// </summary>
        private bool isOnlyTransSelected;
        /// <summary>
        /// 是否仅转换选中项
        /// </summary>
        public bool IsOnlyTransSelected
        {
            get { return isOnlyTransSelected; }
            set
            {
                isOnlyTransSelected = value;
                NotifyPropertyChanged(x => x.IsOnlyTransSelected);
            }
        }

        /// <summary>
        /// Set to true by OKCommand and to false by CancelCommand; it stays null until one of them
        /// runs.
        /// </summary>
        private bool? dialogResult;
        /// <summary>
        /// 窗口返回结果
        /// </summary>
        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                dialogResult = value;
                NotifyPropertyChanged(x => x.DialogResult);
            }
        }

        /// <summary>
        /// 坐标转换对象
        /// </summary>
        public CoordTrans CoordTrans
        {
            // Builds a new object on every read from the current selections and selectedScheme,
            // and yields null when either system is missing or None.
            get { return CreateCoordTrans(this.SourceCS, this.TargetCS, selectedScheme); }
        }

        /// <summary>
        /// 初始化坐标转换对象
        /// </summary>
        /// <returns></returns>
        internal CoordTrans CreateCoordTrans(KeyValuePair<string, string>? SourceCS, KeyValuePair<string, string>? TargetCS, CoordTransViewModel coordTransSystemScheme)
        {
            // Stays null unless a branch below builds it, and that null drives the plain
            // two-system fallback at the end.
            CoordTrans coordTrans = null;
            if (SourceCS != null && TargetCS != null)
            {
                // The parameters shadow the properties of the same names, so these parse the
                // values passed in rather than the dialog's selections.
                CoordinateSystemName sourceSystem = (CoordinateSystemName)Enum.Parse(typeof(CoordinateSystemName), SourceCS.Value.Key);
                CoordinateSystemName targetSystem = (CoordinateSystemName)Enum.Parse(typeof(CoordinateSystemName), TargetCS.Value.Key);
                if (sourceSystem != CoordinateSystemName.None && targetSystem != CoordinateSystemName.None)
                {
                    // selectedScheme is set only by accepting the scheme editor and is cleared
                    // whenever the source list is refreshed.
                    if (coordTransSystemScheme != null)
                    {
                        // If the scheme has no SourceProjectInfo, nothing is built here, so its
                        // parameter type and same-point pairs are ignored and the plain
                        // constructor is used instead.
                        if (coordTransSystemScheme.SourceProjectInfo != null)
                        {
                            // With both projection infos, each side gets its own zone width and
                            // meridian; without TargetProjectInfo, only the source's values are
                            // passed. CreateResetProjectCommand clears TargetProjectInfo to force
                            // that second path.
                            if (coordTransSystemScheme.TargetProjectInfo != null)
                                coordTrans = new CoordTrans(sourceSystem, coordTransSystemScheme.SourceProjectInfo.ZoneWide, coordTransSystemScheme.SourceProjectInfo.Meridian,
                                    targetSystem, coordTransSystemScheme.TargetProjectInfo.ZoneWide, coordTransSystemScheme.TargetProjectInfo.Meridian,
                                    coordTransSystemScheme.SourceProjectInfo.IsContianProjNO, coordTransSystemScheme.TargetProjectInfo.IsContianProjNO,
                                    coordTransSystemScheme.IsSwitchXY);
                            else
                                coordTrans = new CoordTrans(sourceSystem, coordTransSystemScheme.SourceProjectInfo.ZoneWide, coordTransSystemScheme.SourceProjectInfo.Meridian, targetSystem,
                                   coordTransSystemScheme.SourceProjectInfo.IsContianProjNO, coordTransSystemScheme.IsSwitchXY);
                        }
                        if (coordTrans != null)
                        {
                            coordTrans.CoordTransParamType = coordTransSystemScheme.CoordTransParamType;
                            // A parameter set is assigned only when it matches the chosen type and
                            // is not IsNull; otherwise CoordTransParam keeps whatever the
                            // constructor gave it.
                            if (coordTrans.CoordTransParamType == CoordTransParamType.四参数 && !coordTransSystemScheme.FourParameter.IsNull())
                                coordTrans.CoordTransParam = coordTransSystemScheme.FourParameter;
                            else if (coordTrans.CoordTransParamType == CoordTransParamType.七参数 && !coordTransSystemScheme.SevenParameter.IsNull())
                                coordTrans.CoordTransParam = coordTransSystemScheme.SevenParameter;

                            // Same-point pairs are copied whenever a scheme-based transform was
                            // built, whatever the parameter type.
                            coordTrans.SamePoints = coordTransSystemScheme.GetSamePointPairs();
                        }
                    }
                    // Reached when no scheme is selected or the scheme lacked SourceProjectInfo;
                    // it yields a transform with no zone, meridian or parameter settings.
                    if (coordTrans == null)
                        coordTrans = new CoordTrans(sourceSystem, targetSystem);
                }
            }
            return coordTrans;
        }

        /// <summary>
        /// 页面加载命令
        /// </summary>
        public ICommand LoadedCommand
        {
            get
            {
                // The getter returns a new RelayCommand on every read.
                return new RelayCommand(() =>
                {
                    //获取坐标系集合
                    SourceCSs = GetDictCSs();
                    // The order matters here. The target list exists only after the refresh runs,
                    // so TargetCS can only be matched afterwards. The refresh also clears
                    // selectedScheme, so the editor opened last starts without a scheme.
                    if (coordTrans != null)
                    {
                        //源坐标系
                        SourceCS = SourceCSs.FirstOrDefault(m => m.Key == coordTrans.FromCoordinateSystem.CoordinateSystemName.ToString());
                        //源坐标系改变
                        this.CreateRefreshTargetsCommand().Execute(null);
                        //目标坐标系
                        TargetCS = TargetCSs.FirstOrDefault(m => m.Key == coordTrans.ToCoordinateSystem.CoordinateSystemName.ToString());
                        //坐标变换参数按钮处理
                        this.CoordTransConfigCommand.Execute(null);
                    }
                    //获取有效图层
                    LayerNames = new ObservableCollection<string>(LayerCommands.GetLayerNames(PluginSettings.GetWorkingDatabase(), true, true));
                    // The all-layers entry goes first and is selected by default.
                    LayerNames.Insert(0, PluginSettings.AllLayersName);
                    LayerName = LayerNames[0];
                });
            }
        }

        /// <summary>
        /// 确认命令
        /// </summary>
        public ICommand OKCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Only records the result, with no check that both systems are selected.
                    this.DialogResult = true;
                });
            }
        }

        /// <summary>
        /// 取消命令
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    this.DialogResult = false;
                });
            }
        }

        /// <summary>
        /// 源坐标系选择命令
        /// </summary>
        public ICommand CreateRefreshTargetsCommand()
        {
            // Runs when the source changes; the chosen scheme belongs to the old source, so it is
            // dropped before the targets are rebuilt.
            return new RelayCommand(() =>
            {
                this.selectedScheme = null;
                Dictionary<string, string> tempTargetCSs = new Dictionary<string, string>();
                if (SourceCS != null)
                {
                    // A null source or None leaves tempTargetCSs empty, so the target list is
                    // emptied.
                    if (SourceCS.Value.Key != CoordinateSystemName.None.ToString())
                    {
                        // Every source entry is a target candidate, including the source itself,
                        // unless a rule below skips it. For example, source Beijing54Geographic
                        // keeps only CGCS2000GaoSiZone3Degree, and source XiAn80Geographic keeps
                        // only Geographic.
                        foreach (var item in SourceCSs)
                        {
                            //源坐标系不是地理坐标系时，排除西安80地理坐标系
                            if (sourceSystem != CoordinateSystemName.Geographic)
                            {
                                if (item.Key == CoordinateSystemName.XiAn80Geographic.ToString())
                                    continue;
                            }
                            //源坐标系是西安80地理坐标系时，目标坐标系只能是地理坐标系
                            if (sourceSystem == CoordinateSystemName.XiAn80Geographic)
                            {
                                if (item.Key != CoordinateSystemName.Geographic.ToString())
                                    continue;
                            }

                            //源坐标系是北京54地理坐标系时，目标坐标系只能是CGCS2000高斯3度带坐标系
                            if (sourceSystem == CoordinateSystemName.Beijing54Geographic)
                            {
                                if (item.Key != CoordinateSystemName.CGCS2000GaoSiZone3Degree.ToString())
                                    continue;
                            }

                            //如果源坐标系是投影坐标系，则目标坐标系不能是北京54地理坐标系
                            if (CoordTrans.IsProjectedCoordinateSystem(sourceSystem))
                            {
                                if (item.Key == CoordinateSystemName.Beijing54Geographic.ToString())
                                    continue;
                            }

                            // Reached only after every applicable rule above has passed the item.
                            tempTargetCSs.Add(item.Key, item.Value);
                        }
                        // Uses whatever TargetCS is still selected at this point, because the
                        // target selection is not cleared when the list is rebuilt.
                        UpdateCoordTransConfigVisibility();
                    }
                }
                // Assigned even when empty, so clearing the source also empties the target list.
                TargetCSs = tempTargetCSs;
            });
        }

        /// <summary>
        /// The rules are checked in order and the first match wins. A missing or None system
        /// collapses the entry. A pair where both systems are in the CGCS2000/Beijing54/Geographic
        /// group also collapses it. A pair where both are Geographic or XiAn80Geographic collapses
        /// it too. An identical pair shows it only when the system is projected, and any other pair
        /// shows it.
        /// </summary>
        private void UpdateCoordTransConfigVisibility()
        {
            if (SourceCS == null || sourceSystem == CoordinateSystemName.None || TargetCS == null || targetSystem == CoordinateSystemName.None)
            {
                IsCoordTransConfigVisibility = Visibility.Collapsed;
                return;
            }

            //源坐标系和目标坐标系都属于此组时，不需要配置参数
            if (sourceSystem == CoordinateSystemName.CGCS2000GaoSiZone3Degree ||
                sourceSystem == CoordinateSystemName.CGCS2000GaoSiZone1Point5Degree ||
                sourceSystem == CoordinateSystemName.BeiJing54GaoSiZone3Degree ||
                sourceSystem == CoordinateSystemName.Geographic ||
                sourceSystem == CoordinateSystemName.Beijing54Geographic)
            {
                // Example: source Geographic with target CGCS2000GaoSiZone3Degree collapses here,
                // and the later rules are never reached.
                if (targetSystem == CoordinateSystemName.CGCS2000GaoSiZone3Degree ||
                    targetSystem == CoordinateSystemName.CGCS2000GaoSiZone1Point5Degree ||
                    targetSystem == CoordinateSystemName.BeiJing54GaoSiZone3Degree ||
                    targetSystem == CoordinateSystemName.Geographic ||
                    targetSystem == CoordinateSystemName.Beijing54Geographic)
                {
                    IsCoordTransConfigVisibility = Visibility.Collapsed;
                    return;
                }
            }

            //如果源和目的坐标系都是地理坐标系，则不能配置参数
            if (sourceSystem == CoordinateSystemName.Geographic || sourceSystem == CoordinateSystemName.XiAn80Geographic)
            {
                // Example: source XiAn80Geographic with target Geographic collapses here, because
                // XiAn80Geographic is not part of the previous group.
                if (targetSystem == CoordinateSystemName.Geographic || targetSystem == CoordinateSystemName.XiAn80Geographic)
                {
                    IsCoordTransConfigVisibility = Visibility.Collapsed;
                    return;
                }
            }

            //相同坐标系之间，仅投影坐标系要配置坐标变换参数
            if (sourceSystem == targetSystem)
                IsCoordTransConfigVisibility = CoordTrans.IsProjectedCoordinateSystem(sourceSystem) ? Visibility.Visible : Visibility.Collapsed;
            else
                IsCoordTransConfigVisibility = Visibility.Visible;
        }

        /// <summary>
        /// 目标坐标系选择命令
        /// </summary>
        public ICommand CreateResetProjectCommand()
        {
            // Runs when the target changes; the scheme is kept, but its target projection no
            // longer fits the new target.
            return new RelayCommand(() =>
            {
                // Clearing TargetProjectInfo makes CreateCoordTrans use the constructor that takes
                // only the source zone and meridian.
                if (selectedScheme != null)
                    selectedScheme.TargetProjectInfo = null;
                UpdateCoordTransConfigVisibility();
            });
        }

        /// <summary>
        /// 坐标转换参数统一输入命令
        /// </summary>
        public ICommand CoordTransConfigCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Opens the editor modally, owned by the main transform window, and seeds it
                    // with the current systems and scheme.
                    PreviewWindow editorWindow = new PreviewWindow();
                    editorWindow.Owner = PluginSettings.CoordTransWindow;
                    SchemeEditorViewModel viewModel = new SchemeEditorViewModel(this.sourceSystem, this.targetSystem, selectedScheme);
                    editorWindow.DataContext = viewModel;
                    editorWindow.ShowDialog();
                    if (viewModel != null)
                    {
                        if (viewModel.DialogResult.HasValue)
                        {
                            if (viewModel.DialogResult.Value)
                            {
                                // The stored scheme changes only when the editor returns true;
                                // cancelling or closing keeps the previous one.
                                selectedScheme = viewModel.SelectedScheme;
                            }
                        }
                    }
                });
            }
        }
    }
}
