/*
 * Holds one message string for WPF data binding and raises PropertyChanged with the name "message"
 * on every set, so bound views refresh. [Export] lets MEF composition supply instances to
 * importers.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;


namespace FenneNex
{
    [Export]
    public class MessageModel : INotifyPropertyChanged
    {
        string _message;
        /// <summary>
        /// 消息内容
        /// </summary>
        public string message
        {
            get { return _message; }
            set
            {
                _message = value;
                // The null check skips raising when nothing is subscribed; the event fires even
                // when the new value equals the old one.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("message"));
                }
            }
        }

        /// <summary>
        /// 属性改变事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;  
    }
}
