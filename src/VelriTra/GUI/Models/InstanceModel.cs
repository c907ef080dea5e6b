/*
 * One row of the settings dialog's location list: the item's ids, its name in the saved culture
 * and whether it is ticked. Name and IsChecked notify changes, since the list box binds them and
 * the window also sets them in code.
 */
using System.ComponentModel;
using Pelravex.Data.Instances;

namespace VelriTra.GUI.Models
{
    public class InstanceModel : INotifyPropertyChanged
    {
        private string _name;
        private bool _isChecked;

        public int Id { get; set; }
        public int DomainId { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public InstanceModel(InstanceItem item)
        {
            Id = item.Id;
            DomainId = item.DomainId;
            Name = item.Resources.FindOne("name", App.Current.Settings.Locale.CultureCode)?.Text;
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
