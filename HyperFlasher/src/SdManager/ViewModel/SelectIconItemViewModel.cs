/*
 * Backs one entry in an icon picker. It holds the icon's image and raw bytes plus the visibility
 * of its use button, which starts collapsed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Imaging;

namespace HyperFlasher.SdManager.ViewModel
{
    class SelectIconItemViewModel : INotifyPropertyChanged
    {
        #region Fields

        private Visibility _useButtonVisibility;

        #endregion

        #region Properties

        public BitmapImage IconImage { get; set; }

        public byte[] IconBytes { get; set; }

        /// <summary>
        /// Only this property raises PropertyChanged, so later changes to IconImage or IconBytes do
        /// not reach bindings that are already in place.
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

        public SelectIconItemViewModel()
        {
            UseButtonVisibility = Visibility.Collapsed;
        }

        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the caller's name, so the setter reports "UseButtonVisibility"
        /// without naming it.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
