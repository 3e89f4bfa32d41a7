/*
 * Holds three integers (workbook, levelChild and selected) and an isExpanded flag, all set by the
 * constructor and publicly writable afterwards.
 */
namespace BELLERO.Client
{
    public class SelectedVersioning
    {
        public int workbook, levelChild, selected;
        public bool isExpanded; 
        public SelectedVersioning(int workbook,int levelChild, int selected, bool isExpanded) {
            this.workbook = workbook;
            this.levelChild = levelChild;
            this.selected = selected;
            this.isExpanded = isExpanded;
        }
    }
}
