/*
 * A bindable menu entry that records the page type it opens, StartDetail by default, and whose
 * selection state sets its text color.
 */
using System;
using Xamarin.Forms;
using GalaSoft.MvvmLight;

namespace Reporter.Pages
{
    public class StartMenuItem : ViewModelBase
    {
        private bool _isSelected;
        public StartMenuItem()
        {
            TargetType = typeof(StartDetail);
        }

        public string Id { get; set; }

        public string Title { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
                // CurrentTextColor is computed from IsSelected and has no setter, so its change is
                // raised here or bound text keeps its old color.
                RaisePropertyChanged(nameof(CurrentTextColor));
            }
        }

        public Color CurrentTextColor => IsSelected ? Color.White : Color.Black;

        public Type TargetType { get; set; }
    }
}
