/*
 * Backs a layer-selection dialog: the constructor turns a list of layer names into checkable
 * items, sorted and all checked. A master IsChecked flag copies its value onto every item, both
 * when it is set and when the select-all command runs. The Set methods store a numeric parameter
 * (tolerance, minimum area or length, distance) and set the matching grid height to 38. OK and
 * Cancel only set DialogResult, which stays null until one of them runs.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CheckableItems;
using GalaSoft.MvvmLight.Command;
using SimpleMvvmToolkit;

internal class LayerSelectionViewModel : ViewModelBase<LayerSelectionViewModel>
{
    public LayerSelectionViewModel(List<string> layerNames)
    {
        // The field is set directly, so no change notification is raised and no item loop runs
        // during construction; the items below also start checked, so they match the master flag.
        _isChecked = true;
        // If layerNames is null, Layers stays null, which is why the IsChecked setter and the
        // select-all command both check Layers for null.
        if (layerNames != null)
        {
            // List.Sort sorts in place, so the caller's own list is reordered as well.
            layerNames.Sort();
            Layers = new ObservableCollection<CheckableItem>();
            foreach (var layerName in layerNames)
            {
                Layers.Add(new CheckableItem { IsChecked = true,Name = layerName});
            }
        }
    }

    private ObservableCollection<CheckableItem> _Layers;
    public ObservableCollection<CheckableItem> Layers
    {
        get => _Layers;
        set
        {
            _Layers = value;
            NotifyPropertyChanged(vm => vm.Layers);
        }
    }

    private bool _isChecked;
    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            _isChecked = value;
            NotifyPropertyChanged(vm => vm.IsChecked);
            // Every item is overwritten: if 2 of 5 layers are checked and the master flag is set
            // to false, all 5 end up unchecked.
            if (Layers != null)
            {
                foreach (var item in Layers)
                {
                    item.IsChecked = this.IsChecked;
                }
            }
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
    /// The three grid heights start at 0 and change only through the Set methods, each of which
    /// writes 38.
    /// </summary>
    private double _ToleranceGridHeight;
    public double ToleranceGridHeight
    {
        get => _ToleranceGridHeight;
        set
        {
            _ToleranceGridHeight = value;
            NotifyPropertyChanged(vm => vm.ToleranceGridHeight);
        }
    }
    private double _AreaLengthGridHeight;
    public double AreaLengthGridHeight
    {
        get => _AreaLengthGridHeight;
        set
        {
            _AreaLengthGridHeight = value;
            NotifyPropertyChanged(vm => vm.AreaLengthGridHeight);
        }
    }

    private double _DistanceGridHeight;
    public double DistanceGridHeight
    {
        get => _DistanceGridHeight;
        set
        {
            _DistanceGridHeight = value;
            NotifyPropertyChanged(vm => vm.DistanceGridHeight);
        }
    }

    private double _Tolerance;
    public double Tolerance
    {
        get => _Tolerance;
        set
        {
            _Tolerance = value;
            NotifyPropertyChanged(vm => vm.Tolerance);
        }
    }

    private double _MinArea;
    public double MinArea
    {
        get => _MinArea;
        set
        {
            _MinArea = value;
            NotifyPropertyChanged(vm => vm.MinArea);
        }
    }

    private double _MinLength;
    public double MinLength
    {
        get => _MinLength;
        set
        {
            _MinLength = value;
            NotifyPropertyChanged(vm => vm.MinLength);
        }
    }

    private double _Distance;
    public double Distance
    {
        get => _Distance;
        set
        {
            _Distance = value;
            NotifyPropertyChanged(vm => vm.Distance);
        }
    }




    public void SetTolerance(double value)
    {
        this.Tolerance = value;
        this.ToleranceGridHeight = 38;
    }

    public void SetMinArea(double value)
    {
        this.MinArea = value;
        // MinArea and MinLength share AreaLengthGridHeight, so calling either SetMinArea or
        // SetMinLength sets it to 38.
        this.AreaLengthGridHeight = 38;
    }

    public void SetMinLength(double value)
    {
        this.MinLength = value;
        this.AreaLengthGridHeight = 38;
    }

    public void SetDistance(double value)
    {
        this.Distance = value;
        this.DistanceGridHeight = 38;
    }








    /// <summary>
    /// Each call builds a new command; running it copies the current master IsChecked onto every
    /// item, repeating the setter's loop without raising a change notification.
    /// </summary>
    public ICommand GetSelectAllCommand()
    {
        return new RelayCommand(() =>
        {
            if (Layers != null)
            {
                foreach (var item in Layers)
                {
                    item.IsChecked = this.IsChecked;
                }
            }
        });
    }

    /// <summary>
    /// Expression-bodied properties, so each read creates a new RelayCommand instance.
    /// </summary>
    public ICommand OKCommand => new RelayCommand(OK);
    public ICommand CancelCommand => new RelayCommand(Cancel);

    private void OK()
    {
        DialogResult = true;
    }

    private void Cancel()
    {
        DialogResult = false;
    }
}
