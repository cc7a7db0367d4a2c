/*
 * Backs one entry in a label picker. It carries the label's image, its raw bytes and a use button
 * whose visibility starts as collapsed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Imaging;
using HyperFlasher.SdManager.Dialog;

namespace HyperFlasher.SdManager.ViewModel
{
    public class SelectLabelItemViewModel : INotifyPropertyChanged
    {
        #region Fields

        private Visibility _useButtonVisibility;

        #endregion

        #region Properties

        public BitmapImage LabelImage { get; set; }

        public byte[] LabelBytes { get; set; }

        /// <summary>
        /// This is the only property that notifies; assigning LabelImage or LabelBytes after
        /// binding leaves the view unchanged.
        /// </summary>
        public Visibility UseButtonVisibility
        {
            get => _useButtonVisibility;
            set
            {
                _useButtonVisibility = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Init

        public SelectLabelItemViewModel()
        {
            UseButtonVisibility = Visibility.Collapsed;
        }

        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The compiler fills in the name of the calling member, so UseButtonVisibility's setter
        /// announces itself.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
