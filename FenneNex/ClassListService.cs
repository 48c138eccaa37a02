/*
 * Initializes the shared ClassListModel. The first Init call sets initOver and clears UserName,
 * which raises a change event; any later call returns at once.
 */
using System.Web;
using System.Windows;
using System.ComponentModel.Composition;

namespace FenneNex
{
    [Export]
    public class ClassListService
    {
        [Import]
        private AppConfig appConfig { get; set; }
        [Import]
        private ClassListModel classListModel { get; set; }
        [Import]
        private EOBrowser eoBrowser { get; set; }
        public void Init()
        {
            if (classListModel.initOver)
            {
                return;
            }
            classListModel.initOver = true;

            classListModel.UserName = "";
     
        }
        
    }
}
