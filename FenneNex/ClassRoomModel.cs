/*
 * Shared MEF-exported model for the current class, which ClassRoomService fills and
 * ClassRoomTitleBar binds to. Only visibility raises PropertyChanged, so changing the other
 * properties after binding does not notify the view.
 */
using System.Web;
using System.ComponentModel.Composition;
using System.ComponentModel;
namespace FenneNex
{
    //班课信息
    [Export]
    public class ClassRoomModel : INotifyPropertyChanged
    {
        //班级名称
        public string courseTimeNm { get; set; }

        public string courseName { get; set; }
        //课题名字
        public string subjectName { get; set; }
        /// <summary>
        /// 当前班级信息
        /// 课程表_年/学科/班级_课题_课时
        /// 2052_年/语文(七)/1-2班_01_01/01
        /// </summary>
        public string timeperiod { get; set; }

        /// <summary>
        /// Holds the text "Visible" or "Hidden" as set by ClassRoomService.
        /// </summary>
        private string _visibility;
        public string visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                if (null != PropertyChanged)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("visibility"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
       
    }
}
