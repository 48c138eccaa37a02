/*
 * Fills the shared ClassRoomModel. Init joins the time name, course name and subject into one
 * display string and sets visibility from the status; setStatus later updates only the visibility.
 */
using System.Web;
using System.Windows;
using System.ComponentModel.Composition;
using System.Windows.Threading;
namespace FenneNex
{
    [Export]
    public class ClassRoomService
    {
        [Import]
        private ClassRoomModel classRoomModel { get; set; }
        public void Init(string courseTimeNm, string courseName, string subjectName, string timeperiod, string status)
        {
            // Reset first because the field is appended to below; otherwise a second Init would
            // keep the old text.
            classRoomModel.courseTimeNm = "";

            // Shorter names get four trailing spaces and longer ones three, e.g. "ABCDE" (length
            // 5) gets four. A null argument throws here on Length.
            if (courseTimeNm.Length < 20)
            {
                classRoomModel.courseTimeNm += courseTimeNm + "    ";
            }
            else
            {
                classRoomModel.courseTimeNm += courseTimeNm + "   ";
            }

            if (courseName.Length < 40)
            {
                classRoomModel.courseTimeNm += courseName + "    ";
            }
            else
            {
                classRoomModel.courseTimeNm += courseName + "   ";
            }
				
            classRoomModel.courseTimeNm += subjectName;

            classRoomModel.timeperiod = timeperiod;
            // Only the exact string "PROCESSING" shows the bound element; any other value, null
            // included, hides it.
            if (status == "PROCESSING")
            {
                classRoomModel.visibility = "Visible";
            }
            else
            {
                classRoomModel.visibility = "Hidden";
            }

               
        }

        public void setStatus(string status)
        {
            if (status == "PROCESSING")
            {
                classRoomModel.visibility = "Visible";
            }
            else
            {
                classRoomModel.visibility = "Hidden";
            }
        }
    }
}
