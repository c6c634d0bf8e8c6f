/*
 * Backs a settings dialog whose properties read and write Settings.Default directly, so each edit
 * changes the in-memory settings at once and raises a change notification. Only the OK command
 * calls Settings.Default.Save to persist those values; both OK and Cancel set DialogResult, true
 * or false, which starts as null.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GIS4CAD;
using SimpleMvvmToolkit;
using ViewModelCommands;

internal class SettingsViewModel : ViewModelBase<SettingsViewModel>
{
    //------------------------------------------
    //Import Settings
    //------------------------------------------
    public string ElevationFieldName
    {
        get => Settings.Default.ElevationFieldName;
        set
        {
            Settings.Default.ElevationFieldName = value;
            NotifyPropertyChanged(vm => vm.ElevationFieldName);
        }
    }

    public bool IsClosedPolylineAsPolygon
    {
        get => Settings.Default.IsClosedPolylineAsPolygon;
        set
        {
            Settings.Default.IsClosedPolylineAsPolygon = value;
            NotifyPropertyChanged(vm => vm.IsClosedPolylineAsPolygon);
        }
    }

    public bool IsCreateWhenImportPolygon
    {
        get => Settings.Default.IsCreateWhenImportPolygon;
        set
        {
            Settings.Default.IsCreateWhenImportPolygon = value;
            NotifyPropertyChanged(vm => vm.IsCreateWhenImportPolygon);
        }
    }

    /// <summary>
    /// Stored inverted: setting ExplodeInserts to true writes ReadInsertAsPoint = false, and
    /// reading it returns the negation of ReadInsertAsPoint.
    /// </summary>
    public bool ExplodeInserts
    {
        get => !Settings.Default.ReadInsertAsPoint;
        set
        {
            Settings.Default.ReadInsertAsPoint = !value;
            NotifyPropertyChanged(vm => vm.ExplodeInserts);
        }
    }

    public bool WritePointAsText
    {
        get => Settings.Default.WritePointAsText;
        set
        {
            Settings.Default.WritePointAsText = value;
            NotifyPropertyChanged(vm => vm.WritePointAsText);
        }
    }

    public string TextStringFieldName
    {
        get => Settings.Default.TextStringFieldName;
        set
        {
            Settings.Default.TextStringFieldName = value;
            NotifyPropertyChanged(vm => vm.TextStringFieldName);
        }
    }


    private bool? _dialogResult;
    public bool? DialogResult
    {
        get => _dialogResult;
        set
        {
            _dialogResult = value;
            NotifyPropertyChanged(vm => vm.DialogResult);
        }
    }

    /// <summary>
    /// The bound action is empty, so running this command does nothing.
    /// </summary>
    public ICommand LoadedCommand => new ActionCommand(() => { });

    public ICommand OKCommand => new RelayCommand(OK);
    public ICommand CancelCommand => new RelayCommand(Cancel);

    private void OK()
    {
        // Persists whatever the properties above wrote into Settings.Default; the Cancel path
        // never calls Save.
        Settings.Default.Save();
        DialogResult = true;
    }

    private void Cancel()
    {
        DialogResult = false;
    }
}
