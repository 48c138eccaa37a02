/*
 * Shared MEF-exported view model for the class list title bar. It holds the displayed user name
 * and a flag that lets ClassListService.Init run only once.
 */
using System.Web;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel.Composition;
namespace FenneNex
{
    [Export]
    public class ClassListModel : INotifyPropertyChanged
    {
        private string _userName;
    

        /// <summary>
        /// Set by ClassListService.Init; as a plain public field it raises no change notification.
        /// </summary>
        public bool initOver = false;
        public string UserName
        {
            set
            {
                _userName = value;
                if (null != PropertyChanged)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("UserName"));
                }
            }
            get { return _userName; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

    }
}
