using System.ComponentModel;
using UriosCommon.BusinessLayer.Entities;

namespace MideNia.ViewModels
{
    /// <summary>A case as the add-in's lists show it; IsVisible changes when archived cases are shown or hidden.</summary>
    public class CaseDTO : INotifyPropertyChanged
    {
        private bool _isVisible;

        public string Name { get; set; }
        public Case Value { get; set; }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value) return;
                _isVisible = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisible)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString() => Name;
    }
}
