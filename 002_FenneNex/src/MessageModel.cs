using System.ComponentModel;
using System.ComponentModel.Composition;


namespace FenneNex
{
    [Export]
    public class MessageModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 消息内容
        /// </summary>
        public string message { get; set; }

        /// <summary>
        /// 属性改变事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;  
    }
}
