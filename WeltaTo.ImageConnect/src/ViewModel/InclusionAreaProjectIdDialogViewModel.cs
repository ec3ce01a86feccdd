/*
 * View model for the project id picker. It keeps its own list of the ids it is given and raises
 * PropertyChanged only for SelectionMade.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace WeltaTo.ImageConnect.ViewModel
{
    public class InclusionAreaProjectIdDialogViewModel : INotifyPropertyChanged
    {
        public List<string> ProjectIds { get; set; }
        public string ProjectId { get; set; }

        private bool selectionMade;
        public bool SelectionMade
        {
            get { return selectionMade; }
            set
            {
                selectionMade = value;
                PropertyChanged(this, new PropertyChangedEventArgs("SelectionMade"));
            }
        }

        public InclusionAreaProjectIdDialogViewModel(IEnumerable<string> projectIds)
        {
            // ToList copies the sequence into a new list and throws ArgumentNullException if
            // projectIds is null.
            ProjectIds = projectIds.ToList();
        }

        /// <summary>
        /// The empty default handler lets the SelectionMade setter raise the event without a null
        /// check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
    }
}
